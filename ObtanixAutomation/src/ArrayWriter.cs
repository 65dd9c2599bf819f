/*
 * Writes text values to array parameters by supplying ValueWriter with array-specific steps.
 * AddParameters pairs each name with the value at the same index and rejects missing or read-only
 * parameters with an error message. It keeps a parameter only if its setting was accepted.
 * GetDeviceSettings then wraps the kept parameters, and IsBaseParameter reports that no array
 * parameter maps to a derived one.
 */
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
   internal class ArrayWriter : ValueWriter
   {
      /// <param name="valuesWritten">Action to be completed once all data has been 
      /// successfully written.</param>
      internal ArrayWriter(string[] parameterNames, IList values, 
         IParameterDocument parameterDocument, Action valuesWritten, 
         CultureInfo cultureInfo, IApplicationProtocolFactory applicationProtocolFactory)
         : base(parameterNames, values, parameterDocument, valuesWritten, 
         AddParameters, cultureInfo, applicationProtocolFactory)
      {
      }

      private static void AddParameters(string[] parameterNames, IList values, 
         Dictionary<ParameterName, object> parameters, IParameterDocument parameterDocument, 
         CultureInfo cultureInfo, ValueStore valueStore, 
         IDictionary<string, string> errorMsgs)
      {
         // i is the position in values and is advanced on every path, including skipped names.
         // With names A, B, C and B rejected, C is still paired with values[2].
         int i = 0;
         foreach (string paramName in parameterNames)
         {
            IArrayParameter parameter =
               parameterDocument.GetArrayParameter(new ParameterName(paramName));
            if (!IsValidParameter(parameter, paramName, errorMsgs))
            {
               i++;
               continue;
            }

            // Each entry of values must be a string[]; any other type makes this cast throw
            // InvalidCastException.
            string[] value = (string[])values[i];
            AddParameter(parameter, parameterDocument, new TextValue(value, cultureInfo),
                         parameters, valueStore, errorMsgs);
            i++;
         }
      }

      private static bool IsValidParameter(IArrayParameter parameter, string paramName, 
         IDictionary<string, string> errorMsgs)
      {
         if (parameter == null)
         {
            errorMsgs.Add(paramName, "Parameter cannot be found or is not a supported type.");
            return false;
         }

         if (parameter.Descriptor.IsReadOnly)
         {
            errorMsgs.Add(paramName, "Parameter is read-only.");
            return false;
         }

         return true;
      }

      private static void AddParameter(IArrayParameter parameter, 
         IParameterDocument parameterDocument, TextValue value, IDictionary<ParameterName, 
         object> parameters, ValueStore valueStore, IDictionary<string, string> errorMsgs)
      {
         // The parameter is added before AddSetting runs and removed again if the setting is
         // refused, so a failed value leaves no entry. parameters is the Dictionary built for
         // AddParameters, so a repeated name throws here.
         parameters.Add(parameter.Name, parameter);
         if (!AddSetting(parameter.Descriptor, value, valueStore, errorMsgs))
            RemoveParameter(parameter, parameterDocument, parameters);
      }

      private static void RemoveParameter(IArrayParameter parameter, 
         IParameterDocument parameterDocument, IDictionary<ParameterName, object> parameters)
      {
         // parameterDocument is not used; removal only drops the entry by name.
         parameters.Remove(parameter.Name);
      }

      protected override bool IsBaseParameter(IParameter param, out IParameter derivedParameter,
                                              IDictionary<ParameterName, object> parameters)
      {
         // Array parameters come back unchanged and are reported as not being base parameters.
         derivedParameter = param;
         return false;
      }

      protected override DeviceSettings GetDeviceSettings(IDictionary parameters, 
          IParameterDocument parameterDocument, IApplicationProtocolFactory applicationProtocolFactory)
      {
          // One empty dictionary instance fills every slot except the third, which receives the
          // written array parameters. The same parameters also form the SettingsSaver's second
          // collection.
          Dictionary<ParameterName, Object> emptyParameters = new Dictionary<ParameterName,object>();
          return new DeviceSettings(parameterDocument,
             emptyParameters, parameters, emptyParameters,
             emptyParameters, emptyParameters, parameterDocument.SidDocument, 
             new SettingsSaver(new ArrayList(), parameters.Values,
                new ArrayList(), new ArrayList(), new ArrayList(), 
                parameterDocument.Session, applicationProtocolFactory));
      }
   }
}
