/*
 * Reads array parameters by supplying ValueReader with array-specific steps. The constructor hands
 * the base AddParameter as the per-name lookup callback, and GetSettingsSaver, GetValues and
 * AddSetting supply the saver, value retrieval and descriptor registration. A name that does not
 * resolve to an array parameter is recorded in the error dictionary under that name and is not
 * added.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.Settings;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Automation
{
   internal class ArrayReader : ValueReader
   {
      /// <param name="valuesRead">Action to be completed once all data has been successfully 
      /// read.</param>
      internal ArrayReader(string[] parameterNames, IParameterDocument parameterDocument, 
         Action valuesRead, IApplicationProtocolFactory applicationProtocolFactory)
         : base(parameterNames, parameterDocument, valuesRead, AddParameter, applicationProtocolFactory)
      {
      }
      
      /// <summary>
      /// Resolves one name. parameters is a Dictionary, so a second occurrence of the same
      /// parameter name makes Add throw.
      /// </summary>
      private static void AddParameter(string parameterName,
         Dictionary<ParameterName, object> parameters,
         IParameterDocument parameterDocument,
         IDictionary<string, string> errorMsgs)
      {
         IArrayParameter parameter = parameterDocument.GetArrayParameter(new ParameterName(parameterName));
         if (parameter == null)
            errorMsgs.Add(parameterName, "Array parameter cannot be found or is not a supported type.");
         else parameters.Add(parameter.Name, parameter);
      }

      protected override SettingsSaver GetSettingsSaver(IDictionary parameters, 
          IParameterDocument parameterDocument, IApplicationProtocolFactory applicationProtocolFactory)
      {
          // Only the second collection carries the array parameters; the other four are empty
          // lists.
          return new SettingsSaver(new ArrayList(), parameters.Values, new ArrayList(), new ArrayList(), 
              new ArrayList(), parameterDocument.Session, applicationProtocolFactory);
      }

      protected override ICollection GetValues(ValueStore valueStore, string[] parameterNames, 
         IDictionary<string, string> errorMsgs)
      {
         // The as cast yields null, rather than throwing, when the store's result is not an
         // ICollection.
         return valueStore.GetArrayValues(parameterNames, errorMsgs) as ICollection;
      }

      protected override void AddSetting(ValueStore valueStore, IDictionary parameters, 
         ParameterName paramName)
      {
         valueStore.AddSetting(((IArrayParameter)parameters[paramName]).Descriptor);
      }
   }
}
