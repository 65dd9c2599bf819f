/*
 * Converts a SerializableColor to "#" plus eight upper-case hex digits of its ARGB value, and
 * parses such text back; text of six or fewer digits gets a full alpha.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Obtanix.ToolKit.ColorRepresentations;

namespace Obtanix.ToolKit.WpfUtility.CustomWpfConverters
{
    /// <summary>
    /// Shows a colour as #AARRGGBB text, and reads such text (or #RRGGBB, opaque) back.
    /// </summary>
    [ValueConversion(typeof(SerializableColor), typeof(string))]
    public class SerializableColorToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var color = value as SerializableColor;
            // A null value, or one that is not a SerializableColor, shows as empty text. An
            // ArgbValue of 0xFF102030 shows as "#FF102030".
            return color == null ? string.Empty : "#" + color.ArgbValue.ToString("X8");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string text = (value ?? string.Empty).ToString().Trim().TrimStart('#');
            uint argb = uint.Parse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            // "#102030" parses to 0x102030 and, having six digits, gets alpha 0xFF to give
            // 0xFF102030. Eight digits keep the alpha as typed. Text that is not hex, including
            // empty text, makes uint.Parse throw.
            return new SerializableColor(text.Length <= 6 ? argb | 0xFF000000 : argb);
        }
    }
}
