/*
 * Base class for converters that build a settings file for a target SID document out of an
 * existing settings file, on a background thread. Convert creates the target file from the source,
 * stores the caller's callbacks and starts RunConversion, which a derived class supplies; that
 * code looks up source and target settings through the protected helpers and reports its outcome
 * with SignalConversionFinished or SignalConversionFailed, which post the callback to the
 * synchronizer's thread. EditSettings lets the conversion thread hand settings to the interactive
 * editor: it runs the editor on the synchronizer's thread and then blocks on a monitor until the
 * editor's completion callback pulses it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.SettingsConversion;

namespace Obtanix.Settings
{
    /// <summary>
    /// The actual converters have to derive from this class
    /// </summary>
    public abstract class SettingsConversion
    {
        private ISettingsEditor _settingsEditor;
        private readonly ISidDocument _targetSidDocument;
        private readonly SettingsFile _sourceSettings;
        /// <summary>
        /// Null until Convert runs, so TargetSettings and every helper that reads it need Convert
        /// to have been called first.
        /// </summary>
        private SettingsFile _targetSettings;
        private readonly string _settingsConversionDirectory;
        /// <summary>
        /// Used both to run the editor synchronously and to post completion callbacks
        /// asynchronously onto its own thread.
        /// </summary>
        private readonly ISynchronizeInvoke _synchronizer;
        private Thread _conversionThread;
        private IUserMessages _userMessages;
        private Action<SettingsFile> _conversionFinished;
        private Action<string> _conversionFailed;

        protected SettingsConversion(ISidDocument targetSidDocument, SettingsFile originalSettings, ISettingsEditor settingsEditor, string settingsConversionDirectory, ISynchronizeInvoke synchronizer)
        {
            _targetSidDocument = targetSidDocument;
            _sourceSettings = originalSettings;
            _settingsEditor = settingsEditor;
            _settingsConversionDirectory = settingsConversionDirectory;
            _synchronizer = synchronizer;
        }

        public abstract bool CanConvert { get; }

        /// <summary>
        /// Stops a conversion still in progress by aborting its thread and drops the reference, so
        /// a second call does nothing.
        /// </summary>
        public virtual void Dispose()
        {
            if (_conversionThread != null)
            {
                _conversionThread.Abort();
                _conversionThread = null;
            }
        }

        protected ISidDocument TargetSidDocument
        {
            get { return _targetSidDocument; }
        }

        protected SettingsFile SourceSettings
        {
            get { return _sourceSettings; }
        }

        protected SettingsFile TargetSettings
        {
            get { return _targetSettings; }
        }

        protected IUserMessages UserMessages
        {
            get { return _userMessages; }
        }

        /// <summary>
        /// Each call replaces the target file and callbacks and starts a new thread, overwriting
        /// the previous thread reference. The thread name comes from the runtime type, for example
        /// a derived class Foo gives "Obtanix.Settings.Foo _conversionThread"; as a background
        /// thread it does not keep the process alive.
        /// </summary>
        public void Convert(string fileName, IUserMessages userMessages, Action<SettingsFile> conversionFinished, Action<string> conversionFailed)
        {
            // Created before the thread starts, so RunConversion always finds the target file in
            // place.
            _targetSettings = SettingsFile.CreateSettingsFileFromSource(SourceSettings, TargetSidDocument, fileName);
            _userMessages = userMessages;
            _conversionFinished = conversionFinished;
            _conversionFailed = conversionFailed;
            _conversionThread = new Thread(RunConversion);
            _conversionThread.Name = GetType() + " _conversionThread";
            _conversionThread.IsBackground = true;
            _conversionThread.Start();
        }

        /// <summary>
        /// Detaches the callbacks. A notification already posted to the UI thread then finds no
        /// listener and calls nothing.
        /// </summary>
        public void ClearListeners()
        {
            _conversionFailed = null;
            _conversionFinished = null;
        }

        protected abstract void RunConversion();

        /// <summary>
        /// The name is resolved through the target descriptor first, so an unknown name, or an
        /// array that belongs to a lookup table, throws before anything is removed.
        /// </summary>
        public void RemoveSettingFromTarget(string settingName)
        {
            TargetSettings.RemoveSetting(GetTargetDescriptor(settingName).Name);
        }

        /// <summary>
        /// Runs on the conversion thread. All descriptors are resolved first, so a missing setting
        /// throws before the editor opens; Invoke blocks until the editor's EditSettings call
        /// returns, and the wait below then holds until EditSettingsFinished pulses.
        /// </summary>
        public void EditSettings(IEnumerable<string> settingsNames)
        {
            ArrayList descriptors = GetTargetDescriptors(settingsNames);
            _synchronizer.Invoke(new Action(delegate
            {
                _settingsEditor.EditSettings(TargetSettings, descriptors, EditSettingsFinished);
            }), null);
            lock (_editSettingsWaitObject)
            {
                // Monitor.Wait releases the lock while blocked and returns only after a Pulse on
                // the same object.
                Monitor.Wait(_editSettingsWaitObject);
            }
        }

        /// <summary>
        /// Looks the name up in the source file and throws rather than returning null when it is
        /// absent.
        /// </summary>
        protected IParameter GetOriginalSetting(string settingName)
        {
            ParameterName name = new ParameterName(settingName);
            IParameter originalSetting = SourceSettings.GetIParameter(name);
            if (originalSetting == null)
            {
                throw new Exception("ISettingsAccess.GetOriginalSetting: Setting not found: " + settingName);
            }
            return originalSetting;
        }

        /// <summary>
        /// When the setting is missing and createIfDoesNotExist is true, adds one of the kind
        /// matching the descriptor; only ParameterDescriptor and LogicManagerDescriptor can be
        /// created, any other kind throws.
        /// </summary>
        protected IParameter GetTargetSetting(IParameterDescriptor descriptor, bool createIfDoesNotExist)
        {
            IParameter targetSetting = TargetSettings.GetIParameter(descriptor.Name);
            if (targetSetting == null)
            {
                if (!createIfDoesNotExist) throw new Exception("ISettingsAccess.GetTargetSetting: Setting not found: " + descriptor.Name.DisplayName);
                if (descriptor is ParameterDescriptor)
                {
                    targetSetting = TargetSettings.AddSetting((ParameterDescriptor)descriptor);
                }
                else if (descriptor is LogicManagerDescriptor)
                {
                    targetSetting = TargetSettings.AddSetting((LogicManagerDescriptor)descriptor);
                }
                else
                {
                    throw new Exception("ISettingsAccess.GetTargetSetting: Descriptor type not supported: " + descriptor.Name);
                }
            }
            return targetSetting;
        }

        /// <summary>
        /// Searches parameters, lookup tables, arrays, logic managers and structure parameters in
        /// that order and returns the first match, so a name present in both the parameter and
        /// array collections yields the parameter descriptor. The as casts return null if a found
        /// entry is not an IParameterDescriptor.
        /// </summary>
        protected IParameterDescriptor GetTargetDescriptor(string settingName)
        {
            ParameterName descriptorName = new ParameterName(settingName);
            if (TargetSidDocument.ParameterDescriptors.Contains(descriptorName))
            {
                return TargetSidDocument.ParameterDescriptors[descriptorName] as IParameterDescriptor;
            }
            if (TargetSidDocument.LookupTableDescriptors.Contains(descriptorName))
            {
                return TargetSidDocument.LookupTableDescriptors[descriptorName] as IParameterDescriptor;
            }
            if (TargetSidDocument.ArrayDescriptors.Contains(descriptorName))
            {
                // Arrays that belong to a lookup table are rejected here; they are reached through
                // the table's wrapper instead.
                if (ArrayIsOutputArrayOrIndexArray(settingName))
                {
                    throw new Exception(string.Format("Setting descriptor {0} is either an output array or an index array. It must be retrieved using corresponding lookup table.", settingName));
                }

                return TargetSidDocument.ArrayDescriptors[descriptorName] as IParameterDescriptor;
            }
            if (TargetSidDocument.LogicManagerDescriptors.Contains(descriptorName))
            {
                return TargetSidDocument.LogicManagerDescriptors[descriptorName] as IParameterDescriptor;
            }
            if (TargetSidDocument.StructureParameterDescriptors.ContainsKey(descriptorName))
            {
                return TargetSidDocument.StructureParameterDescriptors[descriptorName];
            }
            throw new Exception("ISettingsAccess.GetTargetDescriptor: Setting descriptor not found: " + settingName);
        }

        /// <summary>
        /// Returns normally only when the setting is an IBasicParameter and accepts the value;
        /// otherwise throws with the setting's display name.
        /// </summary>
        protected void ValidateValue(IParameter setting, TextValue value)
        {
            IBasicParameter p = setting as IBasicParameter;
            if (p == null)
            {
                throw new Exception("ISettingsAccess.ValidateValue: Setting is not a supported type: " + setting.Name.DisplayName);
            }
            if (!p.IsValidValue(value))
            {
                throw new Exception(string.Format("ISettingsAccess.ValidateValue: Value {0} is not valid for setting {1}.", value, setting.Name.DisplayName));
            }
        }

        /// <summary>
        /// True when the name is itself a lookup table name or equals, as a string, the name of any
        /// index array of any lookup table in the target document.
        /// </summary>
        private bool ArrayIsOutputArrayOrIndexArray(string settingName)
        {
            if (TargetSidDocument.LookupTableDescriptors.Contains(settingName))
            {
                return true;
            }
            foreach (LookupTableDescriptor lookupTableDescriptor in TargetSidDocument.LookupTableDescriptors.Values)
            {
                foreach (ParameterDescriptor indexDescriptor in lookupTableDescriptor.IndexArrayDescriptors)
                {
                    if (indexDescriptor.Name.ToString() == settingName)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Every name must resolve and already exist in the target file; the first failure throws,
        /// so no partial list is returned.
        /// </summary>
        private ArrayList GetTargetDescriptors(IEnumerable<string> settingsNames)
        {
            ArrayList targetDescriptors = new ArrayList();
            foreach (string settingName in settingsNames)
            {
                IParameterDescriptor targetDescriptor = GetTargetDescriptor(settingName);
                if (TargetSettings.GetIParameter(targetDescriptor.Name) == null)
                {
                    throw new Exception("ISettingsAccess.GetDescriptors: Setting not found: " + settingName);
                }
                targetDescriptors.Add(targetDescriptor);
            }
            return targetDescriptors;
        }

        /// <summary>
        /// Passed to the editor as its completion callback; the pulse releases the conversion
        /// thread waiting in EditSettings.
        /// </summary>
        private void EditSettingsFinished()
        {
            lock (_editSettingsWaitObject)
            {
                Monitor.Pulse(_editSettingsWaitObject);
            }
        }

        private readonly object _editSettingsWaitObject = new object();

        /// <summary>
        /// Posts asynchronously so the conversion thread does not wait for the listener. The inner
        /// ?. check repeats the test because ClearListeners may run before the posted delegate
        /// executes, and TargetSettings is read at that later time.
        /// </summary>
        protected void SignalConversionFinished()
        {
            if (_conversionFinished != null)
            {
                _synchronizer.BeginInvoke(new Action(delegate
                {
                    _conversionFinished?.Invoke(TargetSettings);
                }), null);
            }
        }

        /// <summary>
        /// e.ToString() passes the exception type, message and stack trace as one string.
        /// </summary>
        protected void SignalConversionFailed(Exception e)
        {
            if (_conversionFailed != null)
            {
                _synchronizer.BeginInvoke(new Action(delegate
                {
                    _conversionFailed?.Invoke(e.ToString());
                }), null);
            }
        }
    }
}
