using System;
using System.IO;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// The ToolKit program: where it keeps its user data. (Its start, the service container and
    /// the shared serial client, come with the program's main window.)
    /// </summary>
    public partial class ToolKitApplication
    {
        /// <summary>
        /// The folder of the user's preferences and data logs, created when first asked for.
        /// </summary>
        public static string UserDataPath
        {
            get
            {
                string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Obtanix", "ToolKit");
                Directory.CreateDirectory(path);
                return path;
            }
        }
    }
}
