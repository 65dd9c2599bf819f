/*
 * Drives one asynchronous load of a settings file into a device's parameter document and reports
 * the end through a single callback. The constructor checks the file and queues the start on the
 * dispatcher. There a load procedure is built and its prompts are answered automatically: preload
 * messages and shutdown warnings are accepted, and a specification mismatch is accepted or turned
 * into a failure, depending on the strict flag. A reported failure, a lost connection or an error
 * while starting sets Exception and then runs the same finish path as success, so the callback
 * fires on failure as well as success, and the object then disposes itself.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using Obtanix.DataAccess;
using Obtanix.Settings;

namespace Obtanix.Automation
{
    internal class LoadSettingsAsync : IDisposable
    {
        private readonly Action _settingsLoaded;
        private readonly SettingsFile _settings;
        private readonly ISynchronizeInvoke _dispatcher;
        private readonly bool _strictCompatibilityRequired;
        private LoadSettingsProcedure _loadProcedure;
        private readonly Device _device;

        /// <summary>
        /// Load a settings file to the device.
        /// Exception is thrown if the loading can not start. Otherwise exception
        /// can be found in Exception property after the load process has finished.
        /// </summary>
        internal LoadSettingsAsync(Device device, string filePath, bool strictCompatibility, 
            ISynchronizeInvoke dispatcher, Action settingsLoaded)
        {
            // The missing-file check is the only failure thrown to the caller; anything after the
            // queued start is reported through the Exception property.
            if (!File.Exists(filePath))
            {
                throw new ArgumentException("Invalid file path");
            }

            _device = device;
            _strictCompatibilityRequired = strictCompatibility;
            _dispatcher = dispatcher;
            _settingsLoaded = settingsLoaded;
            _settings = new SettingsFile(filePath);

            // The start is queued rather than run here, so the constructor returns before any
            // device work, and the procedure is created and started on the dispatcher's thread.
            StartLoad();
        }

        public void Dispose()
        {
            // Still null when the procedure constructor threw, because Abort reaches Dispose
            // through LoadFinished before the field was assigned.
            if (_loadProcedure != null)
            {
                _loadProcedure.Dispose();
            }

            if (_device.ParameterDocument.Session != null)
            {
                _device.ParameterDocument.Session.Reconnecting -= Reconnecting;
            }
        }

        public Exception Exception { get; set; }

        private void StartLoad()
        {
            _dispatcher.BeginInvoke(new Action(() =>                                 
            {
                try
                {
                    // Completion and failure come back through LoadFinished and LoadFailed; the
                    // prompt handlers below are attached before Start so prompts raised once the
                    // load runs reach them.
                    _loadProcedure = new LoadSettingsProcedure(_settings, _device.ParameterDocument, _dispatcher, LoadFinished, LoadFailed, null, null, true, true);
                    _loadProcedure.WaitingForPreloadMessageAcknowledge += PreloadMessage;
                    _loadProcedure.SpecificationMismatch += SpecificationMismatch;
                    _loadProcedure.ShutdownWarning += ShutdownWarning;
                    // Detached again in Dispose, so a reconnect after the load has finished no
                    // longer aborts anything.
                    _device.ParameterDocument.Session.Reconnecting += Reconnecting;
                    Trace("Starting to load settings");
                    _loadProcedure.Start();
                }
                catch (Exception e)
                {
                    Abort(new Exception("Failed to load settings", e));
                }

            }), null);
        }

        private void SignalSettingsLoaded()
        {
            if (_settingsLoaded != null)
            {
                _settingsLoaded();
            }
        }

        /// <summary>
        /// Reached on success and, through Abort, on every failure path in this class, so it is the
        /// single place that signals the caller and releases the procedure.
        /// </summary>
        private void LoadFinished()
        {
            Trace("Finished loading settings");
            SignalSettingsLoaded();
            Dispose();
        }
        private void LoadFailed(string failureDescription)
        {
            Abort(new Exception("Failed to load settings: " + failureDescription));
        }

        private void Reconnecting(ISession session)
        {
            if (_loadProcedure.IsResetting)  // Ignore this, as device passes through reconnecting state while resetting.
            {
                return;
            }

            const string message = "Connection to device is lost.";
            Abort(new InvalidOperationException(message));
        }

        private void PreloadMessage(SettingsFile settingsFile)
        {
            _loadProcedure.ContinueLoadWithPreloadMessage();
        }

        private void SpecificationMismatch(string message)
        {
            if (_strictCompatibilityRequired)
            {
                LoadFailed(message);
                return;
            }
            // Without strict compatibility the mismatch is accepted and the load continues, with
            // null passed to the procedure.
            _loadProcedure.ContinueLoadWithSpecificationMismatch(null);
        }

        private void ShutdownWarning(string message)
        {
            _loadProcedure.ContinueLoadWithShutdown();
        }

        private void Abort(Exception exception)
        {
            Trace(exception.Message);
            // Set before LoadFinished so the exception is already visible when the settings-loaded
            // callback runs; callers tell success from failure by checking it there.
            Exception = exception;
            LoadFinished();
        }

        private void Trace(string msg)
        {
            // Fully qualified because this method's own name hides the Trace class; the trace
            // category is the runtime type's full name.
            System.Diagnostics.Trace.WriteLine(msg, GetType().FullName);
        }
    }
}
