/*
 * Backs a dialog for editing an ordered list of folder paths. EditSidFileDirectories builds the
 * view and this model, fills Directories with a copy of the stored SID file directories, and shows
 * the dialog modally. It writes the edited list back only when the dialog returns true. Each
 * editing operation has a matching Can check, and each acts on Directories relative to
 * SelectedDirectory. Add shows one folder browser that is kept for the model's lifetime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Obtanix.ToolKit
{
    internal class FoldersViewModel : DependencyObject
    {
        // Dependency properties
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(FoldersViewModel),
                                        new UIPropertyMetadata(null));
        public static readonly DependencyProperty DescriptionTextProperty =
            DependencyProperty.Register("DescriptionText", typeof(string), typeof(FoldersViewModel),
                                        new UIPropertyMetadata(null));
        public static readonly DependencyProperty DirectoriesProperty =
            DependencyProperty.Register("Directories", typeof(ObservableCollection<string>), typeof(FoldersViewModel),
                                        new UIPropertyMetadata(null));
        public static readonly DependencyProperty SelectedDirectoryProperty =
            DependencyProperty.Register("SelectedDirectory", typeof(string), typeof(FoldersViewModel),
                                        new UIPropertyMetadata(null));
        private readonly Window _parentWindow;
        private readonly IServiceProvider _serviceProvider;
        /// <summary>
        /// A single browser is reused across Add calls, which is why Add resets its start path and
        /// description before each showing.
        /// </summary>
        private FolderBrowserDialog _folderBrowserDialog = new FolderBrowserDialog();
        /// <summary>
        /// Inserted into the browser's description text, e.g. "SID Files".
        /// </summary>
        private string _fileType;

        public FoldersViewModel(Window parentWindow, IServiceProvider serviceProvider, string fileType)
        {
            _parentWindow = parentWindow;
            _serviceProvider = serviceProvider;
            _fileType = fileType;
        }

        /// <summary>
        /// Lets the user edit the SID file directories in a FoldersView; true when they were
        /// saved (OK), false when the user cancelled.
        /// </summary>
        public static bool EditSidFileDirectories(Window owner, IServiceProvider serviceProvider)
        {
            FoldersView view = new FoldersView();
            // The view is the parent window, so the folder browser opened by Add is owned by this
            // dialog.
            FoldersViewModel viewModel = new FoldersViewModel(view, serviceProvider, "SID Files");
            viewModel.Title = "SID File Directories";
            viewModel.DescriptionText = String.Format("Select the folder paths that will be used to store SID Files.  \n\n{0} is always searched first.", ToolKitApplication.SidFileCacheDirectory);
            // A copy, so edits made while the dialog is open leave the stored list untouched if
            // the user cancels.
            viewModel.Directories = new ObservableCollection<string>(ApplicationProperties.Singleton.SidFileDirectories);
            view.DataContext = viewModel;
            view.Owner = owner;

            bool? dialogResult = view.ShowDialog();
            // ShowDialog yields a nullable result; only an explicit true counts as saving, and
            // false or null both cancel.
            if (dialogResult.HasValue && dialogResult.Value)
            {
                // Copied again, so the stored setting does not share the collection the view was
                // bound to.
                ApplicationProperties.Singleton.SidFileDirectories = new List<string>(viewModel.Directories);
                return true;
            }
            return false;
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public string DescriptionText
        {
            get { return (string)GetValue(DescriptionTextProperty); }
            set { SetValue(DescriptionTextProperty, value); }
        }

        public ObservableCollection<string> Directories
        {
            get { return (ObservableCollection<string>)GetValue(DirectoriesProperty); }
            set { SetValue(DirectoriesProperty, value); }
        }

        public string SelectedDirectory
        {
            get { return (string)GetValue(SelectedDirectoryProperty); }
            set { SetValue(SelectedDirectoryProperty, value); }
        }

        public bool CanDelete()
        {
            // At least one entry must remain, which also guarantees that Delete finds an entry at
            // index 0 afterwards.
            return (Directories.Count > 1);
        }

        public void Delete()
        {
            // Remove the selected directory from the list of directories
            Directories.Remove(SelectedDirectory);

            // Select the first directory
            SelectedDirectory = Directories[0];
        }

        public bool CanAdd()
        {
            return true;
        }

        public void Add()
        {
            // Reset on every call so the browser always opens at the default path rather than at
            // the last folder picked.
            _folderBrowserDialog.SelectedPath = ApplicationProperties.DefaultFilePath;
            _folderBrowserDialog.Description = "Select the folder path that will be used to store " + _fileType + ".";
            // ShowDialog here takes a Win32 owner, so the WPF window is wrapped to make the folder
            // browser modal to it.
            if (_folderBrowserDialog.ShowDialog(new WpfUtility.WindowWrapper(_parentWindow)) == DialogResult.OK)
            {
                // Uses case-sensitive string equality; an exact duplicate leaves both the list and
                // the selection unchanged.
                if (Directories.Contains(_folderBrowserDialog.SelectedPath))
                {
                    return;
                }

                Directories.Add(_folderBrowserDialog.SelectedPath);
                SelectedDirectory = _folderBrowserDialog.SelectedPath;
            }
        }
        
        public bool CanMoveUp()
        {
            // IndexOf returns -1 for a path not in the list, which also fails the
            // greater-than-zero test.
            return SelectedDirectory != null && Directories.IndexOf(SelectedDirectory) > 0;
        }

        public void MoveUp()
        {
            int selectedDirectoryIndex = Directories.IndexOf(SelectedDirectory);
            // Move keeps the same string selected; e.g. the entry at index 2 moves to index 1 and
            // stays selected.
            Directories.Move(selectedDirectoryIndex, selectedDirectoryIndex - 1);
        }

        public bool CanMoveDown()
        {
            // With three entries, this holds for indices 0 and 1 but not for the last entry at
            // index 2.
            return SelectedDirectory != null && Directories.IndexOf(SelectedDirectory) < Directories.Count - 1;
        }
        public void MoveDown()
        {
            int selectedDirectoryIndex = Directories.IndexOf(SelectedDirectory);
            Directories.Move(selectedDirectoryIndex, selectedDirectoryIndex + 1);
        }
    }
}
