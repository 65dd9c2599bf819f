using System;
using System.Collections.Generic;

namespace Obtanix.SettingsConversion
{
    /// <summary>
    /// What a conversion library reaches of the conversion: the source file's settings, read
    /// only, and the target file's, by name.
    /// </summary>
    public interface ISettingsAccess2
    {
        IBasicSetting1 SourceBasicSetting(string name);
        IBasicSetting1 TargetBasicSetting(string name);
        void AddTargetBasicSetting(string name, IConvertible value);
        IArraySetting1 SourceArraySetting(string name);
        IArraySetting1 TargetArraySetting(string name);
        void AddTargetArraySetting(string name, IEnumerable<IConvertible> values);
        IStructureSetting1 SourceStructureSetting(string name);
        IStructureSetting1 TargetStructureSetting(string name);
        void AddTargetStructureSetting(string name, IDictionary<string, IConvertible> fieldValues);
        ILookupTableSetting1 SourceLookupTableSetting(string name);
        ILookupTableSetting1 TargetLookupTableSetting(string name);
        void AddTargetLookupTableSetting(string name, IEnumerable<IConvertible> outputArrayValues, IDictionary<string, IEnumerable<IConvertible>> indexArrayValues);
        string SourceNotes { get; }
        void SetTargetNotes(string notes);
        ICollection<string> SourceSettingNames { get; }
        void RemoveSettingFromTarget(string settingName);

        /// <summary>
        /// Asks the user for the values of the target's settings and returns once given.
        /// </summary>
        void EditSettings(IEnumerable<string> settingsNames);
    }
}
