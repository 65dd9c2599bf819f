using System;
using System.Collections.Generic;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Settings
{
    /// <summary>
    /// Builds the parameters of a document that holds settings rather than a device's values
    /// (a settings file): each over a value held in memory. Values are in user units; a null
    /// value takes the descriptor's initial value.
    /// </summary>
    public static class ParameterBuilder
    {
        /// <summary>
        /// A derived setting (a structure field, a computed parameter) is built over its base,
        /// which the document must already hold, and takes no value of its own. A value the data
        /// type cannot parse throws.
        /// </summary>
        public static IParameter CreateSettingParameter(ParameterDescriptor descriptor, IParameterDocument document, TextValue value)
        {
            var field = descriptor as StructureFieldParameterDescriptor;
            if (field != null)
            {
                return new StructureFieldParameter(field, document.GetStructureParameter(field.BaseParameterName), document);
            }
            if (descriptor.ComputedBaseParameterName != null)
            {
                return new ComputedParameter(descriptor, document);
            }
            value = Checked(descriptor.Name, descriptor.DataTypeDescriptor, value ?? descriptor.InitialValue);
            var arrayDescriptor = descriptor.DataTypeDescriptor as IArrayDescriptor;
            if (arrayDescriptor != null)
            {
                return new ArrayParameter(new SettingValueCache(value == null ? null : arrayDescriptor.UserToDevice(value)), descriptor, document);
            }
            return new BasicParameter(new SettingValueCache(value), descriptor, document);
        }

        public static LookupTableParameter CreateLookupTableParameter(LookupTableDescriptor descriptor, IParameterDocument document)
        {
            return CreateLookupTableParameter(descriptor, document, null, descriptor.IndexArrayDescriptors.Select(index => (TextValue)null).ToList());
        }

        /// <summary>
        /// The index values pair with the descriptor's index arrays by position.
        /// </summary>
        public static LookupTableParameter CreateLookupTableParameter(LookupTableDescriptor descriptor, IParameterDocument document, TextValue outputValue,
                                                                      IList<TextValue> indexValues)
        {
            return new LookupTableParameter(descriptor, (IArrayParameter)CreateSettingParameter(descriptor.OutputArrayDescriptor, document, outputValue),
                                            descriptor.IndexArrayDescriptors.Select((index, i) => (IArrayParameter)CreateSettingParameter(index, document, indexValues[i])).ToArray());
        }

        public static LogicManagerParameter CreateLogicManagerParameter(LogicManagerDescriptor descriptor, IParameterDocument document)
        {
            return new LogicManagerParameter(new LogicManagerSettingValueCache(new LogicManagerValue(descriptor)), descriptor, document.ParameterWriteScheduler);
        }

        public static StructureParameter CreateStructureParameter(StructureParameterDescriptor descriptor, IParameterDocument document, TextValue value)
        {
            value = Checked(descriptor.Name, descriptor.DataType, value ?? descriptor.InitialValue);
            return new StructureParameter(new StructureParameterValueCache(descriptor, value), descriptor, document.ParameterWriteScheduler);
        }

        private static TextValue Checked(ParameterName name, IDataTypeDescriptor dataType, TextValue value)
        {
            if (value != null && !dataType.CanParse(value))
            {
                throw new ArgumentException(string.Format("Value {0} is not valid for setting {1}.", value, name.DisplayName));
            }
            return value;
        }
    }
}
