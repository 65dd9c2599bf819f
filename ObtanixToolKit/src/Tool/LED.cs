using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// A round lamp lit in its true colour or its false colour; grey while disabled.
    /// </summary>
    public class LED : Control
    {
        private bool _isTrue;
        private Color _trueColor = Color.Red;
        private Color _falseColor = Color.DarkRed;

        public LED()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor, true);
            BackColor = Color.Transparent;
        }

        public bool IsTrue
        {
            get { return _isTrue; }
            set { _isTrue = value; Invalidate(); }
        }

        public Color TrueColor
        {
            get { return _trueColor; }
            set { _trueColor = value; Invalidate(); }
        }

        public Color FalseColor
        {
            get { return _falseColor; }
            set { _falseColor = value; Invalidate(); }
        }

        /// <summary>
        /// The colour the lamp shows now.
        /// </summary>
        public Color CurrentColor
        {
            get { return !Enabled ? SystemColors.Control : _isTrue ? _trueColor : _falseColor; }
        }

        protected override void OnEnabledChanged(System.EventArgs e)
        {
            base.OnEnabledChanged(e);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Rectangle bounds = new Rectangle(0, 0, Width - 1, Height - 1);
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            using (Brush fill = new SolidBrush(CurrentColor))
            {
                e.Graphics.FillEllipse(fill, bounds);
            }
            e.Graphics.DrawEllipse(SystemPens.ControlDark, bounds);
        }
    }
}
