/*
 * Pairs an unmatched source setting with an unmatched target setting so the source value can be
 * written under the target's descriptor. The value is taken from the source once, at construction.
 * IsValidMap checks that the target can parse the value, and MapValue writes it into the settings
 * file.
 */
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Settings
{
    public class SettingsMap
    {
        private const string MapItemString = "{0} --> {1}";

        public SettingsMap(NameDifference sourceNameDifference, NameDifference targetNameDifference)
        {
            SourceSettingNameDifference = sourceNameDifference;
            TargetSettingNameDifference = targetNameDifference;
            Value = SourceSettingNameDifference.Value;
        }

        public string MapString
        {
            get
            {
                // Uses the descriptors' raw names, so hidden settings are not masked here, unlike
                // in NameDifference.Name.
                return string.Format(MapItemString, OriginalParameterDescriptor.Name.ToString(), TargetParameterDescriptor.Name.ToString());
            }
        }

        public TextValue Value { get; }

        public IParameterDescriptor OriginalParameterDescriptor
        {
            get { return SourceSettingNameDifference.Descriptor; }
        }

        public IParameterDescriptor TargetParameterDescriptor
        {
            get { return TargetSettingNameDifference.Descriptor; }
        }

        public NameDifference SourceSettingNameDifference { get; }

        public NameDifference TargetSettingNameDifference { get; }

        public static bool IsValidMap(TextValue originalValue, IParameterDescriptor targetParameterDescriptor)
        {
            return (targetParameterDescriptor is ParameterDescriptor) &&
                (targetParameterDescriptor as ParameterDescriptor).DataTypeDescriptor.CanParse(originalValue);
        }

        public void MapValue(SettingsFile settingsFile, ISidDocument sidDocument)
        {
            // Any other descriptor type is skipped without writing anything.
            if (TargetParameterDescriptor is ParameterDescriptor)
            {
                settingsFile.AddSetting(TargetParameterDescriptor as ParameterDescriptor, Value);
            }
        }
    }
}
