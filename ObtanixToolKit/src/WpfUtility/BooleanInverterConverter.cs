/*
 * A one-way WPF value converter that negates a boolean and returns null for any other input.
 */
using System;
using System.Windows.Data;

namespace Obtanix.ToolKit.WpfUtility
{
    public class BooleanInverterConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is Boolean)
            {
                return !(bool)value;
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Converting back is unsupported, so a binding that pushes a value back throws.
            throw new NotImplementedException();
        }
    }
}
