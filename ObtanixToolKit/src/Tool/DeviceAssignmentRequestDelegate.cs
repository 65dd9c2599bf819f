/*
 * Takes a DeviceName with its DeviceApplications and returns a DeviceName as the assignment.
 */
using Obtanix.DataAccess;

namespace Obtanix.ToolKit.Tool
{
    public delegate DeviceName DeviceAssignmentRequestDelegate(
        DeviceName deviceName,
        DeviceApplications deviceApplications);
}
