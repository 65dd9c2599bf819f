using System;
using System.ComponentModel;

namespace Obtanix.Localize
{
    /// <summary>
    /// Shows a LocalizedEnumeration in a property grid as one read-only row per element, named by
    /// the element and showing its translation key.
    /// </summary>
    internal class LocalizedEnumerationConverter : TypeConverter
    {
        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return LocalizationProvider.AddInAssigned;
        }

        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            var list = new PropertyDescriptorCollection(null);
            foreach (LocalizedString element in ((LocalizedEnumeration)value).Elements)
                list.Add(new ElementPropertyDescriptor(element.DefaultText));

            return list;
        }

        private class ElementPropertyDescriptor : SimplePropertyDescriptor
        {
            public ElementPropertyDescriptor(string name)
                : base(typeof(LocalizedEnumeration), name, typeof(string))
            {
            }

            public override object GetValue(object component)
            {
                return ((LocalizedEnumeration)component).GetLocalizationIndex(Name);
            }

            public override void SetValue(object component, object value)
            {
                // Keys change only through AssignLocalizationIndices or ClearLocalizationIndicies.
                throw new NotSupportedException();
            }

            public override bool IsReadOnly
            {
                get { return true; }
            }
        }
    }
}
