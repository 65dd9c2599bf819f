using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Obtanix.Localize
{
    /// <summary>
    /// Shows a LocalizedEventStatusConstantString in a property grid as one read-only row per
    /// value, named by the value and showing its translation key.
    /// </summary>
    internal class LocalizedEventStatusConstantStringConverter : TypeConverter
    {
        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return LocalizationProvider.AddInAssigned;
        }

        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            var list = new PropertyDescriptorCollection(null);
            // Events sharing a value share its row and, being keyed by it, its key; an empty value
            // has nothing to translate.
            var constants = ((LocalizedEventStatusConstantString)value).Constants.Where(c => !string.IsNullOrEmpty(c.Value));
            foreach (KeyValuePair<int, string> constant in constants.GroupBy(c => c.Value).Select(g => g.First()))
                list.Add(new ValuePropertyDescriptor(constant.Value, constant.Key));

            return list;
        }

        private class ValuePropertyDescriptor : SimplePropertyDescriptor
        {
            private readonly int _eventIdentifier;

            public ValuePropertyDescriptor(string name, int eventIdentifier)
                : base(typeof(LocalizedEventStatusConstantString), name, typeof(string))
            {
                _eventIdentifier = eventIdentifier;
            }

            public override object GetValue(object component)
            {
                return ((LocalizedEventStatusConstantString)component).GetLocalizationIndex(_eventIdentifier);
            }

            public override void SetValue(object component, object value)
            {
                // Keys change only through AssignLocalizationIndices or ClearLocalizationIndices.
                throw new NotSupportedException();
            }

            public override bool IsReadOnly
            {
                get { return true; }
            }
        }
    }
}
