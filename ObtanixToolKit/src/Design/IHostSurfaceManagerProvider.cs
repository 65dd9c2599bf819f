/*
 * Lets a caller obtain a HostSurfaceManager through one read-only property.
 */
using System.ComponentModel.Design;

namespace Obtanix.ToolKit.Design
{
    public interface IHostSurfaceManagerProvider
    {
        HostSurfaceManager HostSurfaceManager { get; }
    }
}
