/*
 * Internal filter: Allows decides for each ParameterDescriptor, and DescriptorTypeString supplies
 * accompanying text.
 */
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.SidBuilder.EventStatusDefinition
{
    internal interface IParameterDescriptorFilter
    {
        bool Allows(ParameterDescriptor paramDescriptor);

        string DescriptorTypeString { get; }
    }
}
