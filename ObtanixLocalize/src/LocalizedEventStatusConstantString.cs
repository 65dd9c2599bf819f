using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Localize
{
    /// <summary>
    /// The values of a constant string attribute of an event status (one per event the SID knows)
    /// with a translation key per event.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(LocalizedEventStatusConstantStringConverter))]
    public class LocalizedEventStatusConstantString : ILocalizable
    {
        private readonly EventStatusDescriptor _descriptor;
        private readonly EventStatusDescriptor.AttributeDescriptor _attribute;
        // Event identifier to key; an event with no key is not held.
        private readonly Dictionary<int, string> _localizationIndices = new Dictionary<int, string>();

        public LocalizedEventStatusConstantString(EventStatusDescriptor descriptor, EventStatusDescriptor.AttributeDescriptor attribute)
        {
            _descriptor = descriptor;
            _attribute = attribute;
        }

        public EventStatusDescriptor Descriptor
        {
            get { return _descriptor; }
        }

        /// <summary>
        /// The attribute's value for each known event, by event identifier. An event holds one
        /// constant per constant attribute, in the order of those attributes.
        /// </summary>
        internal IEnumerable<KeyValuePair<int, string>> Constants
        {
            get
            {
                int position = _descriptor.Attributes.Where(attribute => attribute.IsConstant).ToList().IndexOf(_attribute);
                if (position < 0)
                    return Enumerable.Empty<KeyValuePair<int, string>>();

                return _descriptor.Events.Select(e => new KeyValuePair<int, string>(e.Identifier, e.Constants[position].AsString()));
            }
        }

        internal string GetLocalizationIndex(int eventIdentifier)
        {
            string index;
            return _localizationIndices.TryGetValue(eventIdentifier, out index) ? index : null;
        }

        /// <summary>
        /// The event's value in the current culture; baseValue, the value read, where the event has
        /// no translation.
        /// </summary>
        public TextValue GetLocalizedText(int eventIdentifier, TextValue baseValue)
        {
            string index = GetLocalizationIndex(eventIdentifier);
            if (index == null)
                return baseValue;

            return new TextValue(LocalizationProvider.LocalizedText(index, baseValue.AsString()));
        }

        /// <summary>
        /// The size of the widest value as shown in the current culture; empty when no event is
        /// known.
        /// </summary>
        public SizeF GetLongestConstantSize(Graphics graphics, Font font)
        {
            SizeF longest = SizeF.Empty;
            foreach (KeyValuePair<int, string> constant in Constants)
            {
                SizeF size = graphics.MeasureString(LocalizationProvider.LocalizedText(GetLocalizationIndex(constant.Key), constant.Value), font);
                if (size.Width > longest.Width)
                    longest = size;
            }
            return longest;
        }

        public void AddLocalizationIndicesTo(ICollection<string> indices)
        {
            foreach (string index in _localizationIndices.Values)
                indices.Add(index);
        }

        /// <summary>
        /// Each value is keyed by the event status and attribute names and the value itself.
        /// </summary>
        public void AssignLocalizationIndices()
        {
            string[] nameParts = _descriptor.Name.AsArray.Concat(new[] { _attribute.Name }).ToArray();
            _localizationIndices.Clear();
            foreach (KeyValuePair<int, string> constant in Constants)
            {
                string index = LocalizationProvider.GetLocalizationIndex(nameParts, constant.Value);
                if (index != null)
                    _localizationIndices[constant.Key] = index;
            }
        }

        public void ClearLocalizationIndices()
        {
            _localizationIndices.Clear();
        }

        public override string ToString()
        {
            return _attribute.Name;
        }
    }
}
