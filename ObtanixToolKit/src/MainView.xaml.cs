using System.Windows;
using System.Windows.Forms;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// The main window: the menus, tool bars and status bar over the Windows Forms workspace (the
    /// start panel, the page view or the design surface) and the current communications panel.
    /// Its data context is the application (App), whose methods its commands run.
    /// </summary>
    public partial class MainView : Window
    {
        public MainView()
        {
            InitializeComponent();
        }

        public void SetWorkspacePanel(WorkspacePanel workspacePanel)
        {
            _workspaceHost.Child = workspacePanel;
        }

        /// <summary>
        /// The panel of the devices connected, shown while the communications are configured.
        /// </summary>
        public void SetCurrentCommunicationsPanel(UserControl currentCommunicationsPanel)
        {
            _communicationsHost.Child = currentCommunicationsPanel;
        }
    }
}
