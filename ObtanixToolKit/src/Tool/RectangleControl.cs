/*
 * Draws a rounded rectangle with a border, a solid or vertical gradient fill and optional centered
 * text. Each appearance setter stores its value and calls Refresh, so the control repaints at
 * once. OnPaint then rebuilds the whole shape from the current Width and Height in DrawRectangle,
 * so no geometry is kept between paints. ResizeRedraw makes a resize trigger the same full
 * repaint.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Obtanix.ToolKit.Tool
{
    public partial class RectangleControl : Control
    {
        private const int BorderWidth = 2;

        private Color _fillColor = SystemColors.Control;
        private Color _borderColor = SystemColors.InactiveBorder;
        private Color _textColor = SystemColors.WindowText;
        private string _text = string.Empty;

        private bool _gradientFill = false;

        public RectangleControl()
        {
            // These styles must be set before InitializeComponent, because Windows Forms rejects
            // the Color.Transparent BackColor assigned there unless SupportsTransparentBackColor
            // is already on.
            this.SetStyle(ControlStyles.UserPaint
                | ControlStyles.SupportsTransparentBackColor, true);

            InitializeComponent();

            this.DoubleBuffered = true;
            this.ResizeRedraw = true;

        }

        public Color FillColor
        {
            get
            {
                return _fillColor;
            }
            set
            {
                _fillColor = value;
                this.Refresh();
            }
        }

        public Color BorderColor
        {
            get
            {
                return _borderColor;
            }
            set
            {
                _borderColor = value;
                this.Refresh();
            }
        }

        public Color TextColor
        {
            get
            {
                return _textColor;
            }
            set
            {
                _textColor = value;
                this.Refresh();
            }
        }

        public string TextString
        {
            get
            {
                return _text;
            }
            set
            {
                _text = value;
                this.Refresh();
            }
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool GradientFill
        {
            get
            {
                return _gradientFill;
            }
            set
            {
                _gradientFill = value;
                this.Refresh();
            }
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            // DrawRectangle runs before base.OnPaint, so anything that Paint event handlers draw
            // lands on top of the shape.
            pe.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            this.DrawRectangle( pe.Graphics );
            base.OnPaint(pe);
        }

        private void DrawRectangle(Graphics g)
        {
            float curve = 90.0F;
            Size curveSize = new Size( 12, 12 );
            int padding = 6;
            // With Width 100 and Height 50 this gives rectRight 82 and rectBottom 32, so the 12 by
            // 12 corner boxes sit at x 6 or 82 and y 6 or 32.
            int rectRight = Convert.ToInt32(this.Width - (padding + curveSize.Width));
            int rectBottom = Convert.ToInt32(this.Height - (padding + curveSize.Height));

            Rectangle topLeftCorner = new Rectangle( padding, padding, curveSize.Width, curveSize.Height );
            Rectangle topRightCorner = new Rectangle( rectRight, padding, curveSize.Width, curveSize.Height );
            Rectangle bottomLeftCorner = new Rectangle( padding, rectBottom, curveSize.Width, curveSize.Height );
            Rectangle bottomRightCorner = new Rectangle( rectRight, rectBottom, curveSize.Width, curveSize.Height );
            // The body spans the full inner width but starts and ends at the corners' mid-height.
            // For 100 by 50 it is (6, 12, 88, 26), covering y 12 to 38, and the arcs form the
            // 6-pixel caps above and below it.
            Rectangle backRectangle = new Rectangle( padding, curveSize.Width, padding + rectRight, rectBottom - padding );
            Rectangle backRectangleForGradient = new Rectangle( backRectangle.Location, backRectangle.Size );
            // Inflating by 24 pixels at top and bottom gives (6, -12, 88, 74) in the example. The
            // blend therefore stretches beyond the shape, and its vertical center stays at Height
            // / 2, which also centers the text.
            backRectangleForGradient.Inflate( 0, 24 );

            // The top arcs form one figure joined by the top edge, the rectangle is a closed
            // figure of its own, and the bottom arcs form a third. CloseAllFigures closes the open
            // caps, which meet the body without overlapping it.
            GraphicsPath gp = new GraphicsPath();
            gp.AddArc( topLeftCorner, 180, curve );
            gp.AddArc( topRightCorner, 270, curve );
            gp.AddRectangle( backRectangle );
            gp.AddArc( bottomLeftCorner, 90, curve );
            gp.AddArc( bottomRightCorner, 360, curve );

            Brush fillBrush = new SolidBrush( _fillColor );
            if( _gradientFill )
            {
                fillBrush.Dispose();
                fillBrush = new LinearGradientBrush( backRectangleForGradient, Color.WhiteSmoke, _fillColor, LinearGradientMode.Vertical );
            }
            gp.CloseAllFigures();
            g.FillPath( fillBrush, gp );
            Pen borderPen = new Pen( _borderColor, BorderWidth );
            Pen seal = new Pen( _fillColor, 3 );
            // The body outline is part of the path, so DrawPath also strokes its top and bottom
            // edges across the interior. These 3-pixel lines repaint those edges in the fill and
            // stop one pixel short of each side, so the side borders stay visible: x 7 to 93 in
            // the example.
            PointF top_seal_L = new PointF( backRectangle.Left + 1, backRectangle.Top );
            PointF top_seal_R = new PointF( backRectangle.Width + padding - 1, backRectangle.Top );
            PointF bottom_seal_L = new PointF( backRectangle.Left + 1, backRectangle.Bottom );
            PointF bottom_seal_R = new PointF( backRectangle.Width + padding - 1, backRectangle.Bottom );

            if( _gradientFill )
            {
                seal.Dispose();
                // In gradient mode the seal pen uses the gradient brush, so the covered edges
                // match the blend around them.
                seal = new Pen( fillBrush, 3 );
            }
            g.DrawPath( borderPen, gp );
            g.DrawLine( seal, top_seal_L, top_seal_R );
            g.DrawLine( seal, bottom_seal_L, bottom_seal_R );
            fillBrush.Dispose();
            seal.Dispose();
            borderPen.Dispose();

            // The text is laid out in the inflated rectangle, centered both ways, and trimmed with
            // an ellipsis when it does not fit.
            if( _text.Length > 0 )
            {
                SolidBrush textBrush = new SolidBrush( _textColor );
                StringFormat strFormat = new StringFormat();
                strFormat.Alignment = StringAlignment.Center;
                strFormat.Trimming = StringTrimming.EllipsisCharacter;
                strFormat.LineAlignment = StringAlignment.Center;

                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                g.DrawString( _text, this.Font, textBrush, backRectangleForGradient, strFormat );

                textBrush.Dispose();
                strFormat.Dispose();
            }
        }
    }
}
