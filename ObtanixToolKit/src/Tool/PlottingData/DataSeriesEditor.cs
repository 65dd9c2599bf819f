using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Input;
using Obtanix.ToolKit.Tool.XYChart;

namespace Obtanix.ToolKit.Tool.PlottingData
{
    /// <summary>
    /// Edits an X-Y chart's data series in the data series window: the series are added (New) and
    /// removed (Delete) through the chart, which names and colours each new one.
    /// </summary>
    public class DataSeriesEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            var chart = context == null ? null : context.Instance as XYChartViewModel;
            if (chart != null)
            {
                Edit(chart);
            }
            return value;
        }

        internal static void Edit(XYChartViewModel chart)
        {
            var view = new DataSeriesEditorView(chart.Data) { DataContext = chart };
            view.CommandBindings.Add(new CommandBinding(ApplicationCommands.New,
                (sender, e) => chart.AddNewDataSeries(),
                (sender, e) => e.CanExecute = chart.CanAddDataSeries()));
            view.CommandBindings.Add(new CommandBinding(ApplicationCommands.Delete,
                (sender, e) => chart.RemoveDataSeries(e.Parameter),
                (sender, e) => e.CanExecute = e.Parameter is DataSeries && chart.CanRemoveDataSeries(e.Parameter)));
            view.ShowDialog();
        }
    }
}
