/*
 * Reads lookup table parameters by plugging table-specific steps into ValueReader. The base
 * constructor receives AddParameter as a delegate to resolve each requested name, and calls the
 * overrides to build a SettingsSaver that carries only tables, to register each table's descriptor
 * in a ValueStore and to pull the read values back out of it. Names that do not resolve are
 * reported through the shared error dictionary instead of being read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Settings;

namespace Obtanix.Automation
{
    internal class LookupTableReader : ValueReader
    {
        /// <param name="valuesRead">Delegate to be called when values are finished reading.</param>
        /// <param name="parameterNames">Parameters to be read.</param>
        /// <param name="parameterDocument">ParameterDocument object.</param>
        /// <param name="applicationProtocolFactory">Application protocol factory.</param>
        internal LookupTableReader(string[] parameterNames, IParameterDocument parameterDocument, Action valuesRead,
                                   IApplicationProtocolFactory applicationProtocolFactory)
            : base(parameterNames, parameterDocument, valuesRead, AddParameter, applicationProtocolFactory)
        {
        }

        /// <summary>
        /// A name that does not resolve to a table parameter gets an error entry under the
        /// requested string and is left out of parameters, so it is never read.
        /// </summary>
        private static void AddParameter(string parameterName, Dictionary<ParameterName, object> parameters,
                                         IParameterDocument parameterDocument, IDictionary<string, string> errorMsgs)
        {
            var parameter = parameterDocument.GetTableParameter(new ParameterName(parameterName));
            if (parameter == null)
            {
                errorMsgs.Add(parameterName, "Lookup table parameter cannot be found or is not a supported type.");
                return;
            }

            // Keyed by the parameter's own Name, not by the string the caller passed.
            parameters.Add(parameter.Name, parameter);
        }

        protected override SettingsSaver GetSettingsSaver(IDictionary parameters, IParameterDocument parameterDocument, IApplicationProtocolFactory applicationProtocolFactory)
        {
            // Tables go in the third collection; the other four are empty, so only lookup tables
            // are handled by this saver.
            return new SettingsSaver(new ArrayList(), new ArrayList(), parameters.Values, new ArrayList(), new ArrayList(),
                                                  parameterDocument.Session, applicationProtocolFactory);
        }

        protected override ICollection GetValues(ValueStore valueStore, string[] parameterNames, IDictionary<string, string> errorMsgs)
        {
            // The as-cast yields null if the store's result is not an ICollection.
            return valueStore.GetLookupTableValues(parameterNames, errorMsgs) as ICollection;
        }

        protected override void AddSetting(ValueStore valueStore, IDictionary parameters, ParameterName paramName)
        {
            // The cast holds because AddParameter stores only parameters returned by
            // GetTableParameter.
            valueStore.AddSetting(((LookupTableParameter)parameters[paramName]).Descriptor);
        }
    }
}
