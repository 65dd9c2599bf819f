using System.Windows;

namespace Obtanix.ToolKit.Menus
{
    /// <summary>
    /// The Device menu: the connection panel to pick a network and connect on it; disconnecting,
    /// saving values and loading an application are the main window's commands.
    /// </summary>
    public class DeviceMenuViewModel
    {
        private readonly App _app;

        public DeviceMenuViewModel(Window owner, App app)
        {
            _app = app;
        }

        /// <summary>
        /// Opens the connection panel (or connects on the last network at once, where the user
        /// chose to always connect to it).
        /// </summary>
        public void ConfigureConnection()
        {
            _app.ConfiguringConnection = true;
        }
    }
}
