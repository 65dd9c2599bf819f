/*
 * Draws a one-pixel line through the middle of the control in LineColor. A horizontal line starts
 * after the drawn Text; a vertical line ignores the Text.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// A line across (or down) the control, with its Text, if any, at the start of the line.
    /// </summary>
    public class Separator : Control
    {
        public enum Directions { Horizontal, Vertical }

        private Color _lineColor = SystemColors.ControlDark;
        private Directions _orientation = Directions.Horizontal;

        public Separator()
        {
            // ResizeRedraw repaints the whole control on resize, so the middle line follows the
            // new size.
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor, true);
            TabStop = false;
        }

        public Color LineColor
        {
            get { return _lineColor; }
            set { _lineColor = value; Invalidate(); }
        }

        [DefaultValue(Directions.Horizontal)]
        public Directions Orientation
        {
            get { return _orientation; }
            set { _orientation = value; Invalidate(); }
        }

        protected override void OnTextChanged(System.EventArgs e)
        {
            base.OnTextChanged(e);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            using (Pen pen = new Pen(_lineColor))
            {
                // For a width of 9, the vertical line is at x = 4.
                if (_orientation == Directions.Vertical)
                {
                    int x = Width / 2;
                    e.Graphics.DrawLine(pen, x, 0, x, Height);
                    return;
                }
                int start = 0;
                if (!string.IsNullOrEmpty(Text))
                {
                    TextRenderer.DrawText(e.Graphics, Text, Font, new Point(0, 0), ForeColor);
                    // The line starts 2 pixels past the text. For text 40 pixels wide, it runs
                    // from x = 42 to Width.
                    start = TextRenderer.MeasureText(Text, Font).Width + 2;
                }
                // For a height of 20, the line is at y = 10.
                int y = Height / 2;
                e.Graphics.DrawLine(pen, start, y, Width, y);
            }
        }
    }
}
