using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Settings
{
    /// <summary>
    /// The settings of a device and a settings file (File) they go to or come from: read from the
    /// device into the file by the SettingsSaver, written from the file into the device by a
    /// SettingsLoader. Each dictionary holds one kind of setting parameter of the device, keyed
    /// by ParameterName.
    /// </summary>
    public class DeviceSettings : IDeviceSettings
    {
        private readonly ISidDocument _sidDocument;
        private readonly SettingsSaver _settingsSaver;
        private readonly SettingsLoader _settingsLoader;
        private ICollection<GroupDescriptor> _saveSettingsGroups;

        public DeviceSettings(IParameterDocument parameterDocument, IDictionary parameters, IDictionary arrayParameters,
                              IDictionary lookupTableParameters, IDictionary logicManagerParameters, IDictionary structureParameters,
                              ISidDocument sidDocument, SettingsSaver settingsSaver)
        {
            _sidDocument = sidDocument;
            _settingsSaver = settingsSaver;
            _settingsLoader = new SettingsLoader(parameterDocument, parameters.Values, arrayParameters.Values, lookupTableParameters.Values,
                                                 logicManagerParameters.Values, structureParameters.Values);
            ExpectSaveValuesAfterSettingsLoad = true;
        }

        public ISettingsFile File { get; set; }

        /// <summary>
        /// The groups whose settings are read from the device; null or empty reads them all.
        /// </summary>
        public ICollection<GroupDescriptor> SaveSettingsGroups
        {
            get { return _saveSettingsGroups; }
            set
            {
                _saveSettingsGroups = value;
                _settingsSaver.Groups = value;
            }
        }

        public int Count => _settingsSaver.Count;

        public bool ExpectSaveValuesAfterSettingsLoad { get; set; }

        public bool WriteHasFailed { get; private set; }

        public bool ReadFailed => _settingsSaver.ReadFailed;

        public bool SaveNextSetting(SaveSettingDelegate saveSettingDelegate)
        {
            return _settingsSaver.SaveNextSetting(File, saveSettingDelegate);
        }

        public void AbortSavingSettings()
        {
            _settingsSaver.Abort();
        }

        /// <summary>
        /// Gives the file the SID of the device.
        /// </summary>
        public void AssignSettingsFileProperties()
        {
            File.AssociateWith(_sidDocument);
        }

        /// <summary>
        /// Saves the file.
        /// </summary>
        public void Save(Action saveFinished, Action<string> saveFailed, ISynchronizeInvoke synchronizingObject)
        {
            File.Save(saveFinished, saveFailed, synchronizingObject);
        }

        public bool WriteNextSetting(WriteSettingDelegate writeSettingDelegate)
        {
            _settingsLoader.SetSettingsFile(File);
            _settingsLoader.ExpectSaveValuesAfterLoad = ExpectSaveValuesAfterSettingsLoad;
            return _settingsLoader.WriteNextSetting((result, settingName) =>
            {
                if (result == WriteSettingResult.Fail)
                {
                    WriteHasFailed = true;
                }
                writeSettingDelegate(result, settingName);
            });
        }

        public void AbortWritingSettings()
        {
            _settingsLoader.Abort();
        }

        /// <summary>
        /// Traces a setting that could not be written; a hidden one is not named.
        /// </summary>
        public static void TraceWriteError(IParameter parameter, string identifier, string message)
        {
            string name = parameter.IsHidden ? "<HiddenParameter>" : parameter.Name.ToString();
            Trace.WriteLine(string.Format("Write to setting {0} ({1}) failed: {2}", name, identifier, message), "Settings");
        }
    }
}
