using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Tool.ListView
{
    /// <summary>
    /// Defines the method to extract a value for a parameter of a event status.
    /// </summary>
    public interface IValueExtractor
    {
        /// <summary>
        /// Builds the text value shown for one event status attribute from the parameter and its
        /// event structure.
        /// </summary>
        TextValue ExtractValue(
            IEventStatusParameter param,
            IStructure eventStatusStructure,
            IEventAttributeDescriptor attribute);
    }
}
