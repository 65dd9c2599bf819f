/*
 * Contract for a device's settings, held in an ISettingsFile. SaveNextSetting and WriteNextSetting
 * each process the next setting through a delegate and return a bool, and each has a matching
 * abort method. Save reports completion, or failure with a message, through callbacks and is given
 * an ISynchronizeInvoke. WriteHasFailed and ReadFailed expose failure state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Obtanix.Sid.Descriptors;


namespace Obtanix.DataAccess
{
    public interface IDeviceSettings
    {
        ISettingsFile File { get; set; }
        ICollection<GroupDescriptor> SaveSettingsGroups { get; set; }
        int Count { get; }
        bool ExpectSaveValuesAfterSettingsLoad { get; set; }
        bool WriteHasFailed { get; }
        bool ReadFailed { get; }

        bool SaveNextSetting(SaveSettingDelegate saveSettingDelegate);
        void AbortSavingSettings();
        void AssignSettingsFileProperties();
        void Save(Action saveFinished, Action<string> saveFailed, ISynchronizeInvoke synchronizingObject);

        bool WriteNextSetting(WriteSettingDelegate writeSettingDelegate);
        void AbortWritingSettings();
    }
}
