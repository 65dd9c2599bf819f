using System;
using System.ComponentModel;
using System.Globalization;

namespace Obtanix.Localize
{
    /// <summary>
    /// Lets a property grid edit a LocalizedString as text: typed text becomes a new string with
    /// no translation key. While a localization add-in is assigned the row expands to show the
    /// default text and the key.
    /// </summary>
    internal class LocalizedStringConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            // Only a property of exactly this type takes the plain string; a derived type keeps
            // the members the string would lose.
            if (sourceType == typeof(string))
                return context == null || context.PropertyDescriptor == null || context.PropertyDescriptor.PropertyType == typeof(LocalizedString);

            return base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string text = value as string;
            if (text != null)
                return new LocalizedString(text);

            return base.ConvertFrom(context, culture, value);
        }

        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return LocalizationProvider.AddInAssigned;
        }

        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            return TypeDescriptor.GetProperties(value, attributes, true);
        }
    }
}
