using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Settings
{
    /// <summary>
    /// Reads the settings of a device into a settings file one at a time: basic parameters,
    /// arrays, lookup tables, logic managers, structures, and last the derived parameters, as
    /// they rest on the others. Each setting is read through an update group of the protocol;
    /// the round ends when the device has answered, or at once when the session stops, and a
    /// setting left without a value fails the read.
    /// </summary>
    public class SettingsSaver
    {
        private readonly List<IParameter> _settings = new List<IParameter>();
        private readonly ISession _session;
        private readonly IApplicationProtocolFactory _applicationProtocolFactory;
        private List<IParameter> _remainingSettings;
        private IParameter _currentSetting;
        private List<IUpdateValue> _currentValues;
        private IUpdateGroup _updateGroup;
        private ISettingsFile _file;
        private SaveSettingDelegate _settingSaved;

        public SettingsSaver(ICollection parameters, ICollection arrayParameters, ICollection lookupTableParameters,
                             ICollection logicManagerParameters, ICollection structureParameters, ISession session,
                             IApplicationProtocolFactory applicationProtocolFactory)
        {
            _settings.AddRange(SettingsFile.BasesFirst(parameters.Cast<IParameter>().Concat(arrayParameters.Cast<IParameter>())
                .Concat(lookupTableParameters.Cast<IParameter>()).Concat(logicManagerParameters.Cast<IParameter>()).Concat(structureParameters.Cast<IParameter>())));
            _session = session;
            _applicationProtocolFactory = applicationProtocolFactory;
            Groups = null;
        }

        /// <summary>
        /// The groups whose settings are read; null or empty reads every setting. Setting it
        /// starts the reading over.
        /// </summary>
        public ICollection<GroupDescriptor> Groups
        {
            set
            {
                var names = value == null || value.Count == 0 ? null : new HashSet<ParameterName>(value.SelectMany(group => group.ParameterNames));
                _remainingSettings = _settings.Where(setting => names == null || names.Contains(setting.Name)).ToList();
                Count = _remainingSettings.Count;
            }
        }

        /// <summary>
        /// The number of settings to read.
        /// </summary>
        public int Count { get; private set; }

        public bool ReadFailed { get; private set; }

        /// <summary>
        /// Starts reading the next setting into the file; settingSaved is told when it is read (it
        /// may be at once). False when no setting remains.
        /// </summary>
        public bool SaveNextSetting(ISettingsFile file, SaveSettingDelegate settingSaved)
        {
            if (_remainingSettings.Count == 0)
            {
                return false;
            }
            _file = file;
            _settingSaved = settingSaved;
            _currentSetting = _remainingSettings[0];
            _remainingSettings.RemoveAt(0);

            var table = _currentSetting as LookupTableParameter;
            _currentValues = table != null ? table.Value.Arrays.Cast<IUpdateValue>().ToList()
                                           : new List<IUpdateValue> { (IUpdateValue)_currentSetting };
            _updateGroup = _applicationProtocolFactory.CreateUpdateGroup(_session, (int)Priority.High, ReadFinished);
            foreach (IUpdateValue value in _currentValues)
            {
                // Keeps the value once the update group stops listening to it.
                value.SubscribeValueUpdatedNoImmediateCallback(KeepValue);
                _updateGroup.Add(value, this);
            }
            _updateGroup.UpdateParameters();
            return true;
        }

        /// <summary>
        /// Stops the read under way; its setting is not reported, and no setting remains.
        /// </summary>
        public void Abort()
        {
            _remainingSettings.Clear();
            _settingSaved = null;
            StopReading();
        }

        private void ReadFinished(IUpdateGroup updateGroup)
        {
            if (updateGroup != _updateGroup)
            {
                return;
            }
            IParameter setting = _currentSetting;
            bool succeeded = _currentValues.All(value => ((IParameter)value).IsValued);
            try
            {
                if (succeeded)
                {
                    AddToFile(setting);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Setting {0} not saved: {1}", setting.Name, e.Message), "Settings");
                succeeded = false;
            }
            ReadFailed |= !succeeded;
            StopReading();
            _settingSaved?.Invoke(succeeded, setting.Name);
        }

        private void AddToFile(IParameter setting)
        {
            var basicParameter = setting as IBasicParameter;
            var arrayParameter = setting as IArrayParameter;
            var table = setting as LookupTableParameter;
            var logicManager = setting as ILogicManagerParameter;
            if (basicParameter != null && basicParameter.IsDerived)
            {
                _file.AddDerivedSettingWithExistingBaseParameter(basicParameter.Descriptor);
            }
            else if (basicParameter != null)
            {
                _file.AddSetting(basicParameter.Descriptor, basicParameter.TextValue);
            }
            else if (arrayParameter != null)
            {
                _file.AddSetting(arrayParameter.Descriptor, arrayParameter.TextValue);
            }
            else if (table != null)
            {
                _file.AddSetting(table.Descriptor, table.OutputArray.TextValue, table.IndexArrays.Select(index => index.TextValue).ToList());
            }
            else if (logicManager != null)
            {
                _file.AddSetting(logicManager.Descriptor).Value = logicManager.Value;
            }
            else
            {
                var structure = (StructureParameter)setting;
                _file.AddSetting(structure.Descriptor, structure.TextValue);
            }
        }

        private void StopReading()
        {
            if (_updateGroup == null)
            {
                return;
            }
            _updateGroup.Clear();
            _updateGroup = null;
            foreach (IUpdateValue value in _currentValues)
            {
                value.ValueUpdated -= KeepValue;
            }
            _currentSetting = null;
        }

        private static void KeepValue(IUpdateValue value)
        {
        }
    }
}
