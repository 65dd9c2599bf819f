using System;
using System.Drawing;
using System.Windows.Forms;

namespace Obtanix.ToolKit.Tool.BarChart
{
    /// <summary>
    /// Basically used for the title part of the axes of BarChart
    /// </summary>
    internal sealed class TitleAxisPaint
    {
        private string _title;

        /// <summary>
        /// Collection of Bar's
        /// </summary>
        private BarCollection _bars;
        
        /// <summary>
        /// Colors for enabled/disabled text
        /// </summary>
        private readonly SolidBrush _textDisabledBrush = new SolidBrush(ControlPaint.ContrastControlDark);
        private readonly SolidBrush _textEnabledBrush = new SolidBrush(SystemColors.ControlText);
        
        /// <summary>
        /// Current color
        /// </summary>
        private Brush _currentBrush;
        
        #region Construction/Destruction

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="bars"></param>
        public TitleAxisPaint(BarCollection bars)
        {
            Bars = bars;
            // Text is drawn in the disabled brush until a paint call reports sampling.
            _currentBrush = _textDisabledBrush;
        }

        /// <summary>
        /// Dispose of Brush's
        /// </summary>
        public void Dispose()
        {
            _textDisabledBrush.Dispose();
            _textEnabledBrush.Dispose();
        }
        #endregion


        #region Public Properties
        /// <summary>
        /// Property for setting the bar
        /// </summary>
        public BarCollection Bars
        {
            set
            {
                _bars = value;
            }
        }

        /// <summary>
        /// Property for setting the title
        /// </summary>
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Boss-method that paints the title and bar titles of an axis
        /// </summary>
        /// <param name="graphics">G for graphics</param>
        /// <param name="orientation">Vertical or horizontal</param>
        /// <param name="isSampling">to determine colors : enabled or disabled</param>
        /// <param name="rect">To determine Location and Bounds</param>
        public void PaintTitleAxis(Graphics graphics, ChartOrientation orientation, bool isSampling, Rectangle rect)
        {
            // The brush is chosen again on every paint, so text shows as enabled only while
            // sampling.
            _currentBrush = _textDisabledBrush;
            if (isSampling)
            {
                _currentBrush = _textEnabledBrush;
            }

            PaintTitle(graphics, orientation, rect);
            PaintBarTitles(graphics, orientation, rect);
        }

        /// <summary>
        /// Gets the size of the string
        /// </summary>
        /// <param name="graphics"></param>
        /// <returns></returns>
        public int GetTitleSize(Graphics graphics)
        {
            return Convert.ToInt32(graphics.MeasureString(_title, SystemFonts.DefaultFont).Height);
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Gets called by PaintTitleAxis Method
        /// </summary>
        /// <param name="graphics">G for graphics</param>
        /// <param name="orientation">vertical or horizontal</param>
        /// <param name="rect">To determine Location and Bounds</param>
        private void PaintBarTitles(Graphics graphics, ChartOrientation orientation, Rectangle rect)
    {
        if (_bars.Count == 0)
        {
            return;
        }
        //paint a bar title for each parameter charted
        if (orientation.Equals(ChartOrientation.Vertical))
        {
            //if we have 1 bar, it takes up the entire length anyway, so div by zero won't happen
            for (int i = 0; i < _bars.Count; i++)
            {
                // Integer division: with a width of 100 and 3 bars each label slot is 33 pixels
                // and the last pixel is unused.
                _bars[i].PaintBarLabel(graphics, i, orientation, _currentBrush, rect.Width / _bars.Count, rect, graphics.MeasureString(_title, SystemFonts.DefaultFont).Height);
            }
        }
        else
        {
            for (int i = 0; i < _bars.Count; i++)
            {
                _bars[i].PaintBarLabel(graphics, i, orientation, _currentBrush, rect.Height / _bars.Count, rect, graphics.MeasureString(_title, SystemFonts.DefaultFont).Height);
            }
        }
    }

        /// <summary>
        /// Gets called by PaintTitleAxis Method
        /// </summary>
        /// <param name="graphics">G for graphics</param>
        /// <param name="orientation">vertical or horizontal</param>
        /// <param name="rect">To determine Location and Bounds</param>
        private void PaintTitle(Graphics graphics, ChartOrientation orientation, Rectangle rect)
    {
        SizeF size = graphics.MeasureString(_title, SystemFonts.DefaultFont);
        SizeF stringW = graphics.MeasureString(_title, SystemFonts.DefaultFont);
        if (orientation.Equals(ChartOrientation.Vertical))
        {
            // Centres the title across the rectangle; rect.Width / 2 is integer division, so odd
            // widths round down by half a pixel.
            float x = (((rect.Width / 2) - (size.Width / 2)) + rect.X);
            graphics.DrawString(_title, SystemFonts.DefaultFont, _currentBrush, x, (rect.Height + rect.Y - stringW.Height));

            return;
        }

        //draw it sideways
        graphics.TranslateTransform(0, ((rect.Height / 2) + (size.Width / 2) + rect.Y));
        // Prepend makes the -90 degree rotation act about the translated origin, so text runs
        // bottom to top centred on the rectangle's height.
        graphics.RotateTransform(-90, System.Drawing.Drawing2D.MatrixOrder.Prepend);
        graphics.DrawString(_title, SystemFonts.DefaultFont, _currentBrush, 0, 0);
        // Clears every transform, including any the caller had set before the call.
        graphics.ResetTransform();
    }
        #endregion

    }
}
