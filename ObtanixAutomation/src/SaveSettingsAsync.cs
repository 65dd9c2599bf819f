using System;
using System.Collections.Generic;
using System.ComponentModel;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.Settings;

namespace Obtanix.Automation
{
    /// <summary>
    /// Allows asynchronous saving of settings to a file.
    /// </summary>
    internal class SaveSettingsAsync : IDisposable
    {
        private readonly Action _settingsSaved;
        private readonly SettingsFile _settings;
        private readonly ISynchronizeInvoke _dispatcher;
        private readonly string[] _settingsGroupNames;
        private readonly string _notes;
        private SaveSettingsProcedure _saveProcedure;
        private Device _device;

        /// <summary>
        /// Initializes a new instance of the <see cref="SaveSettingsAsync"/> class.
        /// </summary>
        /// <param name="device">The device to save settings from.</param>
        /// <param name="filePath">The file to save the settings to.</param>
        /// <param name="settingsGroupNames">The group names to save.</param>
        /// <param name="notes">The notes to save.</param>
        /// <param name="dispatcher">The object that will be used to marshal the settingsSaved
        /// and finished callbacks, so they happen in the required thread.</param>
        /// <param name="settingsSaved">Callback to call when the settings are saved.</param>
        internal SaveSettingsAsync(Device device, string filePath, string[] settingsGroupNames, string notes, ISynchronizeInvoke dispatcher, Action settingsSaved)
        {
            _device = device;
            _settingsGroupNames = settingsGroupNames;
            _notes = notes;
            _dispatcher = dispatcher;
            _settingsSaved = settingsSaved;
            _settings = new SettingsFile(filePath);

            StartSave();
        }

        /// <summary>
        /// Called when the object is disposed.
        /// </summary>
        public void Dispose()
        {
            if (_saveProcedure != null)
            {
                _saveProcedure.Dispose();
            }

            // The Reconnecting handler is removed whether or not the save ever started; removing a
            // handler that was never added does nothing.
            _device.ParameterDocument.Session.Reconnecting -= Reconnecting;
        }

        /// <summary>
        /// Gets or sets an exception (or null if none).
        /// </summary>
        public Exception Exception { get; set; }

        private void StartSave()
        {
            // All setup runs on the dispatcher's thread, so the procedure, its events and the
            // Reconnecting hook all start on that thread.
            _dispatcher.BeginInvoke((Action)(() =>
                {
                    try
                    {
                        _saveProcedure = new SaveSettingsProcedure(_device.ParameterDocument, _settings, 
                                                                   true, false, SaveFinished, SaveFailed);
                        _saveProcedure.ReadyForGroups += ReadyForGroups;
                        _saveProcedure.ReadyForNotes  += ReadyForNotes;
                        // A lost connection during the save aborts it through Reconnecting.
                        _device.ParameterDocument.Session.Reconnecting += Reconnecting;

                        Trace("Starting to save settings");
                        _saveProcedure.Start();
                    }
                    catch (Exception e)
                    {
                        Abort(new Exception("Failed to save settings", e));
                    }
                }), null);
        }

        private void SignalSettingsSaved()
        {
            if (_settingsSaved != null)
            {
                // This callback is called directly, not through the dispatcher, so it runs on
                // whatever thread finished the save.
                _settingsSaved();
            }
        }

        private void SaveFinished()
        {
            Trace("Finished saving settings");

            SignalSettingsSaved();

            Dispose();
        }

        private void SaveFailed(string failureDescription)
        {
            Abort(new Exception("Failed to save settings: " + failureDescription));
        }

        private void ReadyForGroups(IParameterDocument parameterDocument)
        {
            var groups = new List<GroupDescriptor>();

            // Group names must match a descriptor's Name exactly, using String.Equals, which is
            // case-sensitive.
            foreach (var name in _settingsGroupNames)
            {
                var isMatch = false;
                foreach (GroupDescriptor grp in parameterDocument.SidDocument.GroupDescriptors.Values)
                {
                    if (grp.Name.Equals(name))
                    {
                        groups.Add(grp);
                        isMatch = true;
                        break;
                    }
                }

                if (!isMatch)
                {
                    Abort(new Exception("Invalid group name: " + name));
                    return;
                }
            }

            _saveProcedure.ContinueSaveWithGroups(groups);
        }

        private void ReadyForNotes()
        {
            _saveProcedure.ContinueSaveWithNotes(_notes, _dispatcher);
        }

        private void Reconnecting(ISession session)
        {
            Abort(new InvalidOperationException("Connect to device is lost."));
        }

        private void Abort(Exception exception)
        {
            Trace(exception.Message);

            Exception = exception;

            // Abort goes through the normal finish path, so the settingsSaved callback runs on
            // failure too; callers tell failure apart by checking Exception.
            SaveFinished();
        }

        private void Trace(string msg)
        {
            System.Diagnostics.Trace.WriteLine(msg, GetType().FullName);
        }
    }
}
