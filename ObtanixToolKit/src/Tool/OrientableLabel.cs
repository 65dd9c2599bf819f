using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Label that allows the display orientation of the text to be customised.
    /// </summary>
    public class OrientableLabel : Label
    {
        #region Enumerations
        /// <summary>
        /// enum to hold the text direction
        /// </summary>
        public enum TextDir { Normal, UpsideDown, Left, Right };
        /// <summary>
        /// enum to hold the format flags
        /// </summary>
        public enum StringFormats
        {
            /// <summary>
            /// These values equal StringFormatFlags.NoClip and NoWrap, because TextFormat casts
            /// directly between the two enums.
            /// </summary>
            None = 0,
            NoClip = 0x00004000,
            NoWrap = 0x00001000,
        }
        #endregion

        #region Data Members
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container _components = null;

        /// <summary>
        /// holds the value of <see cref="TextDirection"/>
        /// </summary>
        private TextDir _textDirection;

        /// <summary>
        /// holds the format of the text in this control
        /// </summary>
        private readonly StringFormat _stringFormat = new StringFormat();
        #endregion

        /// <summary>
        /// constructor
        /// </summary>
        public OrientableLabel()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
            //redrawing forces the text to be redrawn properly.
            //This stops the formatting problems that occur when re-sizing.
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
            //won't work otherwise
            UseMnemonic = false;
            //redraw on resize
            ResizeRedraw = true;
        }

        /// <summary>
        /// This method does the initialization stuff that needs to wait for the control handle.
        /// </summary>
        protected override void OnCreateControl()
        {
            base.OnCreateControl();

            // Reassigning each property reruns its setter now that a handle exists. Values set
            // earlier are painted and their change events raised again.
            TextDirection = TextDirection;
            TextTrimming = TextTrimming;
            TextFormat = TextFormat;
        }

        /// <summary>
        /// <see cref="TextDirection"/> has changed.
        /// </summary>
        public event EventHandler TextDirectionChanged;

        /// <summary>
        /// <see cref="TextTrimming"/> has changed.
        /// </summary>
        public event EventHandler TextTrimmingChanged;

        /// <summary>
        /// <see cref="TextFormat"/> has changed.
        /// </summary>
        public event EventHandler TextFormatChanged;

        /// <summary>
        /// Get/Set the text orientation
        /// </summary>
        [Category("Appearance")]
        [DisplayName("Text Direction")]
        [Browsable(true),
        Description("Orientation of the Text."),
        DefaultValue(TextDir.Normal)]
        public TextDir TextDirection
        {
            get
            {
                return _textDirection;
            }
            set
            {
                _textDirection = value;

                //If the control is attached a handle (drawn)
                //we will perform an explicit redraw, otherwise
                //any changes to this control before it's drawn
                //might result in redundant refreshes:
                //
                if (Created)
                {
                    //refresh
                    Graphics g = CreateGraphics();
                    // The label is cleared first so text in the old orientation does not remain.
                    // The text is then painted at once instead of on the next paint message.
                    g.Clear(BackColor);
                    PaintText(g);
                }

                //Broadcast change:
                //
                TextDirectionChanged?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// How the text is displayed if it exceeds the length of label
        /// </summary>
        [Category("Appearance")]
        [DisplayName("Text Trimming")]
        [Browsable(true),
        Description("How the text is displayed if it exceeds the length of label."),
        DefaultValue(StringTrimming.Character)]
        public StringTrimming TextTrimming
        {
            get
            {
                return _stringFormat.Trimming;
            }
            set
            {
                // The trimming is stored straight in the shared StringFormat that PaintText uses.
                _stringFormat.Trimming = value;

                //If the control is attached a handle (drawn)
                //we will perform an explicit redraw, otherwise
                //any changes to this control before it's drawn
                //might result in redundant refreshes:
                //
                if (Created)
                {
                    //refresh
                    Graphics g = CreateGraphics();
                    g.Clear(BackColor);
                    PaintText(g);
                }

                //Broadcast change:
                //
                TextTrimmingChanged?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Specifies the display and layout information for label
        /// </summary>
        [Category("Appearance")]
        [DisplayName("Text Format")]
        [Description("Specifies the display and layout information for label.")]
        [DefaultValue(StringFormats.None)]
        public StringFormats TextFormat
        {
            get
            {
                return (StringFormats)_stringFormat.FormatFlags;
            }
            set
            {
                // Any flag bits survive this cast, not only the ones named in StringFormats.
                _stringFormat.FormatFlags = (StringFormatFlags)value;

                //If the control is attached a handle (drawn)
                //we will perform an explicit redraw, otherwise
                //any changes to this control before it's drawn
                //might result in redundant refreshes:
                //
                if (Created)
                {
                    //refresh
                    Graphics g = CreateGraphics();
                    g.Clear(BackColor);
                    PaintText(g);
                }

                //Broadcast change:
                //
                TextFormatChanged?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                if (disposing && null != _components)
                {
                    _components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            _components = new System.ComponentModel.Container();
        }

        /// <summary>
        /// Paint the object
        /// </summary>
        protected override void OnPaint(PaintEventArgs pe)
        {
            // base.OnPaint is not called, so this replaces the Label's own text drawing.
            PaintText(pe.Graphics);
        }

        /// <summary>
        /// Paint the text
        /// </summary>
        private void PaintText(Graphics g)
        {

            // The alignment is recomputed on every paint, so changes to TextAlign or RightToLeft
            // take effect.
            SetStringFormat();

            if (_textDirection == TextDir.UpsideDown)
            {
                // The translation applies before the rotation, so (x, y) maps to (W - x, H - y)
                // and stays inside the client area.
                g.RotateTransform(180);
                g.TranslateTransform(-ClientRectangle.Width, -ClientRectangle.Height);
            }
            else if (_textDirection == TextDir.Left)
            {
                // The layout rectangle is H wide and W tall. The point (x, y) maps to (y, H - x),
                // so the start of the text sits at the bottom-left and reads upward.
                g.RotateTransform(270);
                g.TranslateTransform(-ClientRectangle.Height, 0);
            }
            else if (_textDirection == TextDir.Right)
            {
                // The point (x, y) maps to (W - y, x), so the start of the text sits at the
                // top-right and reads downward.
                g.RotateTransform(90);
                g.TranslateTransform(0, -ClientRectangle.Width);
            }

            if (Enabled)
            {
                g.DrawString(Text, Font, new SolidBrush(ForeColor), GetModifiedClientRectangle(), _stringFormat);
            }
            else //Disabled
            {
                // Disabled text looks engraved: a light copy is offset by 1 px, then a dark copy
                // is drawn over it.
                Rectangle r = GetModifiedClientRectangle();
                Rectangle r2 = new Rectangle(r.X + 1, r.Y + 1, r.Width, r.Height);
                g.DrawString(Text, Font, new SolidBrush(ControlPaint.LightLight(BackColor)), r2, _stringFormat);

                // On the default control color the system contrast color is used. Otherwise the
                // dark shade is derived from BackColor.
                if (BackColor == SystemColors.Control)
                {
                    g.DrawString(Text, Font, new SolidBrush(ControlPaint.ContrastControlDark), r, _stringFormat);
                }
                else
                {
                    g.DrawString(Text, Font, new SolidBrush(ControlPaint.Dark(BackColor)), r, _stringFormat);
                }
            }
            // The rotation must not carry over to anything else drawn with this Graphics.
            g.ResetTransform();
        }

        /// <summary>
        /// Gets the internal client rectangle modified as per the _rotation
        /// </summary>
        /// <returns></returns>
        private Rectangle GetModifiedClientRectangle()
        {
            if (_textDirection == TextDir.Normal || _textDirection == TextDir.UpsideDown)
            {
                return ClientRectangle;
            }
            else
            {
                // Sideways text runs along the control's height, so width and height are swapped.
                return new Rectangle(ClientRectangle.Y, ClientRectangle.X, ClientRectangle.Height, ClientRectangle.Width);
            }
        }

        /// <summary>
        /// Calculate the Alignment and LineAlignment properties of the _stringFormatter member object
        ///  using the TextAlign and RightToLeft properties of this label
        /// </summary>
        private void SetStringFormat()
        {
            ContentAlignment alignment = TextAlign;

            // Horizontal alignment is mirrored for right-to-left text. Center alignments stay the
            // same.
            if (RightToLeft == RightToLeft.Yes)
            {
                if (alignment == ContentAlignment.BottomLeft)
                {
                    alignment = ContentAlignment.BottomRight;
                }
                else if (alignment == ContentAlignment.BottomRight)
                {
                    alignment = ContentAlignment.BottomLeft;
                }
                else if (alignment == ContentAlignment.MiddleLeft)
                {
                    alignment = ContentAlignment.MiddleRight;
                }
                else if (alignment == ContentAlignment.MiddleRight)
                {
                    alignment = ContentAlignment.MiddleLeft;
                }
                else if (alignment == ContentAlignment.TopLeft)
                {
                    alignment = ContentAlignment.TopRight;
                }
                else if (alignment == ContentAlignment.TopRight)
                {
                    alignment = ContentAlignment.TopLeft;
                }
            }

            switch (alignment)
            {
                case ContentAlignment.BottomCenter:
                    _stringFormat.Alignment = StringAlignment.Center;
                    _stringFormat.LineAlignment = StringAlignment.Far;
                    break;

                case ContentAlignment.BottomLeft:
                    _stringFormat.Alignment = StringAlignment.Near;
                    _stringFormat.LineAlignment = StringAlignment.Far;
                    break;

                case ContentAlignment.BottomRight:
                    _stringFormat.Alignment = StringAlignment.Far;
                    _stringFormat.LineAlignment = StringAlignment.Far;
                    break;

                case ContentAlignment.MiddleCenter:
                    _stringFormat.Alignment = StringAlignment.Center;
                    _stringFormat.LineAlignment = StringAlignment.Center;
                    break;

                case ContentAlignment.MiddleLeft:
                    _stringFormat.Alignment = StringAlignment.Near;
                    _stringFormat.LineAlignment = StringAlignment.Center;
                    break;

                case ContentAlignment.MiddleRight:
                    _stringFormat.Alignment = StringAlignment.Far;
                    _stringFormat.LineAlignment = StringAlignment.Center;
                    break;

                case ContentAlignment.TopCenter:
                    _stringFormat.Alignment = StringAlignment.Center;
                    _stringFormat.LineAlignment = StringAlignment.Near;
                    break;

                case ContentAlignment.TopLeft:
                    _stringFormat.Alignment = StringAlignment.Near;
                    _stringFormat.LineAlignment = StringAlignment.Near;
                    break;

                case ContentAlignment.TopRight:
                    _stringFormat.Alignment = StringAlignment.Far;
                    _stringFormat.LineAlignment = StringAlignment.Near;
                    break;
            }
        }

    }
}
