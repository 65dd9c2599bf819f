/*
 * Resolves a ToolParameterName to its descriptor: a general IParameterDescriptor, plus typed
 * lookups for parameters, lookup tables, arrays, event status, functions and logic managers.
 * ArrayDescriptor returns a plain ParameterDescriptor rather than a dedicated array type.
 */
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;


namespace Obtanix.DataAccess
{
    public interface IDescriptorProvider
    {
        IParameterDescriptor Descriptor(ToolParameterName toolParameterName);
        ParameterDescriptor ParameterDescriptor(ToolParameterName toolParameterName);
        LookupTableDescriptor LookupTableDescriptor(ToolParameterName toolParameterName);
        ParameterDescriptor ArrayDescriptor(ToolParameterName toolParameterName);
        EventStatusDescriptor EventStatusDescriptor(ToolParameterName toolParameterName);
        IFunctionDescriptor FunctionDescriptor(ToolParameterName toolParameterName);
        LogicManagerDescriptor LogicManagerDescriptor(ToolParameterName toolParameterName);
    }
}
