using System;
using System.Collections;
using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Settings
{
    /// <summary>
    /// Handles the asynchronous transfer of settings to a target. Implements the state machine for WriteSettings.
    /// </summary>
    internal class SettingsLoader
    {
        #region private fields

        private WriteSettingDelegate _settingWritten;

        private readonly IParameterDocument _parameterDocument; //SID document
        private readonly ICollection _logicManagerParameters;
        private readonly ICollection _lookupTableParameters;
        private readonly ICollection _parameters;
        private readonly ICollection _arrayParameters;
        private readonly ICollection _structureParameters;
        private ISettingsFile _settingsFile;
        private int _pendingWritesCount;
        private int _remainingNotificationCount;
        private StepActionDelegate _currentStepAction;

        private readonly List<ISettingWrittenListener> _writeListeners = new List<ISettingWrittenListener>();

        #endregion

        #region constructor

        public SettingsLoader(
            IParameterDocument parameterDocument,
            ICollection parameters,
            ICollection arrayParameters,
            ICollection lookupTableParameters,
            ICollection logicManagerParameters,
            ICollection structureParameters)
        {
            _parameterDocument = parameterDocument;
            _parameters = parameters;
            _arrayParameters = arrayParameters;
            _lookupTableParameters = lookupTableParameters;
            _logicManagerParameters = logicManagerParameters;
            _structureParameters = structureParameters;
            _currentStepAction = Step1_BeginLoadBasicParameters;

            ExpectSaveValuesAfterLoad = true;
        }

        #endregion

        #region public interface

        /// <summary>
        /// Determines whether we need to perform a NonVolatileMemory->Save() command after writing the basic parameters.
        /// True if this SettingsLoader is equivalent to a Settings Load or a Settings Convert that uses deferred flash write.
        /// False if this SettingsLoader is equivalent to the SettingsLoadDialog quick-and-dirty Write. The reason we must
        /// do a Save in the first case but not in the second is that Load and Convert both write some device settings
        /// (e.g. ReservedSid etc.) and then load then copy the settings using non-querying writes (i.e. they don't use the GetValues reply)
        /// (since those copies can't be sent until they get device parameter options, which requires protocol solution content to have
        /// been loaded.). SettingsLoadDialog on the other hand loads the ProtocolSolution FIRST, and then uses querying writes
        /// to load the basic parameters, so by the time it's writing settings, it already knows the factory default options.
        /// </summary>
        public bool ExpectSaveValuesAfterLoad
        {
            get; set;
        }

        public void SetSettingsFile(ISettingsFile settingsFile)
        {
            _settingsFile = settingsFile;
        }

        /// <summary>
        /// Abort all writes. Not guaranteed to return promptly from an communications error.
        /// </summary>
        public void Abort()
        {
            // The loop casts each listener to the concrete SettingWrittenListener, because only
            // that class has Abort; every listener in the list is created by CreateListener.
            foreach (SettingWrittenListener listener in _writeListeners)
            {
                // Aborting also clears the listener's callback, so a late completion is neither
                // reported nor removed from the list.
                listener.Abort();
            }
            // After an abort the pending count is not reset, so the current end step keeps
            // returning true until the loader is started again.
            _writeListeners.Clear();
        }

        /// <summary>
        /// This should be called repeatedly from a synchronous process, until the process either has
        /// an error or we return false.
        /// </summary>
        /// <returns>True if the SettingsLoader expects to be called again, because there are more writes outstanding.</returns>
        public bool WriteNextSetting(WriteSettingDelegate writeSettingDelegate)
        {
            _settingWritten = writeSettingDelegate;

            // Each call runs the current step; the end steps return true while writes are still
            // outstanding and hand over to the next begin step once the count reaches zero.
            return _currentStepAction();
        }

        #endregion

        #region basic parameters

        public bool Step1_BeginLoadBasicParameters()
        {
            // The step is advanced before any write is issued, because a write that completes
            // synchronously calls back into SignalSettingWritten, and the final check compares
            // against this step.
            _currentStepAction = Step2_EndLoadBasicParameters;

            // We don't yet know if any writes will fail or not, so we can't filter file writes,
            // unless the DataAccess layer can no longer fail.
            _pendingWritesCount = _parameters.Count;
            // Notifications are counted apart from pending writes, because SignalSettingWritten
            // uses both counts to decide which results get passed to the caller.
            _remainingNotificationCount = _pendingWritesCount;

            foreach (IBasicParameter setting in _parameters)
            {
                var parameter = _settingsFile.Parameter(setting.Name);

                // If there is no setting to write from, does the file exist at all?
                if (parameter == null || parameter.IsDerived)
                {
                    // No parameter to write from:
                    SignalSettingWritten(WriteSettingResult.InvalidSetting, setting.Name);
                    continue;
                }
                try
                {

                    // We're either connected or loading to a file:
                    if (!parameter.IsValued)
                    {
                        SignalSettingWritten(WriteSettingResult.InvalidSetting, setting.Name);
                        continue;
                    }

                    SettingWrittenListener listener = CreateListener(setting, setting.Descriptor.CommunicationProperties.ToString());
                    // WriteValue2 is the non-querying write that is used when a NonVolatileMemory
                    // Save follows the load; see ExpectSaveValuesAfterLoad.
                    if (ExpectSaveValuesAfterLoad)
                        setting.WriteValue2(parameter.TextValue, listener.ParameterWriteFinished, (int)Priority.High, null);
                    else
                        setting.WriteValue(parameter.TextValue, listener.ParameterWriteFinished, (int)Priority.High, null);
                }
                catch (Exception ex)
                {
                    DeviceSettings.TraceWriteError(setting, setting.Descriptor.CommunicationProperties.ToString(), ex.Message);
                    // A write that throws still has to decrement the pending count, or the end
                    // step would wait for a callback that never arrives.
                    SignalSettingWritten(WriteSettingResult.Fail, setting.Name);
                }
            }

            // If every write in this stage completed synchronously, the pending count is already
            // zero, so the end step runs now and can move on to the next stage without waiting for
            // another call.
            return _currentStepAction != Step2_EndLoadBasicParameters ? true : _currentStepAction();
        }

        /// <summary>
        /// Each listener is tracked so that Abort can reach it, and it is removed again when its
        /// write finishes.
        /// </summary>
        private SettingWrittenListener CreateListener(IParameter parameter, string identifier)
        {
            var listener = new SettingWrittenListener(parameter, identifier, SettingWritten);
            _writeListeners.Add(listener);
            return listener;
        }

        private bool Step2_EndLoadBasicParameters()
        {
            // The process keeps polling until every asynchronous completion has decremented the
            // count.
            if (_pendingWritesCount > 0)
                return true;

            _currentStepAction = Step3_BeginArrays;
            return Step3_BeginArrays();
        }

        private void SettingWritten(ISettingWrittenListener listener)
        {
            _writeListeners.Remove(listener);
            SignalSettingWritten(listener.Result, listener.ParameterName);
        }

        void SignalSettingWritten(WriteSettingResult result, ParameterName name)
        {
            // Every outcome (success, invalid, fail or exception) passes through here exactly once
            // per counted write.
            _pendingWritesCount--;
            // Base notifications on pending writes count because the Load dialog doesn't count writes
            // for non downloaded files as we can't determine this until after we start a write. (if
            // the parameter doesn't exist, the write fails).
            if (result != WriteSettingResult.Success && _remainingNotificationCount > 0 ||
                _remainingNotificationCount > _pendingWritesCount)
            {
                _remainingNotificationCount--;
                _settingWritten(result, name);
            }
        }
        #endregion

        #region arrays
        private bool Step3_BeginArrays()
        {
            _currentStepAction = Step4_EndLoadArrays;

            // We don't yet know if any writes will fail or not, so we can't filter file writes,
            // unless the DataAccess layer can no longer fail.
            _pendingWritesCount = _arrayParameters.Count;
            _remainingNotificationCount = _pendingWritesCount;

            foreach (IArrayParameter arrayParameter in _arrayParameters)
            {
                // If we failed to find a parameter
                var parameter = _settingsFile.GetArrayParameter(arrayParameter.Name);
                if (parameter == null)
                {
                    SignalSettingWritten(WriteSettingResult.InvalidSetting, arrayParameter.Name);
                    continue;
                }
                WriteArray(arrayParameter, parameter.TextValue.Elements);
            }

            return _currentStepAction != Step4_EndLoadArrays ? true : _currentStepAction();
        }

        private void WriteArray(IArrayParameter arrayParameter, TextValue[] value)
        {
            try
            {
                SettingWrittenListener listener = CreateListener(arrayParameter, arrayParameter.Descriptor.CommunicationProperties.ToString());
                if(ExpectSaveValuesAfterLoad)
                    arrayParameter.WriteValues2(0, value, listener.ParameterWriteFinished, (int)Priority.High, null);
                else
                    arrayParameter.WriteValues(0, value, listener.ParameterWriteFinished, null);
            }
            catch (Exception ex)
            {
                DeviceSettings.TraceWriteError(arrayParameter, arrayParameter.Descriptor.CommunicationProperties.ToString(), ex.Message);
                SignalSettingWritten(WriteSettingResult.Fail, arrayParameter.Name);
            }
        }

        private bool Step4_EndLoadArrays()
        {
            if (_pendingWritesCount > 0)
                return true;

            _currentStepAction = Step5_BeginLookupTables;
            return Step5_BeginLookupTables();
        }
        #endregion

        #region lookup tables
        struct ArrayAndValue
        {
            public ArrayAndValue(IArrayParameter array, TextValue[] value)
            {
                Array = array;
                Value = value;
            }

            public IArrayParameter Array;
            public TextValue[] Value;
        }

        private bool Step5_BeginLookupTables()
        {
            _currentStepAction = Step6_EndLoadLookupTables;

            // We don't yet know if any writes will fail or not, so we can't filter file writes,
            // unless the DataAccess layer can no longer fail.
            _pendingWritesCount = _lookupTableParameters.Count;
            _remainingNotificationCount = _pendingWritesCount;

            // lookup tables can share arrays with other lookup tables. We could do the low level comparison
            // of elements but this could be difficult/understand (e.g. because number parameters store
            // fractional values). Instead, check for common parameter descriptors (resulting in structural comparison
            // for the value), and assume that identical descriptors correspond to identical arrays.

            var arraysAndValues = new Dictionary<ParameterDescriptor, ArrayAndValue>();

            foreach (LookupTableParameter lookupTable in _lookupTableParameters)
            {
                var settingLookupTable = _settingsFile.GetTableParameter(lookupTable.Name);
                if (settingLookupTable == null)
                {
                    SignalSettingWritten(WriteSettingResult.InvalidSetting, lookupTable.Name);
                    continue;
                }
                AddArraysAndValues(arraysAndValues, lookupTable, settingLookupTable);
            }

            // The pending count is replaced by the number of distinct arrays actually written.
            // Lookup tables that were missing and already signalled before this point only lowered
            // the old count, and that count is now overwritten.
            _pendingWritesCount = arraysAndValues.Count;
            foreach(var pair in arraysAndValues)
            {
                WriteArray(pair.Value.Array, pair.Value.Value);
            }

            return _currentStepAction != Step6_EndLoadLookupTables ? true : _currentStepAction();
        }

        private void AddArraysAndValues(Dictionary<ParameterDescriptor,ArrayAndValue> arraysAndValues, LookupTableParameter lookupTable, LookupTableParameter settingLookupTable)
        {
            // Indexing the file table's IndexArrays by the target table's positions assumes both
            // tables have at least as many index arrays as the target.
            if (!arraysAndValues.ContainsKey(lookupTable.OutputArray.Descriptor))
                arraysAndValues.Add(lookupTable.OutputArray.Descriptor,
                                    new ArrayAndValue(lookupTable.OutputArray, settingLookupTable.OutputArray.TextValue.Elements));

            for (int i = 0; i < lookupTable.IndexArrays.Length; i++)
            {
                // Index arrays that are not writeable in the file are skipped. Output arrays are
                // always queued.
                if(settingLookupTable.IndexArrays[i].IsWriteable && !arraysAndValues.ContainsKey(lookupTable.IndexArrays[i].Descriptor))
                    arraysAndValues.Add(lookupTable.IndexArrays[i].Descriptor,
                                        new ArrayAndValue(lookupTable.IndexArrays[i], settingLookupTable.IndexArrays[i].TextValue.Elements));
            }
        }

        private bool Step6_EndLoadLookupTables()
        {
            if (_pendingWritesCount > 0)
                return true;

            _currentStepAction = Step7_BeginLogicManagers;
            return Step7_BeginLogicManagers();
        }
        #endregion

        #region logic managers
        /// <summary>
        /// Logic managers are written in the same way as structures, but we may handle structures differently
        /// (e.g. by defaulting subfields that are not named in the settings file). Currently Logic Managers
        /// only have parameter fields, so this approach does not absolutely guarantee a sane logic manager.
        /// </summary>
        private bool Step7_BeginLogicManagers()
        {
            _currentStepAction = Step8_EndLoadLogicManagers;

            // We don't yet know if any writes will fail or not, so we can't filter file writes,
            // unless the DataAccess layer can no longer fail.
            _pendingWritesCount = _logicManagerParameters.Count;
            _remainingNotificationCount = _pendingWritesCount;

            foreach (ILogicManagerParameter logicManager in _logicManagerParameters)
            {
                var setting = _settingsFile.GetLogicManagerParameter(logicManager.Name);
                if (setting == null)
                {
                    SignalSettingWritten(WriteSettingResult.InvalidSetting, logicManager.Name);
                    continue;
                }
                try
                {
                    SettingWrittenListener listener = CreateListener(logicManager, logicManager.Descriptor.CommunicationProperties.ToString());
                    logicManager.WriteValue(setting.Value, listener.ParameterWriteFinished, null);
                }
                catch (Exception ex)
                {
                    DeviceSettings.TraceWriteError(logicManager, logicManager.Descriptor.CommunicationProperties.ToString(), ex.Message);
                    SignalSettingWritten(WriteSettingResult.Fail, logicManager.Name);
                }
            }

            return _currentStepAction != Step8_EndLoadLogicManagers ? true : _currentStepAction();

        }

        private bool Step8_EndLoadLogicManagers()
        {
            if (_pendingWritesCount > 0)
                return true;

            _currentStepAction = Step9_BeginStructures;
            return Step9_BeginStructures();
        }
        #endregion

        #region structures
        /// <summary>
        /// Write structures as ideally it would mean filling in all subfields with defaults before writing otherwise missing fields could cause problems
        /// </summary>
        private bool Step9_BeginStructures()
        {
            _currentStepAction = Step10_EndLoadStructures;

            // We don't yet know if any writes will fail or not, so we can't filter file writes,
            // unless the DataAccess layer can no longer fail.
            _pendingWritesCount = _structureParameters.Count;
            _remainingNotificationCount = _pendingWritesCount;

            foreach (StructureParameter structureParameter in _structureParameters)
            {
                var setting = _settingsFile.GetStructureParameter(structureParameter.Name);
                if (setting == null)
                {
                    SignalSettingWritten(WriteSettingResult.InvalidSetting, structureParameter.Name);
                    continue;
                }
                try
                {
                    // Structures take their identifier from Descriptor.Communication, not from
                    // CommunicationProperties as the other kinds do.
                    SettingWrittenListener listener = CreateListener(structureParameter, structureParameter.Descriptor.Communication.ToString());
                    // The file's structure setting writes itself through the parameter document,
                    // and the target parameter is used only for the listener and tracing.
                    setting.WriteValue(_parameterDocument, listener.ParameterWriteFinished);
                }
                catch (Exception ex)
                {
                    DeviceSettings.TraceWriteError(structureParameter, structureParameter.Descriptor.Communication.ToString(), ex.Message);
                    SignalSettingWritten(WriteSettingResult.Fail, structureParameter.Name);
                }
            }

            return _currentStepAction != Step10_EndLoadStructures ? true : _currentStepAction();
        }

        private bool Step10_EndLoadStructures()
        {
            if (_pendingWritesCount > 0)
                return true;

            // Resetting to step 1 lets the same loader run a complete load again; false tells the
            // caller that all stages are done.
            _currentStepAction = Step1_BeginLoadBasicParameters;
            return false;
        }
        #endregion


        private delegate bool StepActionDelegate();


        private interface ISettingWrittenListener
        {
            WriteSettingResult Result { get; }
            ParameterName ParameterName { get; }
        }

        private class SettingWrittenListener : ISettingWrittenListener
        {
            private readonly IParameter _parameter;
            private readonly string _identifier;
            private Action<ISettingWrittenListener> _valueWritten;

            public SettingWrittenListener(IParameter parameter, string identifier, Action<ISettingWrittenListener> valueWritten)
            {
                _parameter = parameter;
                _identifier = identifier;
                _valueWritten = valueWritten;
            }

            public WriteSettingResult Result
            {
                get; private set;
            }

            public ParameterName ParameterName
            {
                get { return _parameter.Name; }
            }

            public void Abort()
            {
                _parameter.AbortWriteRequest();
                _valueWritten = null;
            }

            public void ParameterWriteFinished(bool didSucceed)
            {
                if (!didSucceed)
                {
                    DeviceSettings.TraceWriteError(_parameter, _identifier, "Write failed.");
                }

                Result = didSucceed ? WriteSettingResult.Success : WriteSettingResult.Fail;
                SignalValueWritten();
            }

            public void ParameterValueWritten(bool didSucceed, ParameterName parameterName)
            {
                if (!didSucceed)
                {
                    DeviceSettings.TraceWriteError(_parameter, _identifier, "Write failed.");
                }

                Result = didSucceed ? WriteSettingResult.Success : WriteSettingResult.Fail;
                SignalValueWritten();
            }

            private void SignalValueWritten()
            {
                // A null callback means the listener was aborted, so its completion is dropped.
                if (_valueWritten != null)
                    _valueWritten(this);
            }
        }
    }
}
