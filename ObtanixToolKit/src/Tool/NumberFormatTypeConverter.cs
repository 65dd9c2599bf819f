using System;
using System.ComponentModel;
using System.Globalization;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Shows a number format in the property grid as its type and, for Fixed and Scientific, its
    /// decimal places ("Fixed, 2"), and opens it to edit both.
    /// </summary>
    public class NumberFormatTypeConverter : ExpandableObjectConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            NumberFormat format = value as NumberFormat;
            if (destinationType == typeof(string) && format != null)
            {
                return format.NumberFormatType == NumberFormat.NumberFormats.Auto
                    ? format.NumberFormatType.ToString()
                    : format.NumberFormatType + ", " + format.Precision;
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
