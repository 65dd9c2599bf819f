using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using Obtanix.Sid;

namespace Obtanix.ToolKit.SidSelection
{
    /// <summary>
    /// Business logic for the SidSpecSelectorView.
    /// </summary>
    internal class SidSpecSelectorViewModel : DependencyObject
    {
        private readonly ISidDocumentProvider _sidProvider;
        private readonly IServiceProvider _serviceProvider;
        private readonly Window _owner;
        private readonly BackgroundWorker _backgroundWorker = new BackgroundWorker();
        private readonly ObservableCollection<SidFileProperties> _sidProperties = new ObservableCollection<SidFileProperties>();
        private bool _reloadPending;

        /// <summary>
        /// Initializes a new instance of the <see cref="SidSpecSelectorViewModel"/> class.
        /// </summary>
        /// <param name="serviceProvider">The service provider.</param>
        /// <param name="owner">The window that owns this one.</param>
        public SidSpecSelectorViewModel(IServiceProvider serviceProvider, Window owner)
        {
            _serviceProvider = serviceProvider;
            // The service provider must supply an ISidDocumentProvider. A null result here fails
            // on the first load.
            _sidProvider = (ISidDocumentProvider)_serviceProvider.GetService(typeof(ISidDocumentProvider));
            _owner = owner;
            // The handlers are attached before PopulateListView starts the worker.
            _backgroundWorker.DoWork += new DoWorkEventHandler(BackgroundGetSidFileProperties);
            _backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(UpdatePropertiesList);

            // Loading runs in the background, so PropertiesList is still empty when the
            // constructor returns.
            PopulateListView();
        }

        /// <summary>
        /// Register the CurrentSelectionProperty as a dependency property.
        /// </summary>
        public static readonly DependencyProperty CurrentSelectionProperty =
             DependencyProperty.Register
            (
                "CurrentSelection",
                typeof(SidFileProperties),
                typeof(SidSpecSelectorViewModel),
                new UIPropertyMetadata(null)
            );

        /// <summary>
        /// Register the MessageProperty as a dependency property.
        /// </summary>
        public static readonly DependencyProperty MessageProperty =
             DependencyProperty.Register
            (
                "Message",
                typeof(string),
                typeof(SidSpecSelectorViewModel),
                new UIPropertyMetadata("Select an application Service Interface Definition (SID) to associate with your tool.")
            );

        /// <summary>
        /// Gets or sets the current selection.
        /// </summary>
        public SidFileProperties CurrentSelection
        {
            get
            {
                return (SidFileProperties)this.GetValue(CurrentSelectionProperty);
            }
            set
            {
                this.SetValue(CurrentSelectionProperty, value);
            }
        }

        /// <summary>
        /// Gets the list of SID file properties.
        /// </summary>
        public ObservableCollection<SidFileProperties> PropertiesList
        {
            get
            {
                return _sidProperties;
            }
        }

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        public string Message
        {
            get
            {
                return (string)this.GetValue(MessageProperty);
            }
            set
            {
                this.SetValue(MessageProperty, value);
            }
        }

        /// <summary>
        /// Gets a sid document.
        /// </summary>
        public ISidDocument SidDocument
        {
            get
            {
                if (this.CurrentSelection == null)
                {
                    return null;
                }
                try
                {
                    // Each read opens the file again. Errors are traced and then passed on to the
                    // caller.
                    return _sidProvider.OpenSidDocument(this.CurrentSelection.FileName);
                }
                catch (Exception e)
                {
                    Trace.WriteLine("SidSpecSelectorView:  Sid Creation Error" + "\n" + e.ToString());
                    throw e;
                }
            }
        }

        /// <summary>
        /// Determines whether the user can browse for sid files.
        /// </summary>
        /// <returns>True if the user can browse for sid files.</returns>
        public bool CanBrowse()
        {
            return true;
        }

        /// <summary>
        /// Display the FolderView and adds folders to the list box.
        /// </summary>
        public void Browse()
        {
            FoldersView view = new FoldersView();
            FoldersViewModel viewModel = new FoldersViewModel(view, _serviceProvider, "SID Files");
            viewModel.Title = "SID File Directories";
            viewModel.DescriptionText = String.Format("Select the folder paths that will be used to store SID Files.  \n\n{0} is always searched first.", ToolKitApplication.SidFileCacheDirectory);
            viewModel.Directories = new ObservableCollection<string>(ApplicationProperties.Singleton.SidFileDirectories);
            view.DataContext = viewModel;
            view.Owner = _owner;

            bool? dialogResult = view.ShowDialog();

            // The directories are saved and the list reloaded only on a true result. Cancelling
            // leaves the settings unchanged.
            if (dialogResult.HasValue && dialogResult.Value)
            {
                ApplicationProperties.Singleton.SidFileDirectories = new List<string>(viewModel.Directories);
                PopulateListView();
            }
        }

        /// <summary>
        /// Update the present listview control.
        /// </summary>
        private void PopulateListView()
        {
            Cursor preCursor = System.Windows.Forms.Cursors.WaitCursor;

            // BackgroundWorker throws if a previous load is still running, so the reload is
            // deferred until that load has completed.
            if (_backgroundWorker.IsBusy)
            {
                _reloadPending = true;
                return;
            }

            // The list is cleared on the calling thread before the worker starts.
            _sidProperties.Clear();
            _backgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Checks the database for any duplicate entries to be added.
        /// </summary>
        /// <param name="item">ISidSpecificaion.GetSpecification() result</param>
        /// <returns>Bool indicating whether there is already an item with the same specification.</returns>
        private bool CheckForDuplicateSpecification(string item)
        {
            foreach (SidFileProperties prop in _sidProperties)
            {
                // Uniqueness is judged by the Specification string. Of several files with the same
                // specification, only the first in the provider's order is kept.
                if (prop.Specification.Equals(item))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Callback for when the worker has finished retrieving the file properties.
        /// </summary>
        /// <param name="sender">The worker thread.</param>
        /// <param name="e">The forwarded result from the working thread.</param>
        private void UpdatePropertiesList(object sender, RunWorkerCompletedEventArgs e)
        {
            if (_reloadPending)
            {
                _reloadPending = false;
                PopulateListView();
                return;
            }

            if (e.Error != null)
            {
                Trace.WriteLine("SidSpecSelectorView:  Sid Load Error" + "\n" + e.Error.ToString());
            }
            SidFileProperties[] properties = e.Error == null ? e.Result as SidFileProperties[] : null;

            // A null result, or a result that is not an array, adds nothing.
            if (properties != null)
            {
                // The completion handler runs on the thread that started the worker. That is why
                // it may change the collection and the dependency properties.
                foreach (SidFileProperties prop in properties)
                {
                    //we want to make sure the specifications are unique, so we will only 
                    //add a newly formed list of sid file properties if the sid document
                    //contained in the sid file does not have the same sid document specification.
                    if (!CheckForDuplicateSpecification(prop.Specification))
                    {
                        this.PropertiesList.Add(prop);
                    }
                }
            }
            Cursor postCursor = System.Windows.Forms.Cursors.Default;

            //if there are any list items, select the first item by default
            if (this.PropertiesList.Count > 0)
            {
                // With an empty list, the current selection is left as it was.
                this.CurrentSelection = this.PropertiesList[0];
            }
        }

        /// <summary>
        /// For getting the list of SIDs from the background thread.
        /// </summary>
        /// <param name="sender">The current background worker.</param>
        /// <param name="e">Holds the result of the background thread.</param>
        private void BackgroundGetSidFileProperties(object sender, DoWorkEventArgs e)
        {
            // This runs on a pool thread, so it must not touch the collection or the dependency
            // properties. The result reaches UpdatePropertiesList through e.Result.
            e.Result = _sidProvider.GetSidFileProperties();
        }
    }
}
