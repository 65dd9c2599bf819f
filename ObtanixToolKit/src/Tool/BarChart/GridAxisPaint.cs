/*
 * Paints one axis of a bar chart onto a Graphics: the title, the min and max labels with end
 * ticks, evenly spaced major ticks with interpolated labels, minor ticks between them, and,
 * optionally, threshold and reference lines drawn by each Threshold. The caller sets the range,
 * grid counts, title and collections through properties, then calls PaintGridAxis on each paint;
 * GetGridTitleSize and GetMaxGridValueSize let the caller reserve layout space first. Several
 * steps translate or rotate the Graphics and then call ResetTransform, so any transform the caller
 * had set is cleared afterwards. The pen and the two text brushes belong to this object and are
 * released by Dispose.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Obtanix.ToolKit.ColorRepresentations;

namespace Obtanix.ToolKit.Tool.BarChart
{
    #region Class GridAxisPaint

    /// <summary>
    /// Draws an axis with title and major and minor grids.
    /// </summary>
    internal sealed class GridAxisPaint
    {
        #region Private Constants

        /// <summary>
        /// Pixel gap between labels and ticks; it is also added as padding in GetMaxGridValueSize
        /// and used as the length of the horizontal end ticks.
        /// </summary>
        private const int TextOffset = 10;
        /// <summary>
        /// Ticks are drawn so that they end exactly at rect.Width in vertical layout.
        /// </summary>
        private const int MajorGridMarkLength = 10;
        private const int MinorGridMarkLength = 5;

        #endregion

        #region Private Fields

        /// <summary>
        /// Besides being drawn, the title's measured height offsets the threshold lines away from
        /// the title.
        /// </summary>
        private string _title;

        private readonly Pen _gridPen = new Pen(SystemColors.ControlText);
        /// <summary>
        /// Used for all text when not sampling; PaintGridAxis picks this brush or the enabled one
        /// on each call.
        /// </summary>
        private readonly SolidBrush _textDisabledBrush = new SolidBrush(ControlPaint.ContrastControlDark);
        private readonly SolidBrush _textEnabledBrush = new SolidBrush(SystemColors.ControlText);

        /// <summary>
        /// When both range values are 0, the major grid, minor grid and threshold lines are all
        /// skipped.
        /// </summary>
        private float _minimumRange;
        private float _maximumRange;

        /// <summary>
        /// Number of intervals the axis is split into; majorGrid - 1 interior ticks are drawn, and
        /// a value &lt;= 0 disables both major and minor ticks.
        /// </summary>
        private int _majorGrid;
        /// <summary>
        /// Subdivisions per major interval; each interval gets minorGrid - 1 minor ticks.
        /// </summary>
        private int _minorGrid;

        /// <summary>
        /// If either collection has entries, PaintTitle moves the title to the left edge (vertical)
        /// or the bottom (horizontal).
        /// </summary>
        private ThresholdCollection _thresholds;
        private ThresholdCollection _referenceLines;

        private bool _paintThresholds;

        /// <summary>
        /// Aliases one of the two text brushes, so Dispose does not release it separately.
        /// </summary>
        private Brush _currentBrush;
        /// <summary>
        /// Starting colour for FindCurrentLineColor before any threshold overrides it.
        /// </summary>
        private SerializableColor _defaultBarColor;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor for the GridAxisPaint class.
        /// </summary>
        /// <param name="thresholds"> Collection of Thresholds.</param>
        /// <param name="referenceLines">Collection of Reference Lines.</param>
        public GridAxisPaint(ThresholdCollection thresholds, ThresholdCollection referenceLines)
        {
            // Set once here, so every line drawn with this pen (ticks included) is dash-dot.
            _gridPen.DashStyle = DashStyle.DashDot;

            Thresholds = thresholds;
            ReferenceLines = referenceLines;
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Cleanup of Graphic resources.
        /// </summary>
        public void Dispose()
        {
            // Only the objects created by this class are disposed; the collections and the bar
            // colour passed in are not.
            _gridPen.Dispose();
            _textDisabledBrush.Dispose();
            _textEnabledBrush.Dispose();
        }

        #endregion

        #region Public Properties

        public SerializableColor DefaultBarColor
        {
            set { _defaultBarColor = value; }
        }

        public bool DisplayThresholds
        {
            get { return _paintThresholds; }
            set { _paintThresholds = value; }
        }

        public int MajorGrid
        {
            get { return _majorGrid; }
            set { _majorGrid = value; }
        }

        public int MinorGrid
        {
            get { return _minorGrid; }
            set { _minorGrid = value; }
        }

        /// <summary>
        /// Sets Threshold data.
        /// </summary>
        public ThresholdCollection Thresholds
        {
            set { _thresholds = value; }
        }

        public ThresholdCollection ReferenceLines
        {
            set { _referenceLines = value; }
        }

        /// <summary>
        /// Sets Minimum Range of grid.
        /// </summary>
        public float MinimumRange
        {
            set { _minimumRange = value; }
        }

        /// <summary>
        /// Sets Maximum Range of grid.
        /// </summary>
        public float MaximumRange
        {
            set { _maximumRange = value; }
        }

        /// <summary>
        /// Set/Get Title of Grid.
        /// </summary>
        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Order matters: reference lines are drawn after thresholds, so they appear on top of
        /// them; PaintMajorGrid also draws the major labels and the minor ticks.
        /// </summary>
        public void PaintGridAxis(Graphics graphics, ChartOrientation orientation, bool isSampling, Rectangle rect)
        {
            // Text is greyed unless the chart is sampling.
            _currentBrush = _textDisabledBrush;
            if (isSampling)
            {
                _currentBrush = _textEnabledBrush;
            }

            PaintTitle(graphics, orientation, rect);
            PaintMinAndMax(graphics, orientation, rect);
            PaintMajorGrid(graphics, orientation, rect);
            if (_paintThresholds)
            {
                PaintThresholdsAndReferenceLines(graphics, orientation, _thresholds, rect);
                PaintThresholdsAndReferenceLines(graphics, orientation, _referenceLines, rect);
            }
        }

        /// <summary>
        /// Only the height is returned for both orientations, because in vertical layout the title
        /// is rotated and its height becomes its horizontal extent.
        /// </summary>
        public int GetGridTitleSize(Graphics graphics)
        {
            return (int) graphics.MeasureString(_title, SystemFonts.DefaultFont).Height;
        }

        /// <summary>
        /// Only the min and max labels are measured, not the interior major labels.
        /// </summary>
        public int GetMaxGridValueSize(Graphics graphics, ChartOrientation orientation)
        {
            var maxGridValueSize = 0;

            if(orientation.Equals(ChartOrientation.Vertical))
            {
                var maximumString = graphics.MeasureString(_maximumRange.ToString(), SystemFonts.DefaultFont);
                var minimumString = graphics.MeasureString(_minimumRange.ToString(), SystemFonts.DefaultFont);

                // TextOffset is added here and again below, e.g. labels 30 and 24 px wide give 30
                // + 10 + 10 = 50.
                maxGridValueSize = Math.Max((int)maximumString.Width, (int)minimumString.Width) + TextOffset;
            }
            else
            {
                // Horizontal labels sit below the axis, so their height is what needs reserving.
                maxGridValueSize = (int)graphics.MeasureString(_maximumRange.ToString(), SystemFonts.DefaultFont).Height;
            }

            maxGridValueSize += TextOffset;
            return maxGridValueSize;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Passed as a delegate to DrawThresholdText; it lets each in-range threshold update the
        /// colour in turn, sharing the running range value by ref, and returns the result of the
        /// last one.
        /// </summary>
        private SerializableColor FindCurrentLineColor(float value)
        {
            var color = _defaultBarColor;
            var range = _minimumRange;

            foreach (Threshold threshold in _thresholds)
            {
                if  (threshold.Value >= _minimumRange && threshold.Value <= _maximumRange)
                {
                    color = threshold.CheckThresholdLineColor(value, ref range, color);
                }
            }

            return color;
        }

        private void PaintTitle(Graphics graphics, ChartOrientation orientation, Rectangle rect)
        {
            SizeF stringSize = graphics.MeasureString(_title, SystemFonts.DefaultFont);

            if (orientation.Equals(ChartOrientation.Vertical))
            {
                float x;

                if (_thresholds != null && _thresholds.Count > 0 || _referenceLines !=null && _referenceLines.Count>0)
                {
                    x = rect.X;
                }
                else
                {
                    // Places the title just left of the label column, e.g. rect.X 0, width 100 and
                    // a label column of 50 give x = 100 - 50 + 0 - 10 = 40.
                    x = rect.Width - GetMaxGridValueSize(graphics, orientation) + rect.X - TextOffset;
                }

                // The rotated text extends upward from its origin, so starting at the vertical
                // centre plus half the string width centres it; e.g. height 200 and width 60 give
                // y 130, with the text spanning 70 to 130.
                graphics.TranslateTransform(x, rect.Height / 2 + stringSize.Width / 2 + rect.Y);
                // Prepend makes the rotation apply before the translation, so the text turns about
                // its own origin and reads bottom-to-top.
                graphics.RotateTransform(-90, MatrixOrder.Prepend);
                graphics.DrawString(_title, SystemFonts.DefaultFont, _currentBrush, 0, 0);
                // Clears the whole transform, including any the caller had set.
                graphics.ResetTransform();
            }
            else
            {
                // Centres the title horizontally within rect.
                float x = rect.Width / 2 - stringSize.Width / 2 + rect.X;

                float y;
                if (_thresholds != null && _thresholds.Count > 0 || _referenceLines != null && _referenceLines.Count>0)
                {
                    y = rect.Y + rect.Height - stringSize.Height;
                }
                else
                {
                    y = rect.Y + stringSize.Height + TextOffset;
                }

                graphics.DrawString(_title, SystemFonts.DefaultFont, _currentBrush, x, y);
            }
        }

        private void PaintThresholdsAndReferenceLines(Graphics graphics, ChartOrientation orientation, ThresholdCollection dataCollection, Rectangle rect)
        {
            if (dataCollection == null) return;
            // Avoids drawing when no range has been set.
            if (_maximumRange == 0 && _minimumRange == 0) return;

            var stringSize = graphics.MeasureString(_title, SystemFonts.DefaultFont);
            float rectOffsetOrWidth;
            float lineEndpointOrHeight;
            float multiplier;
            int length;

            if(orientation.Equals(ChartOrientation.Vertical))
            {
                // Pixels per value unit, e.g. height 200 over the range 0..50 gives 4.
                multiplier = rect.Height / (_maximumRange - _minimumRange);

                rectOffsetOrWidth = rect.X + stringSize.Height;
                // With rect.Y 0, max 50 and multiplier 4, this is 200, the bottom edge.
                lineEndpointOrHeight = rect.Y + _maximumRange * multiplier;
                length = rect.Width;
            }
            else
            {
                multiplier = rect.Width / (_maximumRange - _minimumRange);

                // With rect.X 0, width 300, range 0..100 and multiplier 3, this is 300 - 300 = 0.
                rectOffsetOrWidth = rect.Width + rect.X - _maximumRange * multiplier;
                lineEndpointOrHeight = rect.Y + rect.Height - stringSize.Height;
                length = rect.Height;
            }

            foreach (Threshold item in dataCollection)
            {
                // Both bounds are inclusive, so thresholds exactly at min or max are drawn.
                if (item.Value <= _maximumRange && item.Value >= _minimumRange)
                {
                    // AboveColor lines use the threshold's fixed colour; all others get their
                    // colour per value from FindCurrentLineColor.
                    if (item.LineColor.Equals(Threshold.ThresholdLineColor.AboveColor))
                    {
                        item.DrawThresholdText(graphics, orientation, item.AboveColor, multiplier, rectOffsetOrWidth, lineEndpointOrHeight, length);
                    }
                    else
                    {
                        item.DrawThresholdText(graphics, orientation, FindCurrentLineColor, multiplier, rectOffsetOrWidth, lineEndpointOrHeight, length);
                    }
                }
            }
        }

        private void PaintMinAndMax(Graphics graphics, ChartOrientation orientation, Rectangle rect)
        {
            PaintMinimumGridValue(graphics, orientation, rect);
            PaintMaximumGridValue(graphics, orientation, rect);
        }

        /// <summary>
        /// Paint string at beginning of grid.
        /// </summary>
        /// <param name="graphics"> Graphics object to use for drawing text.</param>
        /// <param name="orientation"> Orientation of the control.</param>
        /// <param name="rect"> Rectangle of destination space.</param>
        private void PaintMinimumGridValue(Graphics graphics, ChartOrientation orientation, Rectangle rect)
        {
            var stringSize = graphics.MeasureString(_minimumRange.ToString(), SystemFonts.DefaultFont);

            float x;
            float y; // the y value to start the string at

            if (orientation.Equals(ChartOrientation.Vertical))
            {
                // Vertical: the min label is right-aligned TextOffset left of rect.Width and
                // centred on the bottom edge.
                x = rect.Width - stringSize.Width - TextOffset;
                y = rect.Height + rect.Y - stringSize.Height / 2;
                graphics.DrawLine(_gridPen, rect.Width - MajorGridMarkLength, rect.Height + rect.Y, rect.Width, rect.Height + rect.Y);
            }
            else
            {
                // Horizontal: the min label is centred under the left end of the axis, TextOffset
                // below it.
                x = rect.X - stringSize.Width / 2;
                y = rect.Y + TextOffset;
                graphics.DrawLine(_gridPen, rect.Width + rect.X, rect.Y, rect.Width + rect.X, rect.Y + TextOffset);
            }

            graphics.DrawString(_minimumRange.ToString(), SystemFonts.DefaultFont, _currentBrush, x, y);
        }

        /// <summary>
        /// Paint string at end of grid.
        /// </summary>
        /// <param name="graphics"> Graphics object to use for drawing text.</param>
        /// <param name="orientation"> Orientation of the control.</param>
        /// <param name="rect"> Rectangle of destination space.</param>
        private void PaintMaximumGridValue(Graphics graphics, ChartOrientation orientation, Rectangle rect)
        {
            var stringSize = graphics.MeasureString(_maximumRange.ToString(), SystemFonts.DefaultFont);

            float x;
            float y; // the y value to start the string at

            if (orientation.Equals(ChartOrientation.Vertical))
            {
                x = rect.Width - stringSize.Width - TextOffset;
                // The max label is centred on the top edge of rect.
                y = rect.Y - stringSize.Height / 2;
                graphics.DrawLine(_gridPen, rect.Width - MajorGridMarkLength, rect.Y, rect.Width, rect.Y);
            }
            else
            {
                // The max label is centred under the right end of the axis.
                x = rect.Width + rect.X - stringSize.Width / 2;
                y = rect.Y + TextOffset;
                graphics.DrawLine(_gridPen, rect.X, rect.Y, rect.X, rect.Y + TextOffset);
            }

            graphics.DrawString(_maximumRange.ToString(), SystemFonts.DefaultFont, _currentBrush, x, y);
        }

        /// <summary>
        /// Can be valued by the user.  The number represents the number of ticks to put on the grid.
        /// </summary>
        /// <param name="graphics"> Graphics object to use for drawing text.</param>
        /// <param name="orientation"> Orientation of the control.</param>
        /// <param name="rect"> Rectangle of destination space.</param>
        private void PaintMajorGrid(Graphics graphics, ChartOrientation orientation, Rectangle rect)
        {
            if (_majorGrid <= 0) return;
            if (_maximumRange == 0 && _minimumRange == 0) return;

            if (orientation.Equals(ChartOrientation.Vertical))
            {
                // E.g. height 200 and majorGrid 4 give 50, so ticks fall at 50, 100 and 150; the
                // ends are covered by the min and max ticks.
                var delta = (float) rect.Height /_majorGrid;

                // Offset by MajorGridMarkLength, so each tick ends at rect.Width.
                graphics.TranslateTransform(rect.Width - MajorGridMarkLength, rect.Y, MatrixOrder.Prepend);

                // Starts at 1 and stops before _majorGrid, so the two end positions are not drawn
                // twice.
                for (var i = 1; i < _majorGrid; i++)
                {
                    graphics.DrawLine(_gridPen, 0, delta * i, MajorGridMarkLength, delta * i);
                }
            }
            else
            {
                var delta = (float) rect.Width / _majorGrid;

                graphics.TranslateTransform(rect.X, rect.Y, MatrixOrder.Prepend);

                for (var i = 1; i < _majorGrid; i++)
                {
                    graphics.DrawLine(_gridPen, delta * i, 0, delta * i, MajorGridMarkLength);
                }
            }

            // Resets before PaintMajorScaleValues, which applies its own translation; without the
            // reset the two translations would add up.
            graphics.ResetTransform();

            PaintMajorScaleValues(graphics, orientation, rect);

            PaintMinorGrid(graphics, orientation, rect);
        }

        /// <summary>
        /// Paints the major scale values.
        /// </summary>
        /// <param name="graphics"> Graphics object to use for drawing text.</param>
        /// <param name="orientation"> Orientation of the control.</param>
        /// <param name="rect"> Rectangle of destination space.</param>
        private void PaintMajorScaleValues(Graphics graphics, ChartOrientation orientation, Rectangle rect)
        {
            graphics.TranslateTransform(rect.X, rect.Y, MatrixOrder.Prepend);

            if (orientation.Equals(ChartOrientation.Vertical))
            {
                var verticalDelta = (float) rect.Height / _majorGrid;
                // E.g. range 0..100 with 4 intervals gives 25 per step, so the labels read 75, 50
                // and 25 at y 50, 100 and 150 when height is 200.
                var numberDelta = (_maximumRange - _minimumRange) / _majorGrid;

                for (var i = 1; i < _majorGrid; i++)
                {
                    // Vertical labels count down from max because y grows downward; the (int) cast
                    // truncates, so 33.33 shows as 33.
                    var number = (int)(_maximumRange - numberDelta * i);
                    var stringSize = graphics.MeasureString(number.ToString(), SystemFonts.DefaultFont);
                    var x = rect.Width - stringSize.Width - TextOffset;

                    graphics.DrawString(number.ToString(), SystemFonts.DefaultFont, _currentBrush, x, i * verticalDelta - stringSize.Height / 2);
                }
            }
            else
            {
                var horizontalDelta = (float) rect.Width / _majorGrid;
                var numberDelta = (_maximumRange - _minimumRange) / _majorGrid;

                for (var i = 1; i < _majorGrid; i++)
                {
                    // Horizontal labels count up from min, left to right.
                    var number = (int)(_minimumRange + numberDelta * i);
                    var stringSize = graphics.MeasureString(number.ToString(), SystemFonts.DefaultFont);
                    var y = TextOffset;
                    graphics.DrawString(number.ToString(), SystemFonts.DefaultFont, _currentBrush, i * horizontalDelta - stringSize.Width / 2, y);
                }
            }

            graphics.ResetTransform();
        }

        /// <summary>
        /// Paint Minor grid (small ticks as determined by _majorGrid and _minorGrid).
        /// </summary>
        /// <param name="graphics"> Graphics object to use for drawing text.</param>
        /// <param name="orientation"> Orientation of the control.</param>
        /// <param name="rect"> Rectangle of destination space.</param>
        private void PaintMinorGrid(Graphics graphics, ChartOrientation orientation, Rectangle rect)
        {
            if (_majorGrid <= 0 || _minorGrid <= 0) return;
            if (_maximumRange == 0 && _minimumRange == 0) return;

            if (orientation.Equals(ChartOrientation.Vertical))
            {
                var verticalDelta = (float) rect.Height / _majorGrid;
                // E.g. height 200, 4 major intervals and 5 minor subdivisions give 10 px, so ticks
                // fall at 10, 20, 30, 40, 60 and so on, for 16 ticks in all.
                var verticalDeltaMinor = verticalDelta / _minorGrid;

                // Offset by MinorGridMarkLength, so minor ticks also end at rect.Width.
                graphics.TranslateTransform(rect.Width - MinorGridMarkLength, rect.Y, MatrixOrder.Prepend);

                // Starts at 0, unlike the major loop, so the first interval also gets minor ticks.
                for (var i = 0; i < _majorGrid; i++)
                {
                    // Starts at 1 and stops before _minorGrid, so no minor tick lands on a major
                    // tick position.
                    for (var j = 1; j < _minorGrid; j++)
                    {
                        var y = i*verticalDelta + j*verticalDeltaMinor;
                        graphics.DrawLine(_gridPen, 0, y, MinorGridMarkLength, y);
                    }
                }
            }
            else
            {
                var horizontalDelta = (float) rect.Width / _majorGrid;
                var horizontalDeltaMinor = horizontalDelta / _minorGrid;

                graphics.TranslateTransform(rect.X, rect.Y, MatrixOrder.Prepend);

                for (var i = 0; i < _majorGrid; i++)
                {
                    for (var j = 1; j < _minorGrid; j++)
                    {
                        var x = i * horizontalDelta + j * horizontalDeltaMinor;
                        graphics.DrawLine(_gridPen, x, 0, x, MinorGridMarkLength);
                    }
                }
            }

            // Clears the translation so later drawing by the caller uses plain coordinates.
            graphics.ResetTransform();
        }

        #endregion
    }

    #endregion
}
