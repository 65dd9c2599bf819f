using System;
using Obtanix.ToolKit;

namespace Obtanix.Automation
{
    /// <summary>
    /// The services the library's networks and sessions find their stores and providers in: the
    /// ToolKit's service container, with the Kvaser driver where its library loads and none is
    /// registered yet.
    /// </summary>
    internal static class ServiceProvider
    {
        internal static IServiceProvider Singleton
        {
            get
            {
                ToolKitApplication.Singleton.RegisterKvaserDriver();
                return ToolKitApplication.Singleton;
            }
        }
    }
}
