using System;
using System.ComponentModel.Design;
using System.IO;
using System.Reflection;
using Obtanix.Can.Kvaser;
using Obtanix.Sid;
using Obtanix.ToolKit.Licensing;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// The ToolKit program: its start, its services, and where it keeps its user data.
    /// </summary>
    public partial class ToolKitApplication : ServiceContainer
    {
        private static readonly ToolKitApplication _singleton = new ToolKitApplication();

        /// <summary>
        /// The open sealed tool, which serves the SIDs while it is open; null otherwise.
        /// </summary>
        private ISidDocumentProvider _sealedTool;

        /// <summary>
        /// The services the main window needs before it is made: the application properties, the
        /// developer licence and the SID files of the user's SID folders (the SID file cache
        /// first), and the Kvaser driver (IKvaserDriver) where its library loads: without one the
        /// program has no CAN networks.
        /// </summary>
        public void RegisterServices()
        {
            AddService(typeof(ApplicationProperties), ApplicationProperties.Singleton);
            AddService(typeof(ILicenseProvider), LicenseProvider.Create());
            RegisterKvaserDriver();
            RegisterSidDocumentProvider();
            ApplicationProperties.Singleton.SidFileDirectoriesChanged += directories => RegisterSidDocumentProvider();
        }

        /// <summary>
        /// The Kvaser driver (CanlibDriver), where no driver is registered yet and its library loads.
        /// </summary>
        public void RegisterKvaserDriver()
        {
            if (GetService(typeof(IKvaserDriver)) != null)
                return;
            try
            {
                AddService(typeof(IKvaserDriver), new CanlibDriver());
            }
            catch (Exception exception) when (exception is DllNotFoundException || exception is EntryPointNotFoundException)
            {
                // No Kvaser driver on this machine.
            }
        }

        /// <summary>
        /// While a sealed tool is open, the SIDs come from it alone.
        /// </summary>
        public void FollowToolDocuments(IToolDocumentProvider toolDocumentProvider)
        {
            toolDocumentProvider.ToolDocumentOpened += tool =>
            {
                _sealedTool = tool as ISidDocumentProvider;
                RegisterSidDocumentProvider();
            };
            toolDocumentProvider.ToolDocumentClosed += () =>
            {
                _sealedTool = null;
                RegisterSidDocumentProvider();
            };
        }

        private void RegisterSidDocumentProvider()
        {
            RemoveService(typeof(ISidDocumentProvider));
            AddService(typeof(ISidDocumentProvider), _sealedTool ?? new SidFileStore(SidFileCacheDirectory, ApplicationProperties.Singleton.SidFileDirectories.ToArray()));
        }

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
        /// The folder of the localization add-in: translations for every tool.
        /// </summary>
        public static string LocalizationAddInDirectory
        {
            get { return Path.Combine(UserDataPath, "Localization"); }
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
