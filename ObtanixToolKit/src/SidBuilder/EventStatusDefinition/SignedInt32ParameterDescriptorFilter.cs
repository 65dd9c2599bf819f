using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.SidBuilder.EventStatusDefinition
{
    /// <summary>
    /// This class is used to filter excluding all parameters that are not of type 'signed Int32'.
    /// </summary>
    class SignedInt32ParameterDescriptorFilter : IParameterDescriptorFilter
    {
        public bool Allows(ParameterDescriptor paramDescriptor)
        {
            IntegerDescriptor integerDescriptor =
                paramDescriptor.DataTypeDescriptor as IntegerDescriptor;
            // Both Size 32 and IsSigned are required, so unsigned 32-bit and non-integer
            // parameters are rejected.
            bool isSignedInt32 = integerDescriptor != null && (integerDescriptor.Size == 32 && integerDescriptor.IsSigned);

            return isSignedInt32;
        }
        
        // Returns the name to be used in descriptive text controls. e.g. 'Select a <whatever>...'
        public string DescriptorTypeString
        {
            get { return "Int32"; }
        }
    }
}
