using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.SidBuilder.EventStatusDefinition
{
    /// <summary>
    /// This class is used to filter excluding all parameters that are not of type 'Boolean'.
    /// </summary>
    class BooleanParameterDescriptorFilter : IParameterDescriptorFilter
    {
        public bool Allows(ParameterDescriptor paramDescriptor)
        {
            IntegerDescriptor integerDescriptor =
                paramDescriptor.DataTypeDescriptor as IntegerDescriptor;
            // A boolean is taken to be any IntegerDescriptor of Size 8. The sign is not checked,
            // so signed and unsigned 8-bit parameters both pass.
            bool isbooleanParameter = integerDescriptor != null && (integerDescriptor.Size == 8);

            return isbooleanParameter;
        }
        
        // Returns the name to be used in descriptive text controls. e.g. 'Select a <whatever>...'
        public string DescriptorTypeString
        {
            get { return "Boolean"; }
        }
    }
}
