using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.SidBuilder.EventStatusDefinition
{
    /// <summary>
    /// This class is used to filter excluding all parameters that are not of type 'Int32'.
    /// </summary>
    class Int32ParameterDescriptorFilter : IParameterDescriptorFilter
    {
        public bool Allows(ParameterDescriptor paramDescriptor)
        {
            IntegerDescriptor integerDescriptor =
                paramDescriptor.DataTypeDescriptor as IntegerDescriptor;
            // Only the size is checked, so signed and unsigned 32-bit parameters both pass, which
            // matches "Int32 or UInt32".
            bool isInt32 = integerDescriptor != null && (integerDescriptor.Size == 32);

            return isInt32;
        }

        // Returns the name to be used in descriptive text controls. e.g. 'Select a <whatever>...'
        public string DescriptorTypeString
        {
            get { return "Int32 or UInt32"; }
        }
    }
}
