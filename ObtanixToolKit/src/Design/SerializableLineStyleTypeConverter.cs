namespace Obtanix.ToolKit.Design
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Globalization;

    using Obtanix.ToolKit.LineStyles;

    /// <summary>
    /// Type converter for LineStyle objects.
    /// </summary>
    public class SerializableLineStyleTypeConverter : StringConverter
    {
        /// <summary>
        /// Standard Values are a list of property values supported
        /// by the property grid (or an editor interface.
        /// </summary>
        StandardValuesCollection _values;

        /// <summary>
        /// Gets a value indicating whether this converter can convert
        /// an object in the given source type to a string using the specified context.
        /// </summary>
        /// <param name="context">An <see cref="T:System.ComponentModel.ITypeDescriptorContext" /> that provides a format context.</param>
        /// <param name="sourceType">A <see cref="T:System.Type" /> that represents the type you want to convert from.</param>
        /// <returns>
        /// true if this converter can perform the conversion; otherwise, false.
        /// </returns>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            // Only strings convert in; other source types are refused here rather than passed to
            // the base class.
            return (sourceType == typeof(string));
        }

        /// <summary>
        /// Returns whether this object supports a standard set of values that can be picked from a list,
        /// using the specified context.
        /// </summary>
        /// <param name="context">An <see cref="T:System.ComponentModel.ITypeDescriptorContext" /> that provides a format context.</param>
        /// <returns>
        /// true if <see cref="M:System.ComponentModel.TypeConverter.GetStandardValues(System.ComponentModel.ITypeDescriptorContext)" /> should be called to find a common set of values; otherwise, false.
        /// </returns>
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        /// <summary>
        /// Returns whether the collection of standard values returned from
        /// System.ComponentModel.TypeConverter.GetStandardValues() is an exclusive list. 
        /// </summary>
        /// <param name="context">An <see cref="T:System.ComponentModel.ITypeDescriptorContext" /> that provides a format context.</param>
        /// <returns>
        /// true if the collection returned from <see cref="M:System.ComponentModel.TypeConverter.GetStandardValues(System.ComponentModel.ITypeDescriptorContext)" /> is an exhaustive list of possible values; false if other values are possible.
        /// </returns>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            // Exclusive makes the property grid offer only the drop-down list, with no free-text
            // entry.
            return true;
        }

        /// <summary>
        /// Converts the specified value object to the specified destination type.
        /// </summary>
        /// <param name="context">An ITypeDescriptorContext that provides a format context.</param>
        /// <param name="culture">A CultureInfo object that specifies formatting conventions used by a particular culture.</param>
        /// <param name="value">The value object to convert.</param>
        /// <param name="destinationType">The destination type to which to convert the value.</param>
        /// <returns>System.Object.</returns>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                // For a picked value to convert back, this text must be a LineStyle name, because
                // ConvertFrom parses it as one.
                return value.ToString();
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }

        /// <summary>
        /// Converts the specified value object to the converter's native type.
        /// </summary>
        /// <param name="context">An <see cref="T:System.ComponentModel.ITypeDescriptorContext" /> that provides a format context.</param>
        /// <param name="culture">A <see cref="T:System.Globalization.CultureInfo" />. If null is passed, the current culture is assumed.</param>
        /// <param name="value">The <see cref="T:System.Object" /> to convert.</param>
        /// <returns>
        /// An <see cref="T:System.Object" /> that represents the converted value.
        /// </returns>
        /// <exception cref="System.FormatException">
        /// Unable to convert  + value.ToString() + to the proper LineStyle enumeration value.
        /// </exception>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if ((value is string) && (!string.IsNullOrEmpty((string)value)))
            {
                try
                {
                    var name = (string)value;
                    // Parsing ignores case. It also accepts numeric strings, including numbers
                    // that match no named member.
                    var style = (LineStyle)Enum.Parse(typeof(LineStyle), name, true);
                    return new SerializableLineStyle(style);
                }
                catch (Exception e)
                {
                    // Any parse failure, such as an unknown name or whitespace, is rethrown as a
                    // FormatException with the original as the inner exception.
                    throw new FormatException(string.Format("Unable to convert {0} to the proper LineStyle enumeration value.", (string)value), e);
                }
            }

            // Null, empty or non-string input yields LineStyle.Solid without parsing.
            return LineStyle.Solid;
        }
        
        /// <summary>
        /// Returns a collection of standard values for the data type this validator is designed for.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <returns>System.Object[].</returns>
        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // The list is built on the first call and then reused by this converter instance.
            // Enum.GetValues orders its entries by underlying value.
            if (_values == null)
            {
                var collection = new ArrayList();

                // Put all styles into a collection to be returned as a list to populate a drop down
                // list of styles in the property grid.
                foreach (LineStyle style in Enum.GetValues(typeof(LineStyle)))
                {
                    // Each entry is a SerializableLineStyle, so the grid shows it through the text
                    // from ConvertTo.
                    collection.Add(new SerializableLineStyle(style));
                }

                _values = new StandardValuesCollection(collection);
            }

            return _values;
        }
    }
}
