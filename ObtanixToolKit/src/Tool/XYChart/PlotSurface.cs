using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Obtanix.ToolKit.Tool.PlottingData;

namespace Obtanix.ToolKit.Tool.XYChart
{
    /// <summary>
    /// The plot area of the X-Y chart whose view model is its data context: its background and
    /// border, the grid lines at the axes' intervals and one drawing of each data series. The area
    /// spans the axes' minimum to maximum; values beyond are clipped.
    /// </summary>
    public class PlotSurface : FrameworkElement
    {
        private readonly VisualCollection _visuals;
        private XYChartViewModel _chart;

        public PlotSurface()
        {
            _visuals = new VisualCollection(this);
            ClipToBounds = true;
            DataContextChanged += OnDataContextChanged;
        }

        protected override int VisualChildrenCount
        {
            get { return _visuals.Count; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return _visuals[index];
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_chart != null)
            {
                _chart.PropertyChanged -= ChartChanged;
                _chart.DataChanged -= ChartChanged;
            }
            _chart = e.NewValue as XYChartViewModel;
            if (_chart != null)
            {
                _chart.PropertyChanged += ChartChanged;
                _chart.DataChanged += ChartChanged;
            }
            Redraw();
        }

        private void ChartChanged(object sender, EventArgs e)
        {
            Redraw();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            Redraw();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (_chart == null)
            {
                return;
            }
            var bounds = new Rect(RenderSize);
            drawingContext.DrawRectangle(_chart.GridBackgroundFill.WpfBrush, null, bounds);
            if (_chart.GridBorderThickness > 0)
            {
                var pen = new Pen(new SolidColorBrush(_chart.GridBorderColor.WpfColor), _chart.GridBorderThickness) { DashStyle = _chart.GridBorderStyle.WpfDashStyle };
                double inset = _chart.GridBorderThickness / 2;
                drawingContext.DrawRectangle(null, pen, new Rect(inset, inset, Math.Max(0, bounds.Width - 2 * inset), Math.Max(0, bounds.Height - 2 * inset)));
            }
        }

        /// <summary>
        /// Rebuilds the grid and series drawings for the current size and settings.
        /// </summary>
        private void Redraw()
        {
            _visuals.Clear();
            InvalidateVisual();

            double width = ActualWidth;
            double height = ActualHeight;
            if (_chart == null || width <= 0 || height <= 0 || _chart.HorizontalAxisMax <= _chart.HorizontalAxisMin || _chart.VerticalAxisMax <= _chart.VerticalAxisMin)
            {
                return;
            }
            var bounds = new Rect(0, 0, width, height);
            double scaleX = width / (_chart.HorizontalAxisMax - _chart.HorizontalAxisMin);
            double scaleY = height / (_chart.VerticalAxisMax - _chart.VerticalAxisMin);

            // The grid is drawn in distances, so it takes the scale alone; the first line falls on
            // the first multiple of the interval from the minimum.
            var gridTransform = new ScaleTransform(scaleX, scaleY);
            AddGridLines(bounds, GridLineOrientation.Vertical, _chart.HorizontalAxisInterval, _chart.HorizontalAxisMin, gridTransform);
            AddGridLines(bounds, GridLineOrientation.Horizontal, _chart.VerticalAxisInterval, _chart.VerticalAxisMin, gridTransform);

            // Values map onto the area with y upward; each series drawing redraws itself when its
            // series changes.
            var dataTransform = new MatrixTransform(scaleX, 0, 0, -scaleY, -_chart.HorizontalAxisMin * scaleX, height + _chart.VerticalAxisMin * scaleY);
            foreach (DataSeries dataSeries in _chart.Data)
            {
                _visuals.Add(new DataSeriesDrawingVisual(bounds, dataSeries, dataTransform));
            }
        }

        private void AddGridLines(Rect bounds, GridLineOrientation orientation, double interval, double minimum, Transform transform)
        {
            if (interval <= 0)
            {
                return;
            }
            double offset = Math.Ceiling(minimum / interval) * interval - minimum;
            _visuals.Add(new GridLineDrawingVisual(bounds, _chart.GridLineColor.WpfColor, _chart.GridLineStyle.WpfDashStyle, _chart.GridLineThickness,
                interval, offset, orientation, transform));
        }
    }
}
