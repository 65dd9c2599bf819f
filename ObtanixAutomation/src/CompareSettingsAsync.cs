/*
 * Reads a settings file, saves the connected device's current settings into a temporary settings
 * file, and reports whether the two match. The constructor reads the given file and calls
 * StartSave, which queues creation of a save procedure on the dispatcher. That procedure calls
 * back ReadyForGroups and ReadyForNotes to get the groups and notes it needs, then calls
 * SaveFinished or SaveFailed. Both paths end in CompareFinished, which runs the finished callback
 * and then disposes, deleting the temporary file. Failures are stored in Exception instead of
 * being thrown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using Obtanix.DataAccess;
using Obtanix.Settings;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Automation
{
    /// <summary>
    /// Compares a set of settings with the settings in the current device
    /// </summary>
    internal class CompareSettingsAsync : IDisposable
    {
        /// <summary>
        /// A relative name, so the file is created in the process's current directory. Dispose
        /// deletes it.
        /// </summary>
        private const string TemporarySettingFileName = "Temp.wset";
        private Action _finished;
        private readonly SettingsFile _originalSettings;
        private readonly SettingsFile _deviceSettings;
        private readonly ISynchronizeInvoke _dispatcher;
        private readonly string[] _settingsGroupNames;
        private SaveSettingsProcedure _saveProcedure;
        private Device _device;
        private bool _settingsMatch;
        private bool _disposed;

        /// <summary>
        /// Work starts at once. If the settings file cannot be read, Abort runs the finished
        /// callback synchronously, before the constructor has returned.
        /// </summary>
        internal CompareSettingsAsync(Device device, string filePath, string[] settingsGroupNames, ISynchronizeInvoke dispatcher, Action finished)
        {
            _device = device;
            _settingsGroupNames = settingsGroupNames;
            _dispatcher = dispatcher;
            _finished = finished;

            try
            {
                _originalSettings = new SettingsFile(filePath);
                _originalSettings.Read();
            }
            catch (Exception)
            {
                // If the constructor throws before assignment, _originalSettings is still null
                // here, so the message is built from the given path.
                Abort(new ArgumentException("Error reading the settings file: " + filePath + ". The file may not be a valid settings file."));
                return;
            }

            // The device's settings are saved into this second file, which the comparison then
            // reads against the original.
            _deviceSettings = new SettingsFile(TemporarySettingFileName);

            StartSave();
        }

        public void Dispose()
        {
            // Dispose can be reached more than once, so a repeated call must do nothing.
            if (_disposed) return;

            _disposed = true;

            if (_saveProcedure != null)
                _saveProcedure.Dispose();

            // This is null only when the constructor aborted while reading the original file. In
            // that case StartSave never ran, so no temporary file is deleted.
            if (_deviceSettings != null)
            {
                if (File.Exists(TemporarySettingFileName))
                    File.Delete(TemporarySettingFileName);

                _deviceSettings.Dispose();
            }
        }

        public Exception Exception { get; set; }

        public bool SettingsMatch
        {
            get { return _settingsMatch; }
        }

        private void StartSave()
        {
            // BeginInvoke returns immediately, so the save procedure is built and started on the
            // dispatcher's thread without the caller waiting.
            _dispatcher.BeginInvoke(new Action(
                () =>
                    {
                        try
                        {
                            _saveProcedure = new SaveSettingsProcedure(_device.ParameterDocument, _deviceSettings, true, false, SaveFinished, SaveFailed);
                            // The handlers are attached before Start, so the procedure's requests
                            // for groups and notes reach this object.
                            _saveProcedure.ReadyForGroups += ReadyForGroups;
                            _saveProcedure.ReadyForNotes += ReadyForNotes;
                            Trace("Starting to save settings");
                            _saveProcedure.Start();
                        }
                        catch (Exception ex)
                        {
                            Abort(new Exception("Failed to save settings", ex));
                        }
                    }), null);
        }

        private void SignalFinished()
        {
            if (_finished != null)
                _finished();
        }

        private void SaveFinished()
        {
            Trace("Finished saving settings");

            CompareSettings();
        }

        private void SaveFailed(string failureDescription)
        {
            Abort(new Exception("Failed to save settings: " + failureDescription));
        }

        /// <summary>
        /// Each requested name is matched to the SID's group descriptor by exact, case-sensitive
        /// string equality. A null name array sends an empty group list. For example, with names
        /// {"Motor", "IO"} and no "IO" group, "Motor" is added and the search then aborts at "IO".
        /// </summary>
        private void ReadyForGroups(IParameterDocument parameterDocument)
        {
            var groupsToSave = new List<GroupDescriptor>();

            if (_settingsGroupNames != null)
            {
                foreach (var name in _settingsGroupNames)
                {
                    var found = false;
                    foreach (GroupDescriptor group in parameterDocument.SidDocument.GroupDescriptors.Values)
                    {
                        if (group.Name.Equals(name))
                        {
                            groupsToSave.Add(group);
                            found = true;
                            break;
                        }
                    }

                    if (!found)
                    {
                        // After an abort the save is never continued. CompareFinished disposes the
                        // save procedure.
                        Abort(new Exception("Invalid group name: " + name));
                        return;
                    }
                }
            }

            _saveProcedure.ContinueSaveWithGroups(groupsToSave);
        }

        private void ReadyForNotes()
        {
            _saveProcedure.ContinueSaveWithNotes("Temporary settings for comparison", _dispatcher);
        }

        private void CompareSettings()
        {
            Trace("Comparing settings");

            // A match needs no setting names that exist only in the original, none that exist only
            // in the device copy, and no value differences. Value differences are checked only
            // from the original against the device copy.
            _settingsMatch = _originalSettings.GetSettingNameDifferences(_deviceSettings).Length == 0 && _deviceSettings.GetSettingNameDifferences(_originalSettings).Length == 0 &&
                             _originalSettings.GetParameterValueDifferences(_deviceSettings).Length == 0;

            CompareFinished();
        }

        /// <summary>
        /// The finished callback runs before Dispose deletes the temporary file and disposes both
        /// the save procedure and the device settings.
        /// </summary>
        private void CompareFinished()
        {
            Trace("Compare finished");

            SignalFinished();

            Dispose();
        }

        /// <summary>
        /// Records the exception for the caller, then ends the run the same way a successful
        /// comparison does.
        /// </summary>
        private void Abort(Exception exception)
        {
            Trace(exception.Message);

            Exception = exception;

            CompareFinished();
        }

        private void Trace(string msg)
        {
            System.Diagnostics.Trace.WriteLine(msg, GetType().FullName);
        }
    }
}
