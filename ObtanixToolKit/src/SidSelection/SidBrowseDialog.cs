namespace Obtanix.ToolKit.SidSelection
{
    using System;
    using Microsoft.Win32;
    using Obtanix.Sid;
    using System.IO;
    using System.Collections.Generic;

    /// <summary>
    /// Lets the user browse for the SID file matching an expected identifier.
    /// </summary>
    public class SidBrowseDialog
    {
        /// <summary>
        /// Gets the ISidDocument of the SID file the user selected.
        /// </summary>
        public ISidDocument SidDocument
        {
            get
            {
                // Each access opens the document again from the chosen path. Before a successful
                // ShowDialog the path is null.
                ISidDocumentProvider sidDocumentProvider = (ISidDocumentProvider)_serviceProvider.GetService(typeof(ISidDocumentProvider));

                return sidDocumentProvider.OpenSidDocument(_sidFilePath);
            }
        }

        /// <summary>
        /// Shows the SID file browse dialog.
        /// <returns>True if the dialog was successfully displayed and 
        /// a SID file was selected, otherwise false.</returns>
        /// </summary>
        public bool ShowDialog()
        {
            return ShowDialog(null);
        }

        /// <summary>
        /// Shows the SID file browse dialog.
        /// <returns>True if the dialog was successfully displayed and 
        /// a SID file was selected, otherwise false.</returns>
        /// </summary>
        public bool ShowDialog(System.Windows.Window window)
        {
            // Browse for document 
            string fileName = _sidIdentifier.AsFilename;
            // Starts in the first remembered directory. An empty list makes the indexer throw.
            _openFileDialog.InitialDirectory = ApplicationProperties.Singleton.SidFileDirectories[0];
            // The filter pattern is the expected file name itself, so only that file is listed.
            _openFileDialog.Filter = "Service Interface Definitions (*.sid)|" + fileName;

            bool? result;
            // Repeats until the chosen file name equals the expected one, ignoring case.
            // Cancelling returns false at any point. After the first pass the initial directory is
            // cleared, so the dialog reopens where the user last browsed.
            do
            {
                _openFileDialog.FileName = fileName;
                result = _openFileDialog.ShowDialog(window);
                if ((result == null) ||
                    ((bool)result == false))
                {
                    return false;
                }

                _openFileDialog.InitialDirectory = string.Empty;
            } 
            while (Path.GetFileName(_openFileDialog.FileName).Equals(fileName, StringComparison.InvariantCultureIgnoreCase) == false);

            _sidFilePath = _openFileDialog.FileName;

            // The list is assigned back so the property setter receives the added directory.
            List<string> directories = ApplicationProperties.Singleton.SidFileDirectories;
            directories.Add(Path.GetDirectoryName(_sidFilePath));
            ApplicationProperties.Singleton.SidFileDirectories = directories;

            return true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SidBrowseDialog"/> class.
        /// </summary>
        /// <param name="sidIdentifier">The expected identifier of the Sid file.</param>
        /// <param name="serviceProvider">Provices needed services.</param>
        public SidBrowseDialog(ApplicationIdentifier sidIdentifier, IServiceProvider serviceProvider)
        {
            _sidIdentifier = sidIdentifier;
            _serviceProvider = serviceProvider;
        }


        #region Fields

        private string _sidFilePath;

        private readonly ApplicationIdentifier _sidIdentifier;
        private readonly IServiceProvider _serviceProvider;

        private OpenFileDialog _openFileDialog = new OpenFileDialog();

        #endregion
    }
}
