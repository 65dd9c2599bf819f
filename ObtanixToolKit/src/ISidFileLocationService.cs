/*
 * Notification contract with one argumentless method, reporting that Sid file locations changed.
 */
namespace Obtanix.ToolKit
{
    public interface ISidFileLocationService
    {
        void SidFileLocationsChanged();
    }
}
