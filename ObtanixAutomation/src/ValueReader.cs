using System;
using System.Collections;
using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.Settings;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Automation
{
    /// <summary>
    /// Reads the named parameters of a device once: each name the subclass finds in the device's
    /// document is read by a SettingsSaver into a ValueStore, one after the other, then the values
    /// are taken from the store in the order of the names and valuesRead is called. A name not
    /// found, or not read, gets an error message in place of its value.
    /// </summary>
    internal abstract class ValueReader
    {
        protected delegate void AddParameterDelegate(string parameterName, Dictionary<ParameterName, object> parameters,
                                                     IParameterDocument parameterDocument, IDictionary<string, string> errorMsgs);

        private readonly string[] _parameterNames;
        private readonly Action _valuesRead;
        private readonly Dictionary<ParameterName, object> _parameters = new Dictionary<ParameterName, object>();
        private readonly Dictionary<string, string> _errorMsgs = new Dictionary<string, string>();
        private readonly ValueStore _valueStore = new ValueStore();
        private readonly SettingsSaver _settingsSaver;

        protected ValueReader(string[] parameterNames, IParameterDocument parameterDocument, Action valuesRead,
                              AddParameterDelegate addParameter, IApplicationProtocolFactory applicationProtocolFactory)
        {
            _parameterNames = parameterNames;
            _valuesRead = valuesRead;
            foreach (string name in parameterNames)
            {
                addParameter(name, _parameters, parameterDocument, _errorMsgs);
            }
            _settingsSaver = GetSettingsSaver(_parameters, parameterDocument, applicationProtocolFactory);
            ReadNext();
        }

        /// <summary>
        /// One value for each name, in the order of the names; null until all are read.
        /// </summary>
        public ICollection Values { get; private set; }

        protected abstract SettingsSaver GetSettingsSaver(IDictionary parameters, IParameterDocument parameterDocument,
                                                          IApplicationProtocolFactory applicationProtocolFactory);

        protected abstract ICollection GetValues(ValueStore valueStore, string[] parameterNames, IDictionary<string, string> errorMsgs);

        /// <summary>
        /// Adds the setting of the parameter to the store, without a value. (The SettingsSaver adds
        /// each setting it reads with its value itself.)
        /// </summary>
        protected abstract void AddSetting(ValueStore valueStore, IDictionary parameters, ParameterName paramName);

        private void ReadNext()
        {
            if (!_settingsSaver.SaveNextSetting(_valueStore, SettingRead))
            {
                Values = GetValues(_valueStore, _parameterNames, _errorMsgs);
                _valuesRead();
            }
        }

        private void SettingRead(bool successful, ParameterName settingName)
        {
            if (!successful)
            {
                _errorMsgs[settingName.EscapedName] = "Value for " + settingName + " could not be read from the device.";
            }
            ReadNext();
        }
    }
}
