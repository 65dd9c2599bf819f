using System.Globalization;

namespace LorlaVex
{
    static class Utilities
    {
        /// <summary>
        /// Parses a decimal number or a hexadecimal one written with "0x". Throws a FormatException
        /// on anything else.
        /// </summary>
        public static uint ParseNumber(string text)
        {
            text = text.Trim();
            if (text.StartsWith("0x") || text.StartsWith("0X"))
                return uint.Parse(text.Substring(2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
            return uint.Parse(text, NumberStyles.None, CultureInfo.InvariantCulture);
        }
    }
}
