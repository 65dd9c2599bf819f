using System;
using System.ComponentModel.Design;

namespace Obtanix.ToolKit.Design
{
    /// <summary>
    /// Makes the design surfaces the tool's pages are designed on (the main window's and the
    /// designed settings editors'); the services added to it are shared by all its surfaces.
    /// </summary>
    public class HostSurfaceManager : DesignSurfaceManager
    {
        public HostSurfaceManager(IServiceProvider parentProvider)
            : base(parentProvider)
        {
        }

        /// <summary>
        /// A surface whose root is a panel the size of a page; its services come from the
        /// requester first, then from this manager.
        /// </summary>
        public DesignSurface CreatePageSurface(IServiceProvider requester)
        {
            DesignSurface surface = CreateDesignSurface(requester);
            surface.BeginLoad(typeof(System.Windows.Forms.Panel));
            return surface;
        }
    }
}
