using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// Creates a sealed tool (.wstool) of the saved tool: the tool file with the SID file of every
    /// SID specification its devices use, found through the program's SID document provider. A
    /// specification whose SID file can't be found stops it, naming the specification.
    /// </summary>
    public static class ToolDeploymentUIController
    {
        public const string Extension = ".wstool";

        public static void Create(IWin32Window owner, ToolDocument toolDocument, IServiceProvider serviceProvider)
        {
            ISidDocumentProvider sidDocumentProvider = serviceProvider.GetService(typeof(ISidDocumentProvider)) as ISidDocumentProvider;
            List<string> missingSpecifications = new List<string>();
            List<string> sidFileNames = FindSidFiles(toolDocument, sidDocumentProvider, missingSpecifications);
            if (missingSpecifications.Count > 0)
            {
                MessageBox.Show(owner, "The sealed tool cannot be created: no SID file was found for " + string.Join(", ", missingSpecifications) + ".",
                    Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.Title = "Create Sealed Tool";
                dialog.Filter = "Sealed Tools (*" + Extension + ")|*" + Extension;
                dialog.InitialDirectory = Path.GetDirectoryName(toolDocument.FileName);
                dialog.FileName = Path.GetFileNameWithoutExtension(toolDocument.FileName) + Extension;
                if (dialog.ShowDialog(owner) != DialogResult.OK)
                {
                    return;
                }
                try
                {
                    Write(dialog.FileName, toolDocument, sidFileNames);
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    MessageBox.Show(owner, "Error creating the sealed tool '" + Path.GetFileName(dialog.FileName) + "':\n\n" + ex.Message,
                        Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// The SID files of the specifications the tool's devices use, in the order the devices are
        /// met; the specifications with none are added to missingSpecifications.
        /// </summary>
        public static List<string> FindSidFiles(ToolDocument toolDocument, ISidDocumentProvider sidDocumentProvider, List<string> missingSpecifications)
        {
            SidFileProperties[] sidFiles = sidDocumentProvider != null ? sidDocumentProvider.GetSidFileProperties() : new SidFileProperties[0];
            IEnumerable<IView> views = toolDocument.OnlineViews.Cast<IView>().Concat(toolDocument.SettingsViews);
            List<string> sidFileNames = new List<string>();
            foreach (string specification in views.SelectMany(view => view.DeviceApplications.Cast<DesignedDeviceApplication>()).Select(device => device.Specification).Distinct())
            {
                SidFileProperties sidFile = sidFiles.FirstOrDefault(properties => properties.Specification == specification);
                if (sidFile == null)
                {
                    missingSpecifications.Add(specification);
                }
                else if (!sidFileNames.Contains(sidFile.FileName))
                {
                    sidFileNames.Add(sidFile.FileName);
                }
            }
            return sidFileNames;
        }

        /// <summary>
        /// Writes the sealed tool of the saved tool file and the SID files, each under its
        /// identifier's file name, the name the sealed tool serves a device's SID by.
        /// </summary>
        public static void Write(string fileName, ToolDocument toolDocument, IEnumerable<string> sidFileNames)
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            try
            {
                using (SealedToolDocument sealedTool = new SealedToolDocument(new FileStream(fileName, FileMode.Create, FileAccess.Write), toolDocument))
                {
                    foreach (string sidFileName in sidFileNames)
                    {
                        string identifierFileName;
                        using (SidDocument sidDocument = new SidDocument(sidFileName))
                        {
                            identifierFileName = Path.Combine(folder, sidDocument.Identifier.AsFilename);
                        }
                        File.Copy(sidFileName, identifierFileName, true);
                        sealedTool.AddSidFileName(identifierFileName);
                    }
                    sealedTool.Save();
                }
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
