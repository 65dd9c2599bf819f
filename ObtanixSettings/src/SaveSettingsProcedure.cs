using System;
using System.Collections.Generic;
using System.ComponentModel;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Settings
{
    /// <summary>
    /// Saves the settings of a device into a settings file: the groups to save are asked for
    /// (ReadyForGroups, then ContinueSaveWithGroups) when the SID has groups, the settings are
    /// read one at a time (SaveStarted, SettingRead), the notes are asked for (ReadyForNotes,
    /// then ContinueSaveWithNotes) and the file is written.
    /// </summary>
    public class SaveSettingsProcedure : IDisposable
    {
        private readonly IParameterDocument _parameterDocument;
        private readonly SettingsFile _settingsFile;
        private readonly bool _selectGroups;
        private readonly bool _includeDerived;
        private readonly Action _finished;
        private readonly Action<string> _failed;
        private IDeviceSettings _deviceSettings;
        private int _settingsRead;
        private bool _ended;

        public event Action<IParameterDocument> ReadyForGroups;
        public event Action<int> SaveStarted;
        public event Action<int> SettingRead;
        public event Action ReadyForNotes;

        /// <param name="selectGroups">The groups to save are asked for, when the SID has groups.</param>
        /// <param name="includeDerived">Settings that follow from others (computed parameters, structure fields) are saved too.</param>
        public SaveSettingsProcedure(IParameterDocument parameterDocument, SettingsFile settingsFile, bool selectGroups, bool includeDerived, Action finished,
                                     Action<string> failed)
        {
            _parameterDocument = parameterDocument;
            _settingsFile = settingsFile;
            _selectGroups = selectGroups;
            _includeDerived = includeDerived;
            _finished = finished;
            _failed = failed;
        }

        public void Start()
        {
            _deviceSettings = _includeDerived ? _parameterDocument.GetSettingsForRead() : _parameterDocument.GetSettingsForWrite();
            _deviceSettings.File = _settingsFile;
            if (_selectGroups && _parameterDocument.SidDocument.SupportsGroups && ReadyForGroups != null)
            {
                ReadyForGroups(_parameterDocument);
            }
            else
            {
                ContinueSaveWithGroups(null);
            }
        }

        /// <summary>
        /// Null or no groups saves every setting.
        /// </summary>
        public void ContinueSaveWithGroups(ICollection<GroupDescriptor> groups)
        {
            if (_ended)
            {
                return;
            }
            _deviceSettings.SaveSettingsGroups = groups;
            _deviceSettings.AssignSettingsFileProperties();
            SaveStarted?.Invoke(_deviceSettings.Count);
            ReadNextSetting();
        }

        public void ContinueSaveWithNotes(string notes, ISynchronizeInvoke synchronizingObject)
        {
            _settingsFile.Notes = notes;
            _deviceSettings.Save(() => End(_finished), failure => End(() => _failed("The settings file could not be saved: " + failure)), synchronizingObject);
        }

        public void Cancel(string reason)
        {
            End(() => _failed(reason));
        }

        public void Dispose()
        {
            End(() => { });
        }

        private void ReadNextSetting()
        {
            if (!_ended && !_deviceSettings.SaveNextSetting(SettingSaved))
            {
                if (ReadyForNotes != null)
                {
                    ReadyForNotes();
                }
                else
                {
                    ContinueSaveWithNotes(_settingsFile.Notes, null);
                }
            }
        }

        private void SettingSaved(bool successful, ParameterName settingName)
        {
            if (!successful)
            {
                Cancel("Setting " + settingName.DisplayName + " could not be read from the device.");
                return;
            }
            SettingRead?.Invoke(++_settingsRead);
            ReadNextSetting();
        }

        private void End(Action report)
        {
            if (_ended)
            {
                return;
            }
            _ended = true;
            _deviceSettings?.AbortSavingSettings();
            report();
        }
    }
}
