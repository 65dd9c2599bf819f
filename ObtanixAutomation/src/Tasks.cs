using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using Obtanix.Can;
using Obtanix.Utility;
using Obtanix.DataAccess;
using Obtanix.Settings;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.SettingsConversion;
using Obtanix.ToolKit;
using Obtanix.ToolKit.SidBuilder;
using Obtanix.ToolKit.SidSelection;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolSpecification;
using Obtanix.Xcp;
using Obtanix.Tcp;

namespace Obtanix.Automation
{
   /// <summary>
   /// Static class that provides methods for all tasks supported by the ToolKit 
   /// Automation libraries.
   /// </summary>
   public static class Tasks
   {
      #region Communication - Serial/Servlink
      /// <summary>
      /// Create a new CAN network on the given adapter.
      /// </summary>
      /// <param name="adapterName">The CAN adapter that should be used for
      /// communications.</param>
      /// <param name="baudRate">The baud rate of the network.</param>
      /// <returns>The new CAN network connection</returns>
      public static CanNetwork CreateCanNetwork(string adapterName, CanBaudRate baudRate)
      {
         return new CanNetwork(adapterName, baudRate, ServiceProvider.Singleton);
      }

      public static SerialNetwork CreateSerialNetwork(string portName, SerialBaudRate baudRate)
      {
         return new SerialNetwork(portName, baudRate, ServiceProvider.Singleton);
      }

      public static IpNetwork CreateIpNetwork()
      {
          return new IpNetwork(ServiceProvider.Singleton);
      }

      #endregion

      #region Deprecated Method - CreateSession

      /// <summary>
      /// Create a new session with a device over a network connection.
      /// </summary>
      /// <param name="networkName">The name of the serial port on which the
      /// target device is connected.
      /// .</param>
      /// <param name="deviceId">The id of the device.  Acquired using GetScanResults.</param>
      /// <param name="sidPath">Sid to use for communication.</param>
      /// <param name="password">Serial security password used to authenticate 
      /// the host.</param>
      /// <param name="securityLevel">Not used.</param>
      /// <returns>Session with a device with which to perform system tasks.</returns>
      [Obsolete("This method is deprecated and will be removed in a future version.")]
      public static Session CreateSession(string networkName, string deviceId, string sidPath,
          string password, int securityLevel)
      {
         // The deviceId argument is not used; the session is opened on the serial port with baud
         // rate auto detection.
         SerialNetwork network = CreateSerialNetwork(networkName, SerialBaudRate.AutoDetection);
         return network.CreateServlinkSession(sidPath, password, securityLevel);
      }

      #endregion

      #region Deprecated Method - LoadSettings

      /// <summary>
      /// Download Settings.ini data to an external device.
      /// </summary>
      /// <param name="filePath">The path to the settings file.</param>
      /// <param name="networkName">The name of the serial port on which the
      ///target device is connected.
      ///.</param>
      /// <param name="deviceId">The id of the device.  Acquired using GetScanResults.</param>
      /// <param name="sidPath">Sid to use for communication.</param>
      /// <param name="strictCompatibility">Whether settings file may contain hidden 
      /// parameters or additional parameters that do not occur in the SID.
      /// If false, and the settings file has one or more unknown parameters
      /// the download will succeed but without the unknown settings values.
      /// Note: in all cases the SID being programmed to the device will only 
      /// contain setting / parameter value pairs that are within all 
      /// the SID's visibility groups.</param>
      /// <param name="password">Serial security password used to authenticate the host.</param>
      /// <param name="securityLevel">Not used.</param>
      [Obsolete("This method is deprecated and will be removed in a future version.")]
      public static void LoadSettings(string filePath, string networkName, string deviceId, string sidPath, bool strictCompatibility, 
          string password, int securityLevel)
      {
         // The session is disposed even when the exception it recorded is rethrown.
         using (Session session = CreateSession(networkName, deviceId, sidPath, password, securityLevel))
         {
            session.LoadSettings(filePath, strictCompatibility);
            // Session methods record failures on Exception instead of throwing, so it must be
            // checked after each call.
            if (session.Exception != null)
            {
               throw session.Exception;
            }
         }
      }
      #endregion

      #region Deprecated Method - SaveSettings

      /// <summary>
      /// Save Settings.ini data from an external device.
      /// </summary>
      /// <param name="filePath">Path used for the new or existing settings
      /// (.ini) file.  If a new file is to be created, specify a path
      /// that includes a valid, empty directory.
      /// If the given file already exists, specify a path that includes
      /// the complete file name.</param>
      /// <param name="networkName">The name of the serial port on which the
      /// target device is connected.
      /// .</param>
      /// <param name="deviceId">The id of the device.  Acquired using GetScanResults.</param>
      /// <param name="sidPath">Sid to use for communication.</param>
      /// <param name="settingsGroupNames">An array of group names,
      /// indicating which groups of settings to save to the file.
      /// To save all settings in the file, specify an empty list (empty group).
      /// groups are defined in the SID file specified with sidPath. 
      /// groups are defined in the SID file.</param>
      /// <param name="password">Serial security password used to authenticate 
      /// the host.</param>
      /// <param name="securityLevel">Not used.</param>
      /// <param name="notes">A string containing configuration notes and/or comments.
      /// No special string processing is done.  Withing comments, users may format
      /// their comments by including escape sequences such as \r\n in the string.
      /// </param>
      [Obsolete("This method is deprecated and will be removed in a future version.")]
      public static void SaveSettings(string filePath, string networkName, string deviceId, string sidPath,
          string[] settingsGroupNames, string password, int securityLevel, string notes)
      {
         using (Session session = CreateSession(networkName, deviceId, sidPath, password, securityLevel))
         {
            session.SaveSettings(filePath, settingsGroupNames, notes);
            if (session.Exception != null)
            {
               throw session.Exception;
            }
         }
      }
      #endregion

      #region Deprecated Method - LoadApplication

      /// <summary>
      /// Download a firmware image (application) to an external device.
      /// </summary>
      /// <param name="filePath">Path to the firmware image (application)
      /// file (.hex).</param>
      /// <param name="networkName">The name of the serial port on which the
      /// target device is connected.</param>
      /// <param name="deviceId">The id of the device.  Acquired using GetScanResults.</param>
      /// <param name="securityPasswordProvider">External object from which to request a new server security 
      /// level password.</param>
      [Obsolete("This method is deprecated and will be removed in a future version.")]
      public static void LoadApplication(string filePath, string networkName, string deviceId, 
         ISecurityPasswordProvider securityPasswordProvider)
      {
         using (SerialNetwork network = CreateSerialNetwork(networkName, SerialBaudRate.AutoDetection))
            network.ProgramDeviceServlink(filePath, securityPasswordProvider, null);                     
      }

      #endregion

      #region Deprecated Method - DeviceSettingsMatch

      /// <summary>
      /// Verify that a Settings.ini (settings file) file matches the settings on a given device.
      /// </summary>
      /// <param name="filePath">Path to the settings file (.ini) whose contents
      /// are to be compared to the settings on the target device.</param>
      /// <param name="networkName">The name of the serial port on which the
      ///target device is connected.
      ///.</param>
      /// <param name="deviceId">The id of the device.  Acquired using GetScanResults.</param>
      /// <param name="sidPath">Sid to use for communication.</param>
      /// <param name="settingsGroupNames">An array of group names,
      /// indicating which groups of settings to compare with the settings
      /// file.  To compare all settings in the file, specify an empty list 
      /// (empty group).</param>
      /// <param name="password">Serial security password used to authenticate 
      /// the host.</param>
      /// <param name="securityLevel">Not used.</param>
      [Obsolete("This method is deprecated and will be removed in a future version.")]
      public static bool DeviceSettingsMatch(string filePath, string networkName, string deviceId, string sidPath,
          string[] settingsGroupNames, string password, int securityLevel)
      {
         // The session is created outside the using block, so a failure inside CreateSession
         // leaves nothing to dispose.
         Session session = CreateSession(networkName, deviceId, sidPath, password, securityLevel);
         using (session)
         {
            bool matched = session.DeviceSettingsMatch(filePath, settingsGroupNames);
            if (session.Exception != null)
            {
               throw session.Exception;
            }
            // The return value is meaningful only when no exception was recorded on the session.
            return matched;
         }        
      }
     
      #endregion

      #region Deprecated Method - CreateToolSpecification
      /// <summary>
      /// Creates ToolKit Specification from tool file.
      /// </summary>
      /// <param name="toolPath">Path to the tool file.</param>
      /// <returns>Xml representation of a ToolSpecification.</returns>
      [Obsolete("This method is deprecated and will be removed in a future version.")]
      public static XmlDocument CreateToolSpecification(string toolPath)
      {
         // The file stream is handed to the generator and is not disposed here.
         Stream stream = new FileStream(toolPath, FileMode.Open, FileAccess.Read);
         ToolSpecificationGenerator generator = new ToolSpecificationGenerator(stream, toolPath);
         generator.Generate();

         return generator.ToolSpecification;
      }
      #endregion

      #region BuildSid
      /// <summary>
      /// Build a sid using the given project file and object file.
      /// </summary>
      /// <param name="projectFilePath">The path and filename of the project file.</param>
      /// <param name="objectFilePath">The path and ifilename of the object file.</param>
      /// <param name="saveProjectChanges">If true save any changes that were
      /// made during SID generation but before SID file creation.
      /// Throw an exception if it creation of a SID resulted in changes that should be 
      /// saved and the flag is false.
      /// Do not make a any changes of this type unless the flag is true,
      /// throw an exception in this case.</param>
      /// <returns>A collection of parameters with invalid text.</returns>
      /// <exception cref="Exception">Thrown if various errors occur. 
      /// inner exceptions may be FileNotFoundException, EventDescriptorException, 
      /// XmlException and others. check the message on an caught exception of
      /// this type for specific information about the cause of the exception.</exception>
      public static ICollection<string> BuildSid(string projectFilePath, string objectFilePath,
         bool saveProjectChanges)
      {
         // Filled by SidProjectDocument.Create with text problems that do not stop the build;
         // these are returned to the caller.
         List<string> errorList = new List<string>();
         try
         {
            SidProjectDocument sidProjectDocument =
               SidProjectDocument.Create(projectFilePath, objectFilePath, errorList);

            // Project changes are checked before writing, so a SID is never built from unsaved
            // project changes unless the caller allowed saving.
            if (sidProjectDocument.HasChanged)
            {
               if (saveProjectChanges)
               {
                  sidProjectDocument.Save();
               }
               else
               {
                  throw new Exception("The object file caused changes to the SID project "
                     + "that need to be reviewed and saved before a SID is built.  Open and "
                          + "save the project manually.");
               }
            }

            sidProjectDocument.WriteToSidFile();
            return errorList.AsReadOnly();
         }
         catch (Exception e)
         {
            // Every failure, including the unsaved changes case above, is wrapped with both file
            // paths, and the original exception is kept as the inner exception.
            throw new Exception(String.Format(
                  "Failed to create SID using projectFile={0}; objectFile={1}.  {2}",
                  projectFilePath, objectFilePath, e.Message), e);
         }
      }
      #endregion

      #region Create and Use a SettingsFile

      /// <summary>
      /// Creates an Settings file that matches the SID.
      /// </summary>
      /// <param name="sidSpecification">SID version specification string.</param>
      /// <param name="sidFilePath">The path to the SID file or Tool(wstool).</param>
      /// <returns>Settings that can be manipulated or used to create an AddressValuePair 
      /// map.</returns>
      /// <exception cref="ArgumentException">No SID found that supports the given SID version 
      /// specification string</exception>
      public static Settings CreateSettings(string sidSpecification, string sidFilePath)
      {
          // An empty group array gives an empty group list to the new settings file.
          return CreateSettings(sidSpecification, sidFilePath, new string[0]);
      }

      /// <summary>
      /// Creates an Settings file that matches the SID and contains the given settings group.
      /// </summary>
      /// <param name="sidSpecification">SID version specification string.</param>
      /// <param name="sidFilePath">The path to the SID file or Tool(wstool).</param>
      /// <param name="settingsGroupNames">Groups of settings to be included
      /// in the created file.</param>
      /// <returns>Settings that can be manipulated or used to create an AddressValuePair 
      /// map.</returns>
      /// <exception cref="ArgumentException">No SID found that supports the given SID version 
      /// specification string</exception>
      public static Settings CreateSettings(string sidSpecification, string sidFilePath, 
         string[] settingsGroupNames)
      {
         ISidDocumentProvider sidDocumentProvider = GetSidDocumentProvider(sidFilePath);

         // Only the first compatible SID document is used when several match.
         List<ISidDocument> sidDocuments = sidDocumentProvider.GetFirstCompatibleSidDocuments(
            new string[] { sidSpecification });

         if (sidDocuments == null || sidDocuments.Count == 0)
            throw new ArgumentException("No SID files that support the SID specification found");

         List<GroupDescriptor> groupDescriptors = new List<GroupDescriptor>();

         // Group names are matched by exact, case-sensitive name; unknown names are skipped
         // silently, and a name matched twice adds its group twice.
         foreach (String groupName in settingsGroupNames)
         foreach (GroupDescriptor groupDescriptor in sidDocuments[0].GroupDescriptors.Values)
           if(groupDescriptor.Name.Equals(groupName))
            {
               groupDescriptors.Add(groupDescriptor);
                  break;
            }

         return new Settings(sidDocuments[0], groupDescriptors);
      }

      /// <summary>
      /// Returns true if the given settings file is based on the given SID.
      /// </summary>
      /// <param name="settingsFilePath">Path to the settings file.</param>
      /// <param name="sidFilePath">Path to the SID file.</param>
      public static bool IsSettingsBasedOnSID(string settingsFilePath, string sidFilePath)
      {
         try
         {
            // A file counts as based on the SID only if it opens; any read, version or
            // compatibility failure returns false. The opened object is not disposed, so its tray
            // icon stays.
            new Settings(settingsFilePath, new SidDocument(sidFilePath));
            return true;
         }
         catch (Exception ex)
         {
            Trace.WriteLine("AreCompatible error: " + ex.Message);
            return false;
         }
      }

      /// <summary>
      /// Load the contents of the given Settings (settings).ini file into an   
      /// eg Settings object.
      /// </summary>
      /// <param name="settingsFilePath">Path to the settings file.</param>
      /// <param name="sidFilePath">Path to the SID file.</param>
      /// <returns>Settings object containing the loaded settings.</returns>
      public static Settings OpenSettings(string settingsFilePath, string sidFilePath)
      {
         return new Settings(settingsFilePath, new SidDocument(sidFilePath));
      }

      #endregion

      /// <summary>
      /// Start the trace log using the given file path. This will log all trace
      /// messages to a file similar to the trace log panel in ToolKit.
      /// </summary>
      /// <param name="fullLogFileName">The full file name to use for the log file.</param>
      /// <exception cref="Exception">Thrown if the log exists and is in use or there was an error 
      /// creating the log. This automation instance will not write to the log.</exception>
      public static void StartTraceLog(string fullLogFileName)
      {
         try
         {
            // FileMode.Create truncates an existing log; FileShare.Read allows others to read it
            // while it is written.
            FileStream s = new FileStream(fullLogFileName, FileMode.Create, FileAccess.Write, 
               FileShare.Read);
            // The listener is added for the whole process, so every later trace message from any
            // component is written to this file.
            Trace.Listeners.Add(new ToolKitDiagnosticTraceListner(s));
         }
         catch (IOException)
         {
            throw new Exception("The trace log is already in use or there was an error creating the log. "
               + "This automation instance will not write to the log.");
         }

         // Flushing after every write keeps the log complete if the process ends without closing
         // the listener.
         Trace.AutoFlush = true;
      }
      #region SID and Settings Helper Methods

      private static ISidDocumentProvider GetSidDocumentProvider(string sidFilePath)
      {
         // The extension check is case-sensitive, so ".WSTOOL" is treated as a SID file path.
         if (Path.HasExtension(sidFilePath) && 
            Path.GetExtension(sidFilePath).Equals(".wstool"))
         {
            if(File.Exists(sidFilePath) == false)
               throw new ArgumentException("Invalid file path");

            // The tool file name without its extension is passed as the second argument to Open.
            return SealedToolDocument.Open(sidFilePath, Path.GetFileNameWithoutExtension(sidFilePath));
         }

         // Every other path is used as a single SID file.
         return new SidFileStore(null, new string[] { sidFilePath });
      }

      #endregion
   }
}
