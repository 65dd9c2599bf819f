/*
 * Exposes a structured value as an array of TextValue elements.
 */
namespace Obtanix.DataAccess
{
    using Obtanix.Sid;
    using Obtanix.Sid.Descriptors;

    public interface IStructure
    {
        TextValue[] Value { get; }
    }
}
