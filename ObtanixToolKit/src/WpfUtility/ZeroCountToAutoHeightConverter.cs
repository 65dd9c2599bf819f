/*
 * Turns a count into a height value for a binding: the text "Auto" for zero or less, and null for
 * any positive count.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Obtanix.ToolKit.WpfUtility
{
    public class ZeroCountToAutoHeightConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The unboxing cast requires a boxed int, so a long, a string or null throws rather
            // than being converted.
            if ((int)value > 0)
            {
                return null;
            }
            else
            {
                return "Auto";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
