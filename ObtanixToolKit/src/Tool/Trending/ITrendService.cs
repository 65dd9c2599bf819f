/*
 * Adds a ToolParameterName with its descriptor, label, units and enumeration; ITrendChart.Add
 * takes the same arguments without label and units.
 */
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Tool.Trending
{
    public interface ITrendService
    {
        void Add(
            ToolParameterName toolParameterName,
            ParameterDescriptor descriptor,
            LocalizedString label,
            LocalizedString units,
            LocalizedEnumeration localizedEnumeration);
    }
}
