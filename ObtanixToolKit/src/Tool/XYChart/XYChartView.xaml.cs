namespace Obtanix.ToolKit.Tool.XYChart
{
    using System;
    using System.Windows.Controls;
    using System.Windows.Data;

    using Obtanix.ToolKit.Gradients;

    /// <summary>
    /// XYChartView UserControl Class.
    /// </summary>
    public partial class XYChartView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="XYChartView"/> class.
        /// XYChartView constructor.
        /// </summary>
        public XYChartView()
        {
            InitializeComponent();

            // This runs after InitializeComponent, so a binding already on BorderBrush is kept
            // rather than replaced.
            var dp = BorderBrushProperty;
            if (!BindingOperations.IsDataBound(this, dp))
            {
                var b = new Binding("BorderFill");
                // The converter comes from this control's own resources, which exist only once
                // InitializeComponent has loaded them.
                b.Converter = (IValueConverter)Resources["BrushToSerializableGradientConverter"];
                BindingOperations.SetBinding(this, dp, b);
            }
        }
    }
}
