using System;
using System.Windows.Forms;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// The main window's client area: it holds the start panel, the online page view or the design
    /// surface, and gives the controls in it the application's services (pages, network provider,
    /// licence, ...).
    /// </summary>
    public class WorkspacePanel : Panel, IServiceProvider
    {
        private readonly IServiceProvider _application;

        public WorkspacePanel(IServiceProvider application)
        {
            _application = application;
        }

        public new object GetService(Type serviceType)
        {
            return _application.GetService(serviceType);
        }
    }
}
