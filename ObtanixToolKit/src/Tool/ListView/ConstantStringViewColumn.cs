/*
 * A list-view column that shows an event status value as a localized constant string. ExtractValue
 * takes the base text and, while localization is on, looks up the localized text by the first
 * value of the event status structure. DescriptorChanged turns localization on only when the new
 * descriptor equals the one the constant strings were built for; otherwise the raw base text is
 * shown. Sorting compares the values as strings.
 */
using Obtanix.Sid.Descriptors;
using Obtanix.Localize;
using Obtanix.DataAccess;
using Obtanix.Sid;
using System.ComponentModel;
using Obtanix.ToolKit.Tool;
using System;

namespace Obtanix.ToolKit.Tool.ListView
{
    [Serializable()]
    [TypeConverter(typeof(ConstantStringViewColumnConverter))]
    public sealed class ConstantStringViewColumn : ViewColumn
    {
        private LocalizedEventStatusConstantString _localizedEventStatusConstantString;
        private bool _useLocalizedStrings = true;

        public event EventHandler ConstantStringsChanged;

        public ConstantStringViewColumn(string columnName, IEventAttributeDescriptor descriptor, IValueExtractor valueExtractor)
            : base(columnName, descriptor, valueExtractor)
		{
        }

        // Assumes that the column contains strings.
        public override int Compare(object x, object y)
        {
            // Values that are not both strings compare as equal (0), so they give no ordering.
            if ((x is String) && (y is String))
                return String.Compare((String)x, (String)y);

            return 0;
        }

        [Category("Appearance")]
        [Description("The localization index for each possible value.")]
        [DisplayName("Localized Values")]
        public LocalizedEventStatusConstantString ConstantStrings
        {
            get => _localizedEventStatusConstantString;
            set
            {
                _localizedEventStatusConstantString = value;
                if (this.ConstantStringsChanged != null)
                    ConstantStringsChanged(this, EventArgs.Empty);
            }
        }

        public override TextValue ExtractValue(IEventStatusParameter param, IStructure eventStatusStructure)
        {
            TextValue baseValue = base.ExtractValue(param, eventStatusStructure);
            if (baseValue == null)
            {
                return null;
            }

            if (_useLocalizedStrings)
            {
                // The first element of the structure's value, read as an integer, selects the
                // localized text, and the base value is passed along with it.
                return _localizedEventStatusConstantString.GetLocalizedText(eventStatusStructure.Value[0].AsInt(), baseValue);
            }
            else
            {
                return baseValue;
            }
        }

        public override void DescriptorChanged(EventStatusDescriptor descriptor)
        {
            // A descriptor other than the one the constant strings belong to switches localization
            // off, so the column shows the unmapped base text.
            _useLocalizedStrings = _localizedEventStatusConstantString.Descriptor.Equals(descriptor);
        }
    }
}
