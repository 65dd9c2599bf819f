using Obtanix.Sid.Descriptors;

namespace Obtanix.Sid
{
    /// <summary>
    /// Any item of a SID that a tool can show: a parameter, array, lookup table, function,
    /// event status, logic manager or structure.
    /// </summary>
    public interface IParameterDescriptor
    {
        ParameterName Name { get; }
        bool SupportsTextSearch { get; }
        bool IsHidden { get; }
    }
}
