/*
 * Shows a WPF color as an "#AARRGGBB" hex string, one way only, because ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Obtanix.ToolKit.WpfUtility.ColorPicker
{
    [ValueConversion(typeof(System.Windows.Media.Color), typeof(String))]
    public class ColorToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            System.Windows.Media.Color color = (System.Windows.Media.Color)value;

            // Packs alpha, red, green and blue into 32 bits, so opaque red gives FFFF0000 and the
            // result "#FFFF0000".
            int argb = (int)((color.R << 16 | color.G << 8 | color.B | color.A << 24) & 0xffffffffL);

            // Only all-zero transparent black reads as "Transparent". Other transparent colors
            // still print as hex.
            if (argb == 0)
            {
                return "Transparent";
            }

            return "#" + argb.ToString("X8");
        }

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
