/*
 * Specializes ValueReader for basic, single-value parameters. It supplies the lookup the base
 * constructor runs for each name, a SettingsSaver holding just the parameters found, and the steps
 * that move values between the ValueStore and the result. A name the document cannot resolve gets
 * an error message and is never read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.Settings;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Automation
{
    /// <summary>
    /// Reads the values of basic (single value) parameters from a device by naming them.
    /// </summary>
    internal class BasicReader : ValueReader
    {
        /// <summary>
        /// The base constructor runs the lookup, builds the saver and starts reading, so reading
        /// begins as soon as the object is made.
        /// </summary>
        internal BasicReader(string[] parameterNames, IParameterDocument parameterDocument, Action valuesRead,
                             IApplicationProtocolFactory applicationProtocolFactory)
            : base(parameterNames, parameterDocument, valuesRead, AddParameter, applicationProtocolFactory)
        {
        }

        private static void AddParameter(string parameterName, Dictionary<ParameterName, object> parameters,
                                         IParameterDocument parameterDocument, IDictionary<string, string> errorMsgs)
        {
            IBasicParameter parameter = parameterDocument.Parameter(new ParameterName(parameterName));
            // A name that yields no basic parameter gets an error instead of a read; repeating a
            // name makes either Add throw.
            if (parameter == null)
                errorMsgs.Add(parameterName, "Parameter cannot be found or is not a supported type.");
            else parameters.Add(parameter.Name, parameter);
        }

        protected override SettingsSaver GetSettingsSaver(IDictionary parameters, IParameterDocument parameterDocument,
                                                          IApplicationProtocolFactory applicationProtocolFactory)
        {
            // Only the first collection is filled: the saver reads these basic parameters alone.
            return new SettingsSaver(parameters.Values, new ArrayList(), new ArrayList(), new ArrayList(), new ArrayList(),
                                     parameterDocument.Session, applicationProtocolFactory);
        }

        protected override ICollection GetValues(ValueStore valueStore, string[] parameterNames, IDictionary<string, string> errorMsgs)
        {
            return valueStore.GetValues(parameterNames, errorMsgs) as ICollection;
        }

        /// <summary>
        /// The cast assumes paramName is a key that AddParameter put in, so every entry is an
        /// IBasicParameter.
        /// </summary>
        protected override void AddSetting(ValueStore valueStore, IDictionary parameters, ParameterName paramName)
        {
            valueStore.AddSetting(((IBasicParameter)parameters[paramName]).Descriptor);
        }
    }
}
