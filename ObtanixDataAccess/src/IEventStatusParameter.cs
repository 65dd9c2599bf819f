/*
 * Event parameter with an EventStatusDescriptor, read and command authorization flags, the current
 * structures, and a Command method applied to event ids.
 */
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    public interface IEventStatusParameter : IEventParameter, IUpdateValue
    {
        EventStatusDescriptor Descriptor { get; }
        bool IsReadAuthorized { get; }
        bool IsCommandAuthorized { get; }
        IStructure[] Value { get; }

        void Command(EventStatusDescriptor.CommandDescriptor command, int[] eventIds);
    }
}
