/*
 * Keeps application-wide user settings in a properties file under the user data folder and exposes
 * them as typed properties on one shared instance reached through Singleton. Each property reads
 * its value with GetProperty, using a string key and a default, and writes it through the
 * overridden SetProperty, which raises PropertyChanged with that key. Directory properties check
 * on every read that the stored folder exists and fall back to the desktop folder when it does
 * not. Some getters convert older stored forms, such as a boolean saved as text or a single SID
 * directory string. The class also stores per-network properties under the network's name and
 * raises NetworkPropertiesChanged when they are saved.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Globalization;
using System.Collections.Specialized;
using System.IO;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit
{
    public class ApplicationProperties : PropertiesFile, INetworkPropertiesStore, INotifyPropertyChanged
    {
        #region Private/internal members and methods

        /// <summary>
        /// Joined to ToolKitApplication.UserDataPath by GetFilePath to give the location of the
        /// settings file.
        /// </summary>
        public const string FileName = "Application.properties";
        private const string PropertiesType = "Application";

        /// <summary>
        /// Holds the lazily created instance: the runtime initializes Nested once, on first access
        /// to Nested.Singleton, so the settings object is built only when
        /// ApplicationProperties.Singleton is first read, even when several threads read it at
        /// once.
        /// </summary>
        private class Nested
        {
            // Explicit static constructor to tell C# compiler not to mark type as beforefieldinit
            static Nested()
            {
            }

            internal static readonly ApplicationProperties Singleton = new ApplicationProperties();
        }

        protected override string GetFilePath()
        {
            return ToolKitApplication.UserDataPath + "//" + FileName;
        }

        protected override string GetPropertiesType()
        {
            return PropertiesType;
        }

        private string GetFilePath(string pathPropertyName)
        {
            // The cast throws if the stored value is not a string, which is why SidFileDirectories
            // checks the stored type before calling this overload.
            string path = (string) GetProperty(pathPropertyName);
            return path != null && Directory.Exists(path) ? path : DefaultFilePath;
        }

        /// <summary>
        /// Returns the existing folders from a stored list, or only DefaultFilePath when none
        /// remain; for example, ["D:\sids", "E:\gone"] with E:\gone missing yields ["D:\sids"].
        /// </summary>
        private List<string> GetFilePaths(string pathPropertyName)
        {
            List<string> paths = (List<string>) GetProperty(pathPropertyName);

            if (paths == null)
                paths = new List<string>();

            // The index advances only when an entry is kept, because Remove shifts the next entry
            // down into position i.
            for (int i = 0; i < paths.Count; )
            {
                if (!Directory.Exists(paths[i]))
                {
                    paths.Remove(paths[i]);
                    continue;
                }
                ++i;
            }

            // An empty or missing list still yields one usable folder, so callers never receive an
            // empty list.
            if (paths.Count < 1)
                paths.Add(DefaultFilePath);

            return paths;
        }

        #endregion

        #region Public data members

        /// <summary>
        /// These strings are the storage keys passed to GetProperty and SetProperty, and several
        /// double as display text; changing a key's text stops reading values saved under the old
        /// text.
        /// </summary>
        public static string PropertiesWindowPosition = "PropertiesWindowPosition";
        public static string SettingsWindowPosition = "SettingsWindowPosition";
        public static string ToolboxWindowPosition = "ToolboxWindowPosition";
        public static string ParameterExplorerWindowPosition = "ParameterExplorerWindowPosition";
        public static string MainWindowPosition = "MainWindowPosition";
        public static string CommunicationsWindowPosition = "CommunicationsWindowPosition";
        public static string ToolPropertiesWindowPosition = "ToolPropertiesWindowPosition";
        public static string GenericSettingsWindowPosition = "GenericSettingsWindowPosition";
        public static string DesignedSettingsWindowPosition = "DesignedSettingsWindowPosition";
        public static string PartialSettingsWindowPosition = "PartialSettingsWindowPosition";
        public static string UserSidFilePaths = "SID file directories";
        public static string ToolDocumentFilePath = "Tool files";
        public static string SettingsFilePath = "Settings files";
        public static string ApplicationFilePath = "Device Application files";
        public static string ObjectFilePath = "Application Object files";
        public static string SidSpecFilePath = "Sid Specification files";
        public static string ImageFilePath = "Image files";
        public static string DataLogFilePath = "DataLog files";
        /// <summary>
        /// Resolved once, when the type is initialized, and used as the fallback for every
        /// directory property.
        /// </summary>
        public static string DefaultFilePath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

        #endregion

        #region Public properties

        public static ApplicationProperties Singleton
        {
            get { return Nested.Singleton; }
        }
        public string DefaultComPort
        {
            get { return GetProperty("DefaultComPort", string.Empty) as string; }
            set { SetProperty("DefaultComPort", value); }
        }

        public bool UseDefaultPort
        {
            get
            {
                // This block makes this backwards compatible to serialized types
                string temp = GetProperty("UseDefaultPort") as string;
                // Older files stored this flag as text; it is parsed and written back as a bool so
                // that the cast below works. bool.Parse throws on anything but "true" or "false"
                // in any letter case, and the write back raises PropertyChanged during a read.
                if (temp != null)
                    SetProperty("UseDefaultPort", bool.Parse(temp));
                //

                return (bool) GetProperty("UseDefaultPort", false);
            }
            set { SetProperty("UseDefaultPort", value); }
        }

        public NumberFormat DecimalPrecision
        {
            // With the default of Auto and 0 places, NumberFormat.ToString gives "g".
            get { return GetProperty("DecimalPrecision", new NumberFormat(NumberFormat.NumberFormats.Auto, 0)) as NumberFormat; }
            set { SetProperty("DecimalPrecision", value); }
        }

        public Size WorkingAreaSize
        {
            get { return (Size) GetProperty("WorkingAreaSize", Size.Empty); }
            set { SetProperty("WorkingAreaSize", value); }
        }

        public string LastUsedAppFile
        {
            get { return GetProperty("LastUsedAppFile", string.Empty) as string; }
            set { SetProperty("LastUsedAppFile", value); }
        }

        public StringCollection ToolMRUList
        {
            get 
            { 
                // A missing list is created and stored through the setter, so later reads get it
                // from the store rather than a new default; this first read also raises
                // PropertyChanged for "ToolMruList".
                StringCollection temp = GetProperty("ToolMruList") as StringCollection;
                if (temp == null)
                {
                    temp = new StringCollection();
                    this.ToolMRUList = temp;
                }
                return temp; 
            }
            set { SetProperty("ToolMruList", value); }
        }

        public StringCollection SettingsMRUList
        {
            get
            {
                StringCollection temp = GetProperty("SettingsMruList") as StringCollection;
                if (temp == null)
                {
                    temp = new StringCollection();
                    this.SettingsMRUList = temp;
                }
                return temp;
            }
            set { SetProperty("SettingsMruList", value); }
        }

        public int? ToolMruCount
        {
            // The as int? conversion yields null instead of throwing when the stored value is not
            // an int.
            get { return GetProperty("ToolMruCount", 4) as int?; }
            set { SetProperty("ToolMruCount", value); }
        }

        public int? SettingsMruCount
        {
            get { return GetProperty("SettingsMruCount", 10) as int?; }
            set { SetProperty("SettingsMruCount", value); }
        }

        public enum SettingsPreservationOption
        {
            None, Preserve, Overwrite
        }

        public SettingsPreservationOption PreserveDeviceSettings
        {
            get
            {
                // The cast throws if something other than this enum was stored under the key;
                // Preserve is used when nothing is stored.
                return (SettingsPreservationOption) GetProperty("LastUsedSettingsPreservationOption",
                                                                SettingsPreservationOption.Preserve);
            }
            set
            {
                SetProperty("LastUsedSettingsPreservationOption", value);
            }
        }

        /// <summary>
        /// Raised by the SidFileDirectories setter, after PropertyChanged, only when the new list
        /// differs from the current one.
        /// </summary>
        public event Action<List<string>> SidFileDirectoriesChanged;

        public List<String> SidFileDirectories
        {
            get
            {
                // This will impliment backwards compatibility with the old directory format
                if(GetProperty(UserSidFilePaths) is string)
                    return new List<string>{GetFilePath(UserSidFilePaths)};

                return GetFilePaths(UserSidFilePaths);
            }
            set
            {
                // The comparison uses the getter's filtered list, read before SetProperty replaces
                // the value; if the stored list was ["C:\a", "C:\missing"] and C:\missing does not
                // exist, setting ["C:\a"] counts as unchanged and raises no event.
                bool changed = !AreArraysEqual(value, SidFileDirectories);
                SetProperty(UserSidFilePaths, value);

                if (changed)
                {
                    if (SidFileDirectoriesChanged != null)
                        SidFileDirectoriesChanged(value);
                }
            }
        }

        /// <summary>
        /// The comparison is order-sensitive and case-sensitive, because it calls string.Equals
        /// item by item; ["a", "b"] and ["b", "a"] are not equal.
        /// </summary>
        private bool AreArraysEqual(List<string> array1, List<string> array2)
        {
            if (array1.Count != array2.Count)
                return false;

            for (int i = 0; i < array1.Count; ++i)
            {
                if (!array1[i].Equals(array2[i]))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// The setter stores the text as given, without checking it; the getter checks that the
        /// folder exists on each read.
        /// </summary>
        public string ToolDocumentFileDirectory
        {
            get { return GetFilePath(ToolDocumentFilePath); }
            set { SetProperty(ToolDocumentFilePath, value); }
        }

        public string ApplicationFileDirectory
        {
            get { return GetFilePath(ApplicationFilePath); }
            set { SetProperty(ApplicationFilePath, value); }
        }

        public string SettingsFileDirectory
        {
            get { return GetFilePath(SettingsFilePath); }
            set { SetProperty(SettingsFilePath, value); }
        }

        public string DataLogFileDirectory
		{
            get { return GetFilePath(DataLogFilePath); }
            set { SetProperty(DataLogFilePath, value); }
		}

        public string SidSpecFileDirectory
        {
            get { return GetFilePath(SidSpecFilePath); }
            set { SetProperty(SidSpecFilePath, value); }
        }

        public string ObjectFileDirectory
        {
            get { return GetFilePath(ObjectFilePath); }
            set { SetProperty(ObjectFilePath, value); }
        }

        public string LastUsedObjectFile
        {
            get { return GetProperty("LastUsedObjectFile", string.Empty) as string; }
            set { SetProperty("LastUsedObjectFile", value); }
        }

        public string LastUsedSidProjFile
        {
            get { return GetProperty("LastUsedSidProjFile", string.Empty) as string; }
            set { SetProperty("LastUsedSidProjFile", value); }
        }

        public enum SidSourceOption
        {
            None, ObjectFile, Device
        }

        public SidSourceOption LastUsedSidBuilderSource
        {
            get
            {
                return (SidSourceOption) GetProperty("LastUsedSidSourceOption",
                                                         SidSourceOption.None);
            }
            set
            {
                SetProperty("LastUsedSidSourceOption", value);
            }
        }

        public StringDictionary LastUsedTcpNames
        {
            get
            {
                // When nothing is stored, each read builds a new empty dictionary.
                return (StringDictionary) GetProperty("LastUsedTcpNames", new StringDictionary());
            }
            set
            {
                SetProperty("LastUsedTcpNames", value);
            }
        }

        public StringCollection LastConnectedTcpNames
        {
            get { return (StringCollection)GetProperty("LastConnectedTcpNames", new StringCollection()); }
            set { SetProperty("LastConnectedTcpNames", value); }
        }
                
        public string ImageFileDirectory
        {
            get { return GetFilePath(ImageFilePath); }
            set { SetProperty(ImageFilePath, value); }
        }

        public int? CommWindowSplitterDistance
        {
            // Null means no value has been saved, so the caller keeps its own layout.
            get { return GetProperty("CommWindowSplitterDistance", null) as int?; }
            set { SetProperty("CommWindowSplitterDistance", value); }
        }

        public int? NetworkSelectionPanelSplitterDistance
        {
            get { return GetProperty("NetworkSelectionPanelSplitterDistance", null) as int?; }
            set { SetProperty("NetworkSelectionPanelSplitterDistance", value); }
        }

        public int? ToolPropertiesWindowSplitter1Distance
        {
            get { return GetProperty("ToolPropertiesWindowSplitter1Distance", null) as int?; }
            set { SetProperty("ToolPropertiesWindowSplitter1Distance", value); }
        }

        public int? ToolPropertiesWindowSplitter2Distance
        {
            get { return GetProperty("ToolPropertiesWindowSplitter2Distance", null) as int?; }
            set { SetProperty("ToolPropertiesWindowSplitter2Distance", value); }
        }

        public bool AlwaysPromptForViews
        {
            get { return (bool) GetProperty("AlwaysPromptForViews", false); }
            set { SetProperty("AlwaysPromptForViews", value); }
        }

        public bool UseFullParameterNameAsDefaultIdentifier
        {
            // Values are stored under this key text, not under the property name, so both
            // accessors must keep the same spelling.
            get { return (bool) GetProperty("UseFullParaemterNameAsDefaultIdentifier", true); }
            set { SetProperty("UseFullParaemterNameAsDefaultIdentifier", value); }
        }

        public CultureInfo CurrentCulture
        {
            // When no culture has been saved, en-US is returned.
            get { return (CultureInfo) GetProperty("CurrentCulture", CultureInfo.GetCultureInfo("en-US")); }
            set { SetProperty("CurrentCulture", value);  }
        }

        public bool UserPromptedToSetCurrentCulture
        {
            get { return (bool)GetProperty("UserPromptedToSetCurrentCulture", false); }
            set { SetProperty("UserPromptedToSetCurrentCulture", value); }
        }

        public int? NavigationHistoryPanelWidth
        {
            get { return GetProperty("NavigationHistoryPanelWidth", null) as int?; }
            set { SetProperty("NavigationHistoryPanelWidth", value); }
        }

        public string[] RecentColors
        {
            get { return (string[])GetProperty("RecentColors", new string[]{}); }
            set { SetProperty("RecentColors", value); }
        }
        #endregion

        #region INetworkPropertiesStore methods
        public LocalizedString DefaultParameterIdentifier(ToolParameterName toolParameterName)
        {
            // The identifier is either the full parameter name or only the last sub-name of
            // ParameterName, depending on UseFullParameterNameAsDefaultIdentifier.
            return new LocalizedString(UseFullParameterNameAsDefaultIdentifier ? toolParameterName.ToString() : toolParameterName.ParameterName.LastSubName);
        }

        public INetworkProperties GetNetworkProperties(string networkName, INetworkProperties defaultProperties)
        {
            // The network name is used directly as a key, so it shares the key space with every
            // other setting; a missing value, or a stored value of another type, returns
            // defaultProperties.
            object properties = GetProperty(networkName);
            return (properties != null && properties is INetworkProperties) ? (INetworkProperties)properties : defaultProperties;
        }

        public void SaveNetworkProperties(string networkName, INetworkProperties properties)
        {
            // SetProperty raises PropertyChanged with the network name first, and
            // NetworkPropertiesChanged is raised after it.
            SetProperty(networkName, properties);
            NetworkPropertiesChanged?.Invoke();
        }

        /// <summary>
        /// The network last connected to is the default port.
        /// </summary>
        public string GetLastUsedNetworkName()
        {
            // Returns an empty string when no port has been stored.
            return DefaultComPort;
        }

        public event Action NetworkPropertiesChanged;
        #endregion

        #region Overrides of PropertiesFile
        /// <summary>
        /// The network properties of older versions are read as the current networks' properties.
        /// </summary>
        protected override System.Runtime.Serialization.SerializationBinder GetSerializationBinder()
        {
            return new AppPropLegacySerializationBinder();
        }

        public override void SetProperty(string name, object value)
        {
            // Every setter in this class routes through this override, so PropertyChangedEventArgs
            // carries the storage key rather than the C# property name; setting
            // PreserveDeviceSettings, for example, raises "LastUsedSettingsPreservationOption".
            base.SetProperty(name, value);
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
    }
}
