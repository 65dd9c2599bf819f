using System;
using System.ComponentModel.Design;
using System.IO;
using System.Reflection;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// The ToolKit program: its services, and where it keeps its user data. (Its start and the
    /// shared serial client come with the program's main window.)
    /// </summary>
    public partial class ToolKitApplication : ServiceContainer
    {
        private static readonly ToolKitApplication _singleton = new ToolKitApplication();

        /// <summary>
        /// The program's service container: the services the main window and the editors add
        /// (settings manager, windows manager, SID provider, ...).
        /// </summary>
        public static ToolKitApplication Singleton
        {
            get { return _singleton; }
        }

        /// <summary>
        /// The client of the shared serial host, once the program has started it; null until
        /// then (there are no serial networks without it).
        /// </summary>
        public Obtanix.Servlink.Serial.SharedSerialClient SharedSerialClient { get; set; }

        /// <summary>
        /// The product name of the ToolKit assembly.
        /// </summary>
        public static string ProductName
        {
            get
            {
                var product = (AssemblyProductAttribute)Attribute.GetCustomAttribute(typeof(ToolKitApplication).Assembly, typeof(AssemblyProductAttribute));
                return product != null ? product.Product : "ToolKit";
            }
        }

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

        /// <summary>
        /// The folder of the settings conversion libraries (assemblies that convert settings
        /// files from one SID specification to another), beside the user data.
        /// </summary>
        public static string SettingsConversionDirectory
        {
            get { return Path.Combine(UserDataPath, "Settings Conversion"); }
        }

        /// <summary>
        /// The folder where SID files read from devices are kept; searched before the user's SID
        /// folders.
        /// </summary>
        public static string SidFileCacheDirectory
        {
            get { return Path.Combine(UserDataPath, "SID Files"); }
        }
    }
}
