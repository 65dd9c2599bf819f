/*
 * A WPF binding converter that collapses an element when the bound color is fully transparent and
 * shows it otherwise.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Obtanix.ToolKit.ColorRepresentations;
using System.Globalization;

namespace Obtanix.ToolKit.WpfUtility.ColorPicker
{
    public class TransparentColorToVisibilityConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Values that are not a string, Color or SerializableColor, including null, stay
            // Transparent and so collapse.
            Color color = Colors.Transparent;

            if (value is string)
            {
                // Parsed with WPF's ColorConverter, so "#00FF0000" has alpha 0 and collapses while
                // "Red" shows.
                color = (Color)ColorConverter.ConvertFromString((string)value);
            }
            else if (value is Color)
            {
                color = (Color)value;
            }
            else if (value is SerializableColor)
            {
                color = ((SerializableColor)value).WpfColor;
            }

            return (color.A == 0) ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

        #endregion
    }
}
