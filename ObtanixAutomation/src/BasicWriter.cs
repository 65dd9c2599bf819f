using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Obtanix.DataAccess;
using Obtanix.Settings;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Automation
{
    /// <summary>
    /// Writes values to basic (single value) parameters of a device. Each value is taken as text in
    /// the culture given (a value of another type is first converted to text in it).
    /// </summary>
    internal class BasicWriter : ValueWriter
    {
        internal BasicWriter(string[] parameterNames, IList values, IParameterDocument parameterDocument, Action valuesWritten,
                             CultureInfo cultureInfo, IApplicationProtocolFactory applicationProtocolFactory)
            : base(parameterNames, values, parameterDocument, valuesWritten, AddParameters, cultureInfo, applicationProtocolFactory)
        {
        }

        private static void AddParameters(string[] parameterNames, IList values, Dictionary<ParameterName, object> parameters,
                                          IParameterDocument parameterDocument, CultureInfo cultureInfo, ValueStore valueStore,
                                          IDictionary<string, string> errorMsgs)
        {
            // Values pair with the names by position; a name refused still takes its value's place.
            for (int i = 0; i < parameterNames.Length; i++)
            {
                IBasicParameter parameter = parameterDocument.Parameter(new ParameterName(parameterNames[i]));
                if (parameter == null)
                    errorMsgs.Add(parameterNames[i], "Parameter cannot be found or is not a supported type.");
                else if (parameter.Descriptor.IsReadOnly)
                    errorMsgs.Add(parameterNames[i], "Parameter is read-only.");
                else if (AddSetting(parameter.Descriptor, new TextValue(Convert.ToString(values[i], cultureInfo), cultureInfo), valueStore, errorMsgs))
                    parameters.Add(parameter.Name, parameter);
            }
        }

        /// <summary>
        /// Each basic parameter is written for itself.
        /// </summary>
        protected override bool IsBaseParameter(IParameter param, out IParameter derivedParameter, IDictionary<ParameterName, object> parameters)
        {
            derivedParameter = param;
            return false;
        }

        protected override DeviceSettings GetDeviceSettings(IDictionary parameters, IParameterDocument parameterDocument,
                                                            IApplicationProtocolFactory applicationProtocolFactory)
        {
            // The basic parameters fill the first collection; the other kinds are empty.
            var empty = new Dictionary<ParameterName, object>();
            return new DeviceSettings(parameterDocument, parameters, empty, empty, empty, empty, parameterDocument.SidDocument,
                new SettingsSaver(parameters.Values, new ArrayList(), new ArrayList(), new ArrayList(), new ArrayList(),
                                  parameterDocument.Session, applicationProtocolFactory));
        }
    }
}
