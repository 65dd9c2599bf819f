using System;
using Obtanix.ToolKit;

namespace Obtanix.Automation
{
    /// <summary>
    /// The services the library's networks and sessions find their stores and providers in: the
    /// ToolKit's service container.
    /// </summary>
    internal static class ServiceProvider
    {
        internal static IServiceProvider Singleton
        {
            get { return ToolKitApplication.Singleton; }
        }
    }
}
