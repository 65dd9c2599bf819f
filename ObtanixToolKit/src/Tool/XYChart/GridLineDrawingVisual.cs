/*
 * Draws one set of parallel grid lines, vertical or horizontal, into a visual clipped to a given
 * rectangle. The constructor stores every setting and renders at once, so any change needs a new
 * instance. Interval and offset are mapped through the transform before lines are laid out from
 * the left or bottom edge.
 */
namespace Obtanix.ToolKit.Tool.XYChart
{
    using System;
    using System.Windows;
    using System.Windows.Media;

    /// <summary>
    /// Drawing class used to draw gridlines.
    /// </summary>
    public class GridLineDrawingVisual : DrawingVisual
    {
        private readonly Rect _bounds;
        private readonly GridLineOrientation _orientation;
        private readonly Transform _transform;
        private readonly double _lineThickness;
        /// <summary>
        /// Spacing between lines and shift of the lines, both in the units that the transform maps
        /// from.
        /// </summary>
        private readonly double _interval;
        private readonly double _intervalOffset;
        private readonly Color _lineColor = Colors.Green;
        private readonly DashStyle _lineStyle = DashStyles.Dot;

        /// <summary>
        /// Initializes a new instance of the <see cref="GridLineDrawingVisual"/> class.
        /// </summary>
        /// <param name="bounds">The bounds.</param>
        /// <param name="lineColor">The line color.</param>
        /// <param name="lineStyle">The line style.</param>
        /// <param name="lineThickness">The line thickness.</param>
        /// <param name="interval">The interval.</param>
        /// <param name="intervalOffset">The interval offset.</param>
        /// <param name="orientation">The orientation.</param>
        /// <param name="transform">The transform.</param>
        public GridLineDrawingVisual(
            Rect bounds,
            Color lineColor,
            DashStyle lineStyle,
            double lineThickness,
            double interval,
            double intervalOffset,
            GridLineOrientation orientation,
            Transform transform)
        {
            _bounds = bounds;
            _orientation = orientation;
            _transform = transform;
            _lineColor = lineColor;
            _lineStyle = lineStyle;
            _lineThickness = lineThickness;
            _interval = interval;
            _intervalOffset = intervalOffset;

            // Clipping to the bounds hides any line or pen width that spills past the rectangle,
            // such as a line pushed beyond the far edge by the offset.
            this.VisualClip = new RectangleGeometry(_bounds);

            // Rendering happens only here, and the readonly fields keep the drawing fixed
            // afterwards.
            DrawGridLines();
        }

        private void DrawGridLines()
        {
            using (DrawingContext dc = this.RenderOpen())
            {
                Pen pen = new Pen(new SolidColorBrush(this._lineColor), this._lineThickness);
                pen.DashStyle = this._lineStyle;

                // The same value fills both coordinates; vertical lines read only X and horizontal
                // lines only Y.
                Point divisionInterval = this._transform.Transform(new Point(this._interval, this._interval));
                Point divisionOffset = this._transform.Transform(new Point(this._intervalOffset, this._intervalOffset));

                if (this._orientation == GridLineOrientation.Vertical)
                {
                    this.DrawVerticalLines(dc, pen, divisionInterval, divisionOffset);
                }
                else
                {
                    this.DrawHorizontalLines(dc, pen, divisionInterval, divisionOffset);
                }
            }
        }

        private void DrawVerticalLines(DrawingContext drawingContext, Pen pen, Point divisionInterval, Point divisionOffset)
        {
            // Example: width 100 and transformed interval 30 give Ceiling(3.33) = 4, so i runs
            // from 0 to 3.
            var numberOfLines = (int)Math.Ceiling(_bounds.Width / divisionInterval.X);
            double x = 0;
            for (var i = 0; i < numberOfLines; i++)
            {
                // With no offset the first line would sit on the left edge, so it is skipped; a
                // nonzero offset moves it inside and keeps it.
                if (i != 0 || (divisionOffset.X != 0))
                {
                    x = _bounds.Left + (divisionInterval.X * i) + divisionOffset.X;
                    drawingContext.DrawLine(pen, new Point(x, _bounds.Bottom), new Point(x, _bounds.Top));
                }
            }

            // The right edge is drawn on its own whenever the untransformed interval is positive,
            // because the loop's lines need not land on it.
            if (this._interval > 0)
            {
                drawingContext.DrawLine(pen, _bounds.BottomRight, _bounds.TopRight);
            }
        }

        private void DrawHorizontalLines(DrawingContext drawingContext, Pen pen, Point divisionInterval, Point divisionOffset)
        {
            var numberOfLines = (int)Math.Ceiling(_bounds.Height / divisionInterval.Y);
            double y = 0;
            for (var i = 0; i < numberOfLines; i++)
            {
                if (i != 0 || (divisionOffset.Y != 0))
                {
                    // Lines step upward from the bottom edge, since y decreases toward the top.
                    y = _bounds.Bottom - (divisionInterval.Y * i) - divisionOffset.Y;
                    drawingContext.DrawLine(pen, new Point(_bounds.Left, y), new Point(_bounds.Right, y));
                }
            }

            if (this._interval > 0)
            {
                // Closes the grid with the top edge, as the right edge does for vertical lines.
                drawingContext.DrawLine(pen, _bounds.TopLeft, _bounds.TopRight);
            }
        }
    }
}
