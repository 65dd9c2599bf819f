/*
 * Writes caller-supplied lookup table values through ValueWriter. For each requested name
 * AddParameters resolves the table parameter, converts the matching LookupTableValue into
 * TextValue objects using the given culture, and registers the setting in the ValueStore. A
 * parameter stays in the parameters dictionary only if its setting was accepted; every failure
 * becomes an entry in errorMsgs. GetDeviceSettings then wraps the remaining tables in
 * DeviceSettings with a SettingsSaver that carries tables only, and IsBaseParameter treats no
 * table as derived from another.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Settings;

namespace Obtanix.Automation
{
    internal class LookupTableWriter : ValueWriter
    {
        internal LookupTableWriter(string[] parameterNames, IList values, IParameterDocument parameterDocument, 
                                   Action valuesWritten, CultureInfo cultureInfo, 
                                   IApplicationProtocolFactory applicationProtocolFactory)
            : base(parameterNames, values, parameterDocument, valuesWritten, AddParameters, cultureInfo, applicationProtocolFactory)
        {
        }

        private static void AddParameters(string[] parameterNames, IList values, Dictionary<ParameterName, object> parameters,
                                          IParameterDocument parameterDocument, CultureInfo cultureInfo,
                                          ValueStore valueStore, IDictionary<string, string> errorMsgs)
        {
            // i indexes values in step with parameterNames, so it must advance on every path; with
            // names {A, B} and A missing, B still gets values[1].
            var i = 0;

            foreach (var pName in parameterNames)
            {
                var parameter = parameterDocument.GetTableParameter(new ParameterName(pName));

                if (!IsValidParameter(parameter, pName, errorMsgs))
                {
                    ++i;
                    continue;
                }

                // values[i] must be a LookupTableValue; otherwise the as-cast gives null and the
                // next line throws.
                var lookupData = values[i] as LookupTableValue;
                // Each output element is formatted with cultureInfo, so 1.5 under a German culture
                // becomes "1,5"; a null element becomes an empty string.
                var outputData = new TextValue(lookupData.OutputArray.Select(data => Convert.ToString(data, cultureInfo)).ToArray(), cultureInfo);

                var indexData = new List<TextValue>();

                // One TextValue per index array, kept in the same order as in the caller's value.
                foreach (IConvertible[] indexArray in lookupData.IndexArray)
                {
                    var indexValue = new TextValue(indexArray.Select(data => Convert.ToString(data, cultureInfo)).ToArray(), cultureInfo);

                    indexData.Add(indexValue);
                }

                AddParameter(parameter, parameterDocument, outputData, indexData.ToArray(), parameters, valueStore, errorMsgs);
                ++i;
            }
        }

        private static bool IsValidParameter(LookupTableParameter parameter, string paramName, IDictionary<string, string> errorMsgs)
        {
            if (parameter == null)
            {
                errorMsgs.Add(paramName, "Parameter cannot be found or is not a supported type.");
                return false;
            }

            return true;
        }

        private static void AddParameter(LookupTableParameter parameter, IParameterDocument parameterDocument,
                                         TextValue value, TextValue[] indexValues,
                                         IDictionary<ParameterName, object> parameters, ValueStore valueStore, IDictionary<string, string> errorMsgs)
        {
            // The parameter is added first and removed again if the setting fails, so parameters
            // ends up holding only tables whose setting was stored.
            parameters.Add(parameter.Name, parameter);

            if (!AddSetting(parameter.Descriptor, value, indexValues, valueStore, errorMsgs))
            {
                RemoveParameter(parameter, parameterDocument, parameters);
            }
        }

        private static bool AddSetting(LookupTableDescriptor descriptor, TextValue outputValue, IList<TextValue> indexValues,
                                       ValueStore valueStore, IDictionary<string, string> errorMsgs)
        {
            try
            {
                // Any exception from the store becomes an error entry keyed by the descriptor's
                // escaped name rather than the requested name.
                valueStore.AddSetting(descriptor, outputValue, indexValues);
            }
            catch (Exception e)
            {
                errorMsgs.Add(descriptor.Name.EscapedName, e.Message);
                return false;
            }

            return true;
        }

        private static void RemoveParameter(LookupTableParameter parameter, IParameterDocument parameterDocument,
                                            IDictionary<ParameterName, object> parameters)
        {
            parameters.Remove(parameter.Name);
        }

        protected override bool IsBaseParameter(IParameter param, out IParameter derivedParameter, IDictionary<ParameterName, object> parameters)
        {
            // Each table is reported as not derived, and the same parameter is handed back.
            derivedParameter = param;
            return false;
        }

        protected override DeviceSettings GetDeviceSettings(IDictionary parameters, IParameterDocument parameterDocument, IApplicationProtocolFactory applicationProtocolFactory)
        {
            // One empty dictionary fills all four non-table slots; only the tables dictionary
            // carries entries.
            var emptyParameters = new Dictionary<ParameterName, object>();

            return new DeviceSettings(parameterDocument, emptyParameters, emptyParameters, parameters, emptyParameters, emptyParameters, parameterDocument.SidDocument,
                new SettingsSaver(new ArrayList(), new ArrayList(), parameters.Values, new ArrayList(), new ArrayList(),
                parameterDocument.Session, applicationProtocolFactory));
        }
    }
}
