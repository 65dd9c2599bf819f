using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Localize
{
    /// <summary>
    /// The element names of a parameter's enumeration with a translation key per element. A
    /// parameter that is not enumerated gets NullLocalizedEnumeration, which shows values as they
    /// are.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(LocalizedEnumerationConverter))]
    public class LocalizedEnumeration
    {
        private static readonly LocalizedEnumeration _nullLocalizedEnumeration = new LocalizedEnumeration(null);

        private readonly EnumerationDescriptor _descriptor;
        // Element name to key; an element with no key is not held.
        private readonly Dictionary<string, string> _localizationIndices = new Dictionary<string, string>();

        [field: NonSerialized]
        public event Action<LocalizedEnumeration> Changed;

        private LocalizedEnumeration(EnumerationDescriptor descriptor)
        {
            _descriptor = descriptor;
        }

        public static LocalizedEnumeration NullLocalizedEnumeration
        {
            get { return _nullLocalizedEnumeration; }
        }

        /// <summary>
        /// Keeps the existing object, and so its keys, while the parameter's enumeration is
        /// equal; otherwise it starts again with no keys.
        /// </summary>
        public static LocalizedEnumeration Get(LocalizedEnumeration existingEnumeration, ParameterDescriptor parameterDescriptor)
        {
            var dataType = parameterDescriptor == null ? null : parameterDescriptor.DataTypeDescriptor as EnumeratedIntegerDescriptor;
            return Get(existingEnumeration, dataType == null ? null : dataType.Enumeration);
        }

        /// <summary>
        /// The same for an enumeration itself (a logic manager's input).
        /// </summary>
        public static LocalizedEnumeration Get(LocalizedEnumeration existingEnumeration, EnumerationDescriptor enumeration)
        {
            if (enumeration == null)
                return NullLocalizedEnumeration;

            if (existingEnumeration != null && enumeration.Equals(existingEnumeration._descriptor))
                return existingEnumeration;

            return new LocalizedEnumeration(enumeration);
        }

        [Browsable(false)]
        public bool CanLocalize
        {
            get { return _descriptor != null && _descriptor.Elements.Count > 0; }
        }

        /// <summary>
        /// One text per element in enumeration order; each shows its translation.
        /// </summary>
        [Browsable(false)]
        public LocalizedString[] Elements
        {
            get
            {
                if (_descriptor == null)
                    return new LocalizedString[0];

                var elements = new LocalizedString[_descriptor.Elements.Count];
                for (int i = 0; i < elements.Length; i++)
                    elements[i] = GetElement(_descriptor.Elements[i].Name);
                return elements;
            }
        }

        public string GetLocalizationIndex(string elementName)
        {
            string index;
            return _localizationIndices.TryGetValue(elementName, out index) ? index : null;
        }

        private LocalizedString GetElement(string elementName)
        {
            return new LocalizedString(elementName, GetLocalizationIndex(elementName));
        }

        private bool IsElement(string name)
        {
            return _descriptor != null && _descriptor.Elements.Any(element => element.Name == name);
        }

        /// <summary>
        /// The text to show for a value given as its element name; other text (a number, the
        /// Else text) is shown as it is.
        /// </summary>
        public string GetDisplayString(string value)
        {
            return LocalizationProvider.LocalizedText(value == null ? null : GetLocalizationIndex(value), value);
        }

        /// <summary>
        /// The element of the name as it stands in Elements (equal to that item), or the name
        /// itself when no element has it.
        /// </summary>
        public object GetDisplayValue(string elementName)
        {
            if (!IsElement(elementName))
                return elementName;

            return GetElement(elementName);
        }

        public void AddLocalizationIndicesTo(ICollection<string> indices)
        {
            foreach (string index in _localizationIndices.Values)
                indices.Add(index);
        }

        /// <summary>
        /// Each element is keyed by the enumeration's name and the element name.
        /// </summary>
        public void AssignLocalizationIndices()
        {
            if (_descriptor == null)
                return;

            _localizationIndices.Clear();
            foreach (EnumerationDescriptor.EnumerationElement element in _descriptor.Elements)
            {
                string index = LocalizationProvider.GetLocalizationIndex(_descriptor.Name.AsArray, element.Name);
                if (index != null)
                    _localizationIndices[element.Name] = index;
            }
            NotifyChanged();
        }

        public void ClearLocalizationIndicies()
        {
            if (_localizationIndices.Count == 0)
                return;

            _localizationIndices.Clear();
            NotifyChanged();
        }

        public override string ToString()
        {
            return _descriptor == null ? string.Empty : _descriptor.Name.DisplayName;
        }

        private void NotifyChanged()
        {
            var handler = Changed;
            if (handler != null)
                handler(this);
        }
    }
}
