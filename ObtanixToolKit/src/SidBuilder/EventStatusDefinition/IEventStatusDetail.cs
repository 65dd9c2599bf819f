/*
 * Maintains a list of EventConstantAttributeDescriptor entries. GetConstantAttributes reads them.
 * Other methods remove an entry, change an entry's type, or add or change one from either an
 * attribute descriptor or a whole EventDescriptor.
 */
using System.Collections.Generic;
using Obtanix.ToolKit.SidBuilder.Specification.Descriptors;

namespace Obtanix.ToolKit.SidBuilder.EventStatusDefinition
{
    public interface IEventStatusDetail
    {
        List<EventConstantAttributeDescriptor> GetConstantAttributes { get; }

        void RemoveConstantEntry(EventConstantAttributeDescriptor attributeDescriptor);
        void AddChangeConstantEntry(EventConstantAttributeDescriptor attributeDesciptor);
        void AddChangeConstantEntry(EventDescriptor eventDescriptor);
        void ChangeConstantEntryType(EventConstantAttributeDescriptor attributeDescriptor);
    }
}
