/*
 * Internal callback that receives DeviceApplications through SpecificationChanged.
 */
using Obtanix.DataAccess;

namespace Obtanix.ToolKit.Tool
{
    internal interface ISpecificationChangeListener
    {
        void SpecificationChanged(
            DeviceApplications deviceApplications);
    }
}
