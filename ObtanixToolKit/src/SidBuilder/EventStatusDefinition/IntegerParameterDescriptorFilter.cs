using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.SidBuilder.EventStatusDefinition
{
    /// <summary>
    /// This class is used to filter excluding all parameters that do not have an
    /// 'IntegerDescriptor' (signed or unsigned integers of any size).
    /// </summary>
    class IntegerParameterDescriptorFilter : IParameterDescriptorFilter
    {
        public bool Allows(ParameterDescriptor paramDescriptor)
        {
            IntegerDescriptor integerDescriptor =
                paramDescriptor.DataTypeDescriptor as IntegerDescriptor;

            // Allow all Parameters that have an IntegerDescriptor
            return !(integerDescriptor == null);
        }

        // Returns the name to be used in descriptive text controls. e.g. 'Select a <whatever>...'
        public string DescriptorTypeString
        {
            get { return "Signed or Unsigned Integer"; }
        }
    }
}
