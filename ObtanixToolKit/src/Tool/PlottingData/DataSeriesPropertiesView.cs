/*
 * Builds a WPF editor for one data series in code: a stack of bound fields for its settings, a
 * grid over its DataPoints, and buttons that add and remove points. Every binding is relative to
 * the DataContext, so the view shows whichever series is set as its context. Edits to DataPoints
 * go through the series' own collection, so its change handler takes them up.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Obtanix.ToolKit.WpfUtility.CustomWpfConverters;

namespace Obtanix.ToolKit.Tool.PlottingData
{
    using Binding = System.Windows.Data.Binding;

    /// <summary>
    /// The settings and data points of the data series that is its data context. A point's X and
    /// Y are each a number or the name of a numeric parameter.
    /// </summary>
    public class DataSeriesPropertiesView : UserControl
    {
        private readonly DataGrid _dataPoints;

        public DataSeriesPropertiesView()
        {
            var settings = new StackPanel { Margin = new Thickness(4) };
            AddField(settings, "Name", new TextBox(), TextBox.TextProperty, "Name", null);
            AddField(settings, "Color (#AARRGGBB)", new TextBox(), TextBox.TextProperty, "Color", new SerializableColorToStringConverter());
            AddField(settings, "Line Thickness", new TextBox(), TextBox.TextProperty, "LineThickness", null);
            AddField(settings, "Data Point Size", new TextBox(), TextBox.TextProperty, "DataPointSize", null);
            AddField(settings, null, new CheckBox { Content = "Show Data Points" }, CheckBox.IsCheckedProperty, "ShowDataPoints", null);
            AddField(settings, null, new CheckBox { Content = "Closed" }, CheckBox.IsCheckedProperty, "IsClosed", null);

            // Rows come only from the Add Point button, not from a blank row in the grid. X and Y
            // share the width equally, and Status is display-only.
            _dataPoints = new DataGrid { AutoGenerateColumns = false, CanUserAddRows = false, MinHeight = 100 };
            _dataPoints.Columns.Add(new DataGridTextColumn { Header = "X", Binding = new Binding("XValue"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            _dataPoints.Columns.Add(new DataGridTextColumn { Header = "Y", Binding = new Binding("YValue"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            _dataPoints.Columns.Add(new DataGridTextColumn { Header = "Status", Binding = new Binding("Status"), IsReadOnly = true });
            _dataPoints.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("DataPoints"));

            var add = new Button { Content = "Add Point", Margin = new Thickness(4) };
            add.Click += delegate
            {
                var dataSeries = DataContext as DataSeries;
                if (dataSeries != null)
                {
                    // A new point starts at (0, 0). Adding it to the series' collection is what
                    // makes the series take it on as a child.
                    dataSeries.DataPoints.Add(new DataPoint(0, 0));
                }
            };
            var remove = new Button { Content = "Remove Point", Margin = new Thickness(4) };
            remove.Click += delegate
            {
                var dataSeries = DataContext as DataSeries;
                var dataPoint = _dataPoints.SelectedItem as DataPoint;
                // Nothing happens without both a series and a selected row.
                if (dataSeries != null && dataPoint != null)
                {
                    dataSeries.DataPoints.Remove(dataPoint);
                }
            };
            var buttons = new StackPanel { Orientation = Orientation.Horizontal };
            buttons.Children.Add(add);
            buttons.Children.Add(remove);

            var panel = new DockPanel();
            DockPanel.SetDock(settings, Dock.Top);
            DockPanel.SetDock(buttons, Dock.Bottom);
            panel.Children.Add(settings);
            panel.Children.Add(buttons);
            // Added last and left undocked, the grid fills the space between the settings and the
            // buttons.
            panel.Children.Add(_dataPoints);
            Content = panel;
        }

        private static void AddField(Panel panel, string label, FrameworkElement editor, DependencyProperty property, string path, IValueConverter converter)
        {
            // Check boxes pass no label, because their own content already names them.
            if (label != null)
            {
                panel.Children.Add(new Label { Content = label, Padding = new Thickness(0, 4, 0, 0) });
            }
            // Sources update when the editor loses focus, so half-typed text is not applied at
            // every keystroke. A converter is passed only for the colour field.
            editor.SetBinding(property, new Binding(path) { Converter = converter, UpdateSourceTrigger = UpdateSourceTrigger.LostFocus });
            panel.Children.Add(editor);
        }
    }
}
