using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.Settings;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Automation
{
    /// <summary>
    /// Writes values to the named parameters of a device: the subclass puts each value it accepts
    /// into a ValueStore and its parameter into the parameters written; the device's settings
    /// (DeviceSettings over those parameters, the store as their file) then write them one kind
    /// after the other, and valuesWritten is called. ErrorMessages has one message for each name,
    /// empty where the value was written.
    /// </summary>
    internal abstract class ValueWriter
    {
        protected delegate void AddParametersDelegate(string[] parameterNames, IList values, Dictionary<ParameterName, object> parameters,
                                                      IParameterDocument parameterDocument, CultureInfo cultureInfo, ValueStore valueStore,
                                                      IDictionary<string, string> errorMsgs);

        private readonly string[] _parameterNames;
        private readonly Action _valuesWritten;
        private readonly Dictionary<ParameterName, object> _parameters = new Dictionary<ParameterName, object>();
        private readonly Dictionary<string, string> _errorMsgs = new Dictionary<string, string>();
        private readonly ValueStore _valueStore = new ValueStore();
        private readonly IDeviceSettings _deviceSettings;
        private bool _written;

        protected ValueWriter(string[] parameterNames, IList values, IParameterDocument parameterDocument, Action valuesWritten,
                              AddParametersDelegate addParameters, CultureInfo cultureInfo, IApplicationProtocolFactory applicationProtocolFactory)
        {
            _parameterNames = parameterNames;
            _valuesWritten = valuesWritten;
            addParameters(parameterNames, values, _parameters, parameterDocument, cultureInfo, _valueStore, _errorMsgs);
            _deviceSettings = GetDeviceSettings(_parameters, parameterDocument, applicationProtocolFactory);
            _deviceSettings.File = _valueStore;
            // Written as values are, not as a settings load that a save to non-volatile memory follows.
            _deviceSettings.ExpectSaveValuesAfterSettingsLoad = false;
            WriteNext();
        }

        public IEnumerable<string> ErrorMessages
        {
            get { return _parameterNames.Select(name => _errorMsgs.ContainsKey(name) ? _errorMsgs[name] : string.Empty).ToArray(); }
        }

        /// <summary>
        /// Puts the value of the setting into the store; a value the setting's data type cannot take
        /// is refused, with its error under the setting's name.
        /// </summary>
        protected static bool AddSetting(ParameterDescriptor descriptor, TextValue value, ValueStore valueStore, IDictionary<string, string> errorMsgs)
        {
            try
            {
                valueStore.AddSetting(descriptor, value);
            }
            catch (Exception e)
            {
                errorMsgs.Add(descriptor.Name.EscapedName, e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// True when param was written for the parameter named (derivedParameter) that rests on it.
        /// </summary>
        protected abstract bool IsBaseParameter(IParameter param, out IParameter derivedParameter, IDictionary<ParameterName, object> parameters);

        protected abstract DeviceSettings GetDeviceSettings(IDictionary parameters, IParameterDocument parameterDocument,
                                                            IApplicationProtocolFactory applicationProtocolFactory);

        private void WriteNext()
        {
            if (!_written && !_deviceSettings.WriteNextSetting(SettingWritten))
            {
                _written = true;
                _valuesWritten();
            }
        }

        private void SettingWritten(WriteSettingResult result, ParameterName settingName)
        {
            if (result != WriteSettingResult.Success)
            {
                IParameter parameter = null;
                if (_parameters.ContainsKey(settingName))
                    IsBaseParameter((IParameter)_parameters[settingName], out parameter, _parameters);
                ParameterName name = parameter == null ? settingName : parameter.Name;
                _errorMsgs[name.EscapedName] = "Value for " + name + " could not be written to the device.";
            }
            WriteNext();
        }
    }
}
