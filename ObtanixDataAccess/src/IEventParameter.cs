/*
 * Contract for event parameters. They raise StatusChanged with event structures, join or leave
 * polling groups on behalf of a user object, and extract one attribute's value from a structure.
 */
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;


namespace Obtanix.DataAccess
{
    public interface IEventParameter : IUpdateValue
    {
        TextValue ExtractAttributeValue(IStructure structure, IEventAttributeDescriptor attribute);
        event EventStatusChangedDelegate StatusChanged;
        void AddToPollingGroup(IParameterPollingGroup pollingGroup, object user);
        void RemoveFromPollingGroup(IParameterPollingGroup pollingGroup, object user);
    }
}
