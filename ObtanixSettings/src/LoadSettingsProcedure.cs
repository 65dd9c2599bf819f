/*
 * Each step either calls the next one directly, raises an event and waits for one of the public
 * Continue methods, or sends a device request whose callback passes through OnThread before the
 * next step runs. Fail, Finish and Dispose share the Finished flag, so whichever of them comes
 * first ends the procedure, and any later call to Fail or Finish reports nothing. The only state
 * that has to be undone is the input/output lock and the write loop. Stop clears both, and Reset
 * releases the lock on the way to a successful finish.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Settings
{
    /// <summary>
    /// Loads a settings file into a device, step by step; a step that waits for the caller
    /// raises an event and goes on when the matching Continue method is called. The file's load
    /// message is shown first (WaitingForPreloadMessageAcknowledge). A file for another
    /// application is converted (ReadyToConvert, then ConvertSettings and Converted) or its
    /// differences are left to the user (SpecificationMismatch). Then the device's run status is
    /// read; a device that is controlling is warned of (ShutdownWarning) and stopped by locking
    /// its inputs and outputs (ShuttingDown). The SID's pre-load function runs, the settings are
    /// written (SettingWritten), the device saves its values (Saving) and is reset (Resetting)
    /// when asked for, and the post-load function runs. Device answers are handled on the
    /// synchronizer's thread.
    /// </summary>
    public class LoadSettingsProcedure : IDisposable
    {
        /// <summary>
        /// Not readonly: a conversion or the user's handling of a specification mismatch can
        /// replace it before GetRunStatus hands it to the device settings.
        /// </summary>
        private SettingsFile _settingsFile;
        private readonly IParameterDocument _parameterDocument;
        private readonly ISynchronizeInvoke _synchronizer;
        private readonly Action _finished;
        private readonly Action<string> _failed;
        private readonly ISettingsEditor _settingsEditor;
        private readonly string _settingsConversionDirectory;
        private readonly bool _saveAfterLoad;
        private readonly bool _resetAfterLoad;
        /// <summary>
        /// Set only when the file is not compatible with the device's SID, so ConvertSettings may
        /// be called only after ReadyToConvert has been raised.
        /// </summary>
        private ConvertSettingsProcedure _convertProcedure;
        private IDeviceSettings _deviceSettings;
        /// <summary>
        /// The handle returned by LockIO. It is held from ContinueLoadWithShutdown until Reset or
        /// Stop disposes it.
        /// </summary>
        private IDisposable _ioLock;
        /// <summary>
        /// Cleared by Stop, so a write callback that arrives after a failure or Dispose does not
        /// start another write.
        /// </summary>
        private bool _writing;
        /// <summary>
        /// Counts every answered write, failed ones included, and is passed to SettingWritten as
        /// the running total.
        /// </summary>
        private int _settingsWritten;

        public event Action<SettingsFile> WaitingForPreloadMessageAcknowledge;
        public event Action<string> SpecificationMismatch;
        public event Action<string> ReadyToConvert;
        public event Action<SettingsFile> Converted;
        public event Action<int> GettingRunStatus;
        public event Action<string> ShutdownWarning;
        public event Action<int> ShuttingDown;
        public event Action<string> ExecutingPreLoadFunction;
        public event Action<int> SettingWritten;
        public event Action Saving;
        public event Action Resetting;
        public event Action<string> ExecutingPostLoadFunction;

        /// <param name="saveAfterLoad">The device saves its values once the settings are written.</param>
        /// <param name="resetAfterLoad">The device is reset once the settings are written.</param>
        public LoadSettingsProcedure(SettingsFile settingsFile, IParameterDocument parameterDocument, ISynchronizeInvoke synchronizer, Action finished,
                                     Action<string> failed, ISettingsEditor settingsEditor, string settingsConversionDirectory, bool saveAfterLoad, bool resetAfterLoad)
        {
            _settingsFile = settingsFile;
            _parameterDocument = parameterDocument;
            _synchronizer = synchronizer;
            _finished = finished;
            _failed = failed;
            _settingsEditor = settingsEditor;
            _settingsConversionDirectory = settingsConversionDirectory;
            _saveAfterLoad = saveAfterLoad;
            _resetAfterLoad = resetAfterLoad;
        }

        public IParameterDocument ParameterDocument => _parameterDocument;

        /// <summary>
        /// While true the device passes through reconnecting, which is no lost connection.
        /// </summary>
        public bool IsResetting { get; private set; }

        public bool Finished { get; private set; }

        public void Start()
        {
            // A file that is already loaded is not read again. A read exception becomes a failure,
            // and no event is raised.
            try
            {
                if (!_settingsFile.IsLoaded)
                {
                    _settingsFile.Read();
                }
            }
            catch (Exception e)
            {
                Fail("The settings file could not be read: " + e.Message);
                return;
            }
            // When the file has a load message but nobody subscribes, the load goes on at once
            // instead of waiting.
            if (!string.IsNullOrEmpty(_settingsFile.LoadMessage) && WaitingForPreloadMessageAcknowledge != null)
            {
                WaitingForPreloadMessageAcknowledge(_settingsFile);
            }
            else
            {
                ContinueLoadWithPreloadMessage();
            }
        }

        public void ContinueLoadWithPreloadMessage()
        {
            if (_settingsFile.IsCompatibleWith(_parameterDocument.SidDocument))
            {
                GetRunStatus();
                return;
            }
            // SettingsConverted is the success callback, and Fail is the failure callback.
            _convertProcedure = new ConvertSettingsProcedure(_settingsFile, _settingsConversionDirectory, _settingsEditor, _parameterDocument.SidDocument,
                                                             SettingsConverted, Fail, _synchronizer);
            // The lambdas read this procedure's events when they fire, so handlers added after the
            // conversion has started are still reached.
            _convertProcedure.SpecificationMismatch += message => SpecificationMismatch?.Invoke(message);
            _convertProcedure.ReadyToConvert += message => ReadyToConvert?.Invoke(message);
            _convertProcedure.Start();
        }

        public void ConvertSettings(IUserMessages userMessages)
        {
            _convertProcedure.ConvertSettings(userMessages);
        }

        /// <summary>
        /// SettingsConverted only swaps the file and raises Converted, so the caller has to call
        /// this method for the load to go on.
        /// </summary>
        public void ContinueLoadAfterConversion()
        {
            GetRunStatus();
        }

        /// <summary>
        /// Loads the given file, the one the user made of the differences, or, when null, the
        /// file as it is.
        /// </summary>
        public void ContinueLoadWithSpecificationMismatch(SettingsFile newTargetSettingsFile)
        {
            _settingsFile = newTargetSettingsFile ?? _settingsFile;
            GetRunStatus();
        }

        /// <summary>
        /// Reached either from the caller after ShutdownWarning or directly when no one subscribes
        /// to that warning. It relies on _deviceSettings, which GetRunStatus sets.
        /// </summary>
        public void ContinueLoadWithShutdown()
        {
            ShuttingDown?.Invoke(_deviceSettings.Count);
            if (!_parameterDocument.SupportsLockIO)
            {
                PreLoad();
                return;
            }
            // The lock's success and failure callbacks are brought back to the synchronizer's
            // thread before PreLoad or Fail runs.
            _ioLock = _parameterDocument.Session.LockIO(() => OnThread(PreLoad), failure => OnThread(() => Fail("The device could not be stopped: " + failure)));
        }

        public void Cancel(string reason)
        {
            // The conversion is cancelled first. Because Fail checks Finished, only the first
            // failure report reaches the caller.
            _convertProcedure?.Cancel(reason);
            Fail(reason);
        }

        public void Dispose()
        {
            _convertProcedure?.Dispose();
            // Unlike Fail, disposing stops the work without calling either callback.
            if (!Finished)
            {
                Finished = true;
                Stop();
            }
        }

        private void SettingsConverted(SettingsFile convertedSettings)
        {
            _settingsFile = convertedSettings;
            Converted?.Invoke(convertedSettings);
        }

        private void GetRunStatus()
        {
            // A fresh settings object is taken each time, and it gets the current file, whether
            // that is the original, the converted or the user-edited one.
            _deviceSettings = _parameterDocument.GetSettingsForWrite();
            _deviceSettings.File = _settingsFile;
            _deviceSettings.ExpectSaveValuesAfterSettingsLoad = _saveAfterLoad;
            GettingRunStatus?.Invoke(_deviceSettings.Count);
            _parameterDocument.Session.GetRunStatus((result, isControlling) => OnThread(() => RunStatusReceived(result, isControlling)));
        }

        private void RunStatusReceived(SessionRequestResult result, bool isControlling)
        {
            // Only these two results fail. Any other result goes on according to isControlling.
            if (result == SessionRequestResult.Failed || result == SessionRequestResult.SecurityLockout)
            {
                Fail("The run status of the device could not be read.");
            }
            else if (isControlling && ShutdownWarning != null)
            {
                // The procedure waits here for ContinueLoadWithShutdown. A device that is not
                // controlling is never locked.
                ShutdownWarning("The device is controlling. Loading settings stops it: it does not read its inputs or set its outputs until the load has finished. " +
                                "Make sure that this is safe before you continue.");
            }
            else if (isControlling)
            {
                ContinueLoadWithShutdown();
            }
            else
            {
                PreLoad();
            }
        }

        private void PreLoad()
        {
            // With no pre-load function, RunFunction calls WriteSettings at once.
            RunFunction(_parameterDocument.SidDocument.PreSettingsLoadFunction, ExecutingPreLoadFunction, WriteSettings);
        }

        private void WriteSettings()
        {
            _writing = true;
            ContinueWriting();
        }

        /// <summary>
        /// Called again after each setting written, until no write remains.
        /// </summary>
        private void ContinueWriting()
        {
            // When WriteNextSetting returns true, a write is in flight and its callback comes back
            // here. When it returns false, nothing remains to write.
            if (!_writing || _deviceSettings.WriteNextSetting(SettingWrittenToDevice))
            {
                return;
            }
            _writing = false;
            // A failed write does not stop the loop. Failures are gathered and reported once every
            // setting has been tried.
            if (_deviceSettings.WriteHasFailed)
            {
                Fail("Some settings could not be written to the device. See the diagnostics log for more information.");
                return;
            }
            SaveValues();
        }

        private void SettingWrittenToDevice(WriteSettingResult result, ParameterName settingName)
        {
            Action settingWritten = () =>
            {
                SettingWritten?.Invoke(++_settingsWritten);
                ContinueWriting();
            };
            // Unlike OnThread, this posts even when it is already on the synchronizer's thread, so
            // the next write starts after the current callback returns, not inside it.
            if (_synchronizer != null)
            {
                _synchronizer.BeginInvoke(settingWritten, null);
            }
            else
            {
                settingWritten();
            }
        }

        private void SaveValues()
        {
            // When saving is not asked for or the device cannot save, the procedure goes straight
            // on to Reset.
            if (!_saveAfterLoad || !_parameterDocument.SupportsSaveValues)
            {
                Reset();
                return;
            }
            Saving?.Invoke();
            _parameterDocument.Save(() => OnThread(Reset), failure => OnThread(() => Fail("The device could not save its values: " + failure)), _synchronizer);
        }

        private void Reset()
        {
            // The inputs and outputs are unlocked after the settings are written and saved, before
            // any reset or post-load function.
            ReleaseIO();
            if (!_resetAfterLoad)
            {
                PostLoad();
                return;
            }
            // The flag is cleared in the reset callback whatever the result, so a reconnect during
            // the reset is not taken for a lost connection.
            IsResetting = true;
            Resetting?.Invoke();
            _parameterDocument.Session.Reset(result => OnThread(() =>
            {
                IsResetting = false;
                // A device that does not support reset counts as reset.
                if (result == SessionRequestResult.Succeeded || result == SessionRequestResult.NotSupported)
                {
                    PostLoad();
                }
                else
                {
                    Fail("The device could not be reset.");
                }
            }));
        }

        private void PostLoad()
        {
            RunFunction(_parameterDocument.SidDocument.PostSettingsLoadFunction, ExecutingPostLoadFunction, Finish);
        }

        /// <summary>
        /// Runs the function by writing its invoke value, then goes on with next.
        /// </summary>
        private void RunFunction(FunctionDescriptor function, Action<string> announce, Action next)
        {
            // A SID without this function skips straight to the next step.
            if (function == null)
            {
                next();
                return;
            }
            announce?.Invoke(function.Name.DisplayName);
            try
            {
                IBasicParameter invoke = _parameterDocument.FunctionParameter(function, function.InvokeParameterDescriptor.Name);
                // The invoke value is formatted with the invariant culture, so the written text
                // does not depend on the user's locale.
                invoke.WriteValue(new TextValue(function.InvokeValue.ToString(CultureInfo.InvariantCulture)),
                                  succeeded => OnThread(() =>
                                  {
                                      if (succeeded)
                                      {
                                          next();
                                      }
                                      else
                                      {
                                          Fail(function.Name.DisplayName + " failed.");
                                      }
                                  }));
            }
            catch (Exception e)
            {
                // This catches exceptions thrown while the function parameter is found or the
                // write is sent. Write failures reported later arrive through the callback
                // instead.
                Fail(function.Name.DisplayName + " failed: " + e.Message);
            }
        }

        private void Finish()
        {
            // There is no Stop here, because Reset has already released the lock on this path.
            if (!Finished)
            {
                Finished = true;
                _finished();
            }
        }

        private void Fail(string reason)
        {
            if (!Finished)
            {
                // Finished is set before Stop and the callback, so a failure raised during either
                // one is ignored.
                Finished = true;
                Stop();
                _failed(reason);
            }
        }

        private void Stop()
        {
            _writing = false;
            _deviceSettings?.AbortWritingSettings();
            ReleaseIO();
        }

        private void ReleaseIO()
        {
            _ioLock?.Dispose();
            _ioLock = null;
        }

        private void OnThread(Action action)
        {
            // The action runs inline when there is no synchronizer or when the caller is already
            // on its thread. Otherwise it is posted and runs later.
            if (_synchronizer != null && _synchronizer.InvokeRequired)
            {
                _synchronizer.BeginInvoke(action, null);
            }
            else
            {
                action();
            }
        }
    }
}
