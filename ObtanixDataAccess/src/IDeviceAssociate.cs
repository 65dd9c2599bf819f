/*
 * Marks an object tied to a device through a settable DeviceName.
 */
namespace Obtanix.DataAccess
{
    public interface IDeviceAssociate
    {
        DeviceName DeviceName { get; set; }
    }
}
