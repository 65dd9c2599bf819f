/*
 * Draws one data series as a WPF visual: a polyline through its points, plus optional point
 * markers, clipped to the given bounds. The constructor subscribes to the series' value and
 * property change events, then draws once. Each later event redraws everything by reopening the
 * visual's content. Data points become WPF points unchanged. The shared transform then maps them,
 * applied to the whole geometry for the line and to each point's center for the markers.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using Obtanix.ToolKit.Tool.PlottingData;
using DataPoint = Obtanix.ToolKit.Tool.PlottingData.DataPoint;

namespace Obtanix.ToolKit.Tool.XYChart
{
    internal class DataSeriesDrawingVisual : DrawingVisual
    {
        private readonly Rect _bounds;
        private readonly DataSeries _dataSeries;
        private readonly Transform _transform;

        public DataSeriesDrawingVisual(Rect bounds, DataSeries dataSeries, Transform transform)
        {
            _bounds = bounds;
            _dataSeries = dataSeries;
            _transform = transform;

            _dataSeries.ValueChanged += DrawDataSeries;
            _dataSeries.PropertyChanged += DataSeriesPropertyChanged;

            VisualClip = new RectangleGeometry(bounds);

            DrawDataSeries();
        }

        private void DataSeriesPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            DrawDataSeries();
        }

        private void DrawDataSeries()
        {
            // Closing RenderOpen replaces all previous content, so the early return for an
            // unvalued series leaves the visual empty.
            using (DrawingContext drawingContext = RenderOpen())
            {
                if (!_dataSeries.IsValued)
                    return;

                //Line brush
                var lineColor1 = (_dataSeries.Color).WpfColor;
                // The darker end of both gradients, the series color with its RGB halved.
                var lineColor2 = _dataSeries.Color.MultiplyRgb(.5f);

                // An angle of 90 degrees makes the gradient vertical, running from lineColor1 at
                // the top to lineColor2 at the bottom.
                var lineBrush = new LinearGradientBrush(lineColor1, lineColor2, 90);
                // Freezing makes the brush immutable, so WPF does not have to track it for
                // changes.
                lineBrush.Freeze();

                //Draw "connecting" lines between the data points
                DrawConnectingLines(drawingContext, lineBrush);

                //Data point brush
                var dataPointBrush = new RadialGradientBrush(lineColor1, lineColor2);
                // Moves the radial gradient's start toward the top-left of each ellipse instead of
                // its center.
                dataPointBrush.GradientOrigin = new Point(0.1, 0.1);
                dataPointBrush.Freeze();

                double thickness = _dataSeries.DataPointSize;

                //Draw a bounding circle around single data points
                if (_dataSeries.DataPoints.Count == 1)
                    DrawDataPoints(drawingContext, pen: new Pen(dataPointBrush, thickness), brush: null, size: new Size(thickness, thickness));

                //Draw the data points
                if (_dataSeries.ShowDataPoints)
                    DrawDataPoints(drawingContext, null, brush: dataPointBrush, size: new Size(thickness, thickness));
            }
        }

        private void DrawConnectingLines(DrawingContext drawingContext, Brush brush)
        {
            PointCollection pointCollection = new PointCollection();

            //Create the new geometry
            PathGeometry pathGeometry = new PathGeometry();
            PathFigure pathFigure = new PathFigure();

            //Set the is closed property so that the graphed data series can be closed if specified
            pathFigure.IsClosed = _dataSeries.IsClosed;

            //Create the start polyline
            pathFigure.StartPoint = CreatePoint(_dataSeries.DataPoints[0]);

            // With three points, point 0 is the start and points 1 and 2 make up the segment.
            for (int i = 1; i < _dataSeries.DataPoints.Count; i++)
            {
                pointCollection.Add(CreatePoint(_dataSeries.DataPoints[i]));
            }

            //Create the polyline segment and add it to the geometry
            pathFigure.Segments.Add(new PolyLineSegment(pointCollection, true));
            pathGeometry.Figures.Add(pathFigure);

            //Add the transform
            pathGeometry.Transform = _transform;

            //Add the data series to the drawing context
            drawingContext.DrawGeometry(null, new Pen(brush, _dataSeries.LineThickness), pathGeometry);
        }

        private void DrawDataPoints(DrawingContext drawingContext, Pen pen, Brush brush, Size size)
        {
            foreach (DataPoint dataPoint in _dataSeries.DataPoints)
            {
                // Only the center is transformed, so the marker size stays in drawing units
                // whatever the transform's scale.
                var point = _transform.Transform(CreatePoint(dataPoint));
                drawingContext.DrawEllipse(brush, pen, point, size.Width, size.Height);
            }
        }

        private Point CreatePoint(DataPoint dataPoint)
        {
            // X and Y are copied as they are; all mapping is left to _transform.
            return new Point(dataPoint.X, dataPoint.Y);
        }
    }
}
