/*
 * Maps a parameter status to the visibility of its legend swatch: Visible only for Ok, and
 * Collapsed for every other status.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Obtanix.ToolKit.Tool.XYChart
{
    public class ParameterStatusToLegendSwatchVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The unboxing cast needs a boxed ParameterStatus, so null or any other type throws
            // instead of yielding Collapsed.
            if ((DataAccess.ParameterStatus)value == DataAccess.ParameterStatus.Ok)
            {
                return Visibility.Visible;
            }
            else
            {
                return Visibility.Collapsed;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
