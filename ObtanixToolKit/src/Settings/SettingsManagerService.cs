/*
 * Coordinates how settings files (.wset) are opened, created, compared and shown in editor
 * windows. Open windows are found through the application's WindowsManagerService enumerator, and
 * each operation either reuses a matching DesignedEditorForm or SettingsEditorForm or creates,
 * registers and shows a new one. Editor choice depends on the ToolDocument given through the
 * write-only property: with it, a designed settings view matching the file's SID specification can
 * be chosen, and without it or without any usable view the generic SettingsEditorForm is used.
 * Longer operations bracket their work with the user-interaction Wait and StopWaiting calls,
 * putting StopWaiting in finally blocks so early returns and exceptions still end the busy state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using IWin32Window = System.Windows.Forms.IWin32Window;
using Obtanix.Settings;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Design;
using Obtanix.ToolKit.Properties;
using Obtanix.ToolKit.SidSelection;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Wizard;

namespace Obtanix.ToolKit.Settings
{
    public class SettingsManagerService
    {
        /// <summary>
        /// Filter string for the open-file dialog, in the "description|pattern" form that file
        /// dialogs expect; it is public and static, so any code can change it for every later
        /// dialog.
        /// </summary>
        public static string SettingsFileFilter = "Settings Files (*.wset)| *.wset";
        /// <summary>
        /// Stays null until the ToolDocument property is set; while null, no designed editor can be
        /// created, strict SID files are refused, and CreateSettingsEditor falls back to the
        /// generic editor.
        /// </summary>
        private ToolDocument _toolDocument;        
        private readonly IHostSurfaceManagerProvider _hostSurfaceManagerProvider;
        private readonly IUserInteraction _userInteraction;
        private readonly IServiceProvider _serviceProvider;

        public SettingsManagerService(IHostSurfaceManagerProvider hostSurfaceManagerProvider, IUserInteraction userInteraction, IServiceProvider serviceProvider)
        {
            _hostSurfaceManagerProvider = hostSurfaceManagerProvider;            
            _userInteraction = userInteraction;
            _serviceProvider = serviceProvider;
        }

        /// <summary>
        /// Set the tool document.
        /// </summary>
        public ToolDocument ToolDocument
        {
            set { _toolDocument = value; }
        }

        private WindowsManagerService GetWindowsManagerService()
        {
            // The service is fetched from the application singleton on each call rather than being
            // kept in a field, so every method sees the current window list.
            return (WindowsManagerService)ToolKitApplication.Singleton.GetService(typeof(WindowsManagerService));
        }

        /// <summary>
        /// Saves designed editors that are open.
        /// </summary>
        public void SaveDesignedEditors()
        {
            IEnumerator<Form> windowsEnumerator = GetWindowsManagerService().WindowsEnumerator;
            while(windowsEnumerator.MoveNext())
            {
                // Only designed editors are saved here; generic SettingsEditorForm windows in the
                // same list are passed over.
                if (windowsEnumerator.Current is DesignedEditorForm)
                {
                    ((DesignedEditorForm)windowsEnumerator.Current).SaveDesign();
                }
            }
        }

        /// <summary>
        /// Closes all designed settings editors that are open.
        /// </summary>
        public bool CloseSettingsEditors(bool includeGenericEditor)
        {
            // Matches are gathered first and closed in a second pass, so no form is closed while
            // the window enumerator is still being advanced.
            List<Form> closeForms = new List<Form>();
            IEnumerator<Form> windowsEnumerator = GetWindowsManagerService().WindowsEnumerator;
            while (windowsEnumerator.MoveNext())
            {
                // Designed editors always match; generic editors match only when
                // includeGenericEditor is true.
                if (windowsEnumerator.Current is DesignedEditorForm ||
                    (windowsEnumerator.Current is SettingsEditorForm && includeGenericEditor != false))
                {
                    closeForms.Add(windowsEnumerator.Current);
                }
            }

            foreach (Form settingsEditorForm in closeForms)
            {
                // Closing stops at the first form the window manager refuses to close. Forms
                // earlier in the list are already closed and later ones stay open, and false tells
                // the caller the close was not completed.
                if(!GetWindowsManagerService().CloseForm(settingsEditorForm))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Closes the editor for the settings view if there is one.
        /// </summary>
        /// <param name="settingsView"></param>
        public void CloseSettingsEditor(SettingsView settingsView)
        {
            IEnumerator<Form> windowsEnumerator = GetWindowsManagerService().WindowsEnumerator;
            while (windowsEnumerator.MoveNext())
            {
                // Views are compared by reference, so only an editor built for this same
                // SettingsView instance matches.
                if ((windowsEnumerator.Current is DesignedEditorForm) && 
                    (((DesignedEditorForm)windowsEnumerator.Current).SettingsView == settingsView))
                {
                    // Only the first matching designed editor is closed, directly through
                    // Form.Close rather than the window manager's CloseForm.
                    windowsEnumerator.Current.Close();
                    break;
                }
            }
        }

        /// <summary>
        /// Creates a settings editor form for the supplied settings file.
        /// </summary>
        /// <returns></returns>
        public Form CreateSettingsEditor(IWin32Window owner, SettingsFile settingsFile)
        {
            // Without a tool document no settings view can be chosen, so control goes straight to
            // the generic editor below.
            if (_toolDocument != null)
            {
                SettingsView settingsView = SelectSettingsView(owner, settingsFile);
                // A null view, which occurs when no view is usable or the selection dialog yields
                // none, also leads to the generic editor, so this method never returns null.
                if (settingsView != null)
                {
                    DesignedEditorForm designedEditorForm = CreateNewSettingsEditor(settingsView, false);
                    // The editor is created and shown in run mode first, then the file is loaded
                    // into it.
                    designedEditorForm.OpenFile(settingsFile);
                    return designedEditorForm;
                }
            }

            return CreateGenericSettingsEditor(settingsFile);
        }

        public bool ValidSettingsEditorExists(ISidDocument sidDocument)
        {
            // A SID that does not demand strict specification compatibility can always be edited,
            // since the generic editor is acceptable for it.
            if(!sidDocument.StrictSpecificationCompatibility)
            {
                return true;
            }

            // A strict SID needs a designed editor, which cannot exist without a tool document.
            if (_toolDocument == null)
            {
                return false;
            }
            return _toolDocument.ContainsCompatibleSettingsEditor(sidDocument.Specification);
        }

        public bool ValidSettingsEditorExists(SettingsFile settingsFile)
        {
            // Same rule as the overload above, applied to a settings file's own flag and SID
            // specification.
            if (!settingsFile.StrictSpecificationCompatibility)
            {
                return true;
            }

            if (_toolDocument == null)
            {
                return false;
            }
            return _toolDocument.ContainsCompatibleSettingsEditor(settingsFile.SidSpecification);
        }

        /// <summary>
        /// Selects a settings view that is made to match the supplied settings file.
        /// 
        /// If there are multiple settings views that match the view a dialog is 
        /// brought up for the user to pick a specific one.
        /// 
        /// If there are not matching settings views that are compatible then another
        /// dialog is shown to the user to select among the ones that are not exact 
        /// matches.
        /// </summary>
        private SettingsView SelectSettingsView(IWin32Window owner, SettingsFile settingsFile)
        {
            List<SettingsView> settingsViews = new List<SettingsView>();
            List<SettingsView> compatibleSettingsViews = new List<SettingsView>();
            // Two lists are built in one pass: views with at least one non-empty page, and views
            // whose specification equals the file's. A view can land in both, or in the second
            // even when all its pages are empty.
            foreach (SettingsView settingsView in _toolDocument.SettingsViews)
            {
                if (IsValidEditor(settingsView))
                {
                    settingsViews.Add(settingsView);
                }
                if(settingsView.Specification.Equals(settingsFile.SidSpecification))
                {
                    compatibleSettingsViews.Add(settingsView);
                }
            }
            // Example: with three views where only one has the file's specification, that view is
            // returned without asking the user.
            if (compatibleSettingsViews.Count == 1)
            {
                return compatibleSettingsViews[0];
            }

            // With two or more exact matches, the user picks among them, and whatever the dialog
            // reports as selected is returned, possibly null.
            if (compatibleSettingsViews.Count > 1)
            {
                using (EditorSelectionMessageBox editorSelectionMessageBox = new EditorSelectionMessageBox(compatibleSettingsViews))
                {
                    editorSelectionMessageBox.ShowDialog(owner);
                    return editorSelectionMessageBox.SelectedEditor;
                }
            }

            // With no exact match, every view that has content is offered instead, along with a
            // description of the file so the user knows what it is for.
            if (settingsViews.Count > 0)
            {
                string description = settingsFile.ApplicationDescription;
                // Falls back to the SID identifier's text when the file carries no application
                // description.
                if (String.IsNullOrEmpty(description))
                {
                    description = settingsFile.SidIdentifier.ToString();
                }
                using (EditorSelectionMessageBox editorSelectionMessageBox = new EditorSelectionMessageBox(settingsViews, description))
                {
                    editorSelectionMessageBox.ShowDialog(owner);
                    return editorSelectionMessageBox.SelectedEditor;
                }
            }
            return null;
        }

        private bool IsValidEditor(SettingsView settingsView)
        {
            // A view counts as usable as soon as one page is not empty; a view with no pages, or
            // with only empty pages, gives false.
            foreach (Page page in settingsView.Pages)
            {
                if (!page.IsEmpty)
                {
                    return true;
                }
            }
            return false;
        }

        private SettingsEditorForm CreateGenericSettingsEditor(SettingsFile file)
        {
            SettingsEditorForm settingsEditorForm = new SettingsEditorForm(file);
            // The form is registered with the window manager before being shown, so
            // FindSettingsEditor and the close methods can later see it in the window enumerator.
            GetWindowsManagerService().AddForm(settingsEditorForm);
            settingsEditorForm.Show();
            settingsEditorForm.Activate();
            return settingsEditorForm;
        }

        /// <summary>
        /// Finds the settings editor form for the supplied settings file.
        /// 
        /// If the settings file is already open then it is brought into focus.
        /// 
        /// If it is not already open then a new editor is brought up.
        /// 
        /// If no editor is available at all, then a generic settings file is displayed to the 
        /// user.
        /// </summary>
        /// <returns></returns>
        public Form FindSettingsEditor(IWin32Window owner, SettingsFile file)
        {
            IEnumerator<Form> windowsEnumerator = GetWindowsManagerService().WindowsEnumerator;
            while (windowsEnumerator.MoveNext())
            {
                if (windowsEnumerator.Current is SettingsEditorForm)
                {
                    // Generic editors are matched by file path, so a second request for the same
                    // file returns the open window instead of opening it twice.
                    if (file.FilePath.Equals(((SettingsEditorForm)windowsEnumerator.Current).FilePath))
                    {
                        return windowsEnumerator.Current;
                    }
                }
                else if (windowsEnumerator.Current is DesignedEditorForm)
                {
                    DesignedEditorForm designedEditorForm = (DesignedEditorForm)windowsEnumerator.Current;
                    // Designed editors with no file name, such as one showing a new file created
                    // from SID defaults, are skipped.
                    if (designedEditorForm.FileName != null &&
                        designedEditorForm.FileName.Equals(file.FilePath))
                    {
                        return designedEditorForm;
                    }
                }
            }

            // Reaching this point means no open editor shows the file. A new one is created only
            // when designed views exist; otherwise null leaves the caller to create a generic
            // editor.
            if (_toolDocument != null && _toolDocument.SettingsViews.Count > 0)
            {
                return CreateSettingsEditor(owner, file);
            }
            else
            {
                return null;
            }

        }

        /// <summary>
        /// Creates a settings editor form for the supplied settings view.
        /// 
        /// The returned form is an instance of the DesignedEditorForm.
        /// </summary>
        /// <returns></returns>
        public DesignedEditorForm CreateNewSettingsEditor(SettingsView settingsView, bool openInDesignMode)
        {
            IEnumerator<Form> windowsEnumerator = GetWindowsManagerService().WindowsEnumerator;
            

            // Every designed editor gets the current tool document and service provider; the form
            // is registered before its mode is set and it is shown.
            DesignedEditorForm designedEditorForm = new DesignedEditorForm(_toolDocument, settingsView, _serviceProvider);
            GetWindowsManagerService().AddForm(designedEditorForm);
            if (openInDesignMode)
            {
                // Design mode needs the host surface manager from the provider, while run mode
                // needs nothing extra.
                designedEditorForm.GoToDesignMode(_hostSurfaceManagerProvider.HostSurfaceManager);
            }
            else
            {
                designedEditorForm.GoToRunMode();
            }
            designedEditorForm.Show();
            designedEditorForm.Activate();
            return designedEditorForm;
        }

        /// <summary>
        /// Moves a designated DesignedEditorForm into design mode.
        /// 
        /// If there does not exist a designed form for the settings view then one
        /// is created and put into design mode.
        /// </summary>
        public void DesignSettingsEditor(SettingsView settingsView)
        {
            // An existing editor for this view is only activated; its mode is not changed here,
            // and a new editor is created in design mode only when none is open.
            IEnumerator<Form> windowsEnumerator = GetWindowsManagerService().WindowsEnumerator;
            while (windowsEnumerator.MoveNext())
            {
                if (windowsEnumerator.Current is DesignedEditorForm)
                {
                    if(((DesignedEditorForm)windowsEnumerator.Current).SettingsView == settingsView)
                    {
                        windowsEnumerator.Current.Activate();
                        return;
                    }
                }
            }
            CreateNewSettingsEditor(settingsView, true);
        }

        /// <summary>
        /// Moves the designated DesignedEditorForm into design mode and selects the supplied page.
        /// 
        /// If there does not exist a designed form for the settings view then one
        /// is created and put into design mode.
        /// </summary>
        public void DesignSettingsEditor(SettingsView settingsView, Page page)
        {
            IEnumerator<Form> windowsEnumerator = GetWindowsManagerService().WindowsEnumerator;
            while (windowsEnumerator.MoveNext())
            {
                if (windowsEnumerator.Current is DesignedEditorForm)
                {
                    if (((DesignedEditorForm)windowsEnumerator.Current).SettingsView == settingsView)
                    {
                        // The existing form is activated before its page is changed, and a newly
                        // created one is sent to the page after it opens in design mode.
                        windowsEnumerator.Current.Activate();
                        ((DesignedEditorForm)windowsEnumerator.Current).GoToPage(page);
                        return;
                    }
                }
            }
            CreateNewSettingsEditor(settingsView, true).GoToPage(page);
        }

        /// <summary>
        /// Prompts the user with a dialog to select a settings file.
        /// </summary>
        /// <returns></returns>
        public string PromptForSettingsFile(IWin32Window owner)
        {
            // The dialog starts in the last directory used and is disposed by the using block
            // below.
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.InitialDirectory = ApplicationProperties.Singleton.SettingsFileDirectory;
            dialog.Title = "Open Settings File";
            dialog.Filter = SettingsFileFilter;

            using (dialog)
            {
                // Only Cancel returns null; any other result is taken as a chosen file.
                if (dialog.ShowDialog(owner) == DialogResult.Cancel)
                {
                    return null;
                }
                // The chosen file's directory is saved so the next prompt opens there.
                ApplicationProperties.Singleton.SettingsFileDirectory = System.IO.Path.GetDirectoryName(dialog.FileName);
                return dialog.FileName;
            }
        }

        public SettingsFile OpenSettingsFile(IWin32Window owner, string fileName)
        {
            try
            {
                // The finally block pairs this Wait with StopWaiting on every path, including the
                // early returns and the catch.
                _userInteraction.Wait();
                Obtanix.Settings.SettingsFile settingsFile = new Obtanix.Settings.SettingsFile(fileName);
                // Any version other than 1 is read directly. Version 1 is converted with its SID
                // document only if IsSupportedVersion accepts it, and otherwise it is refused as
                // an unsupported format.
                if (settingsFile.Version != 1)
                {
                    settingsFile.Read();
                }
                else if (Obtanix.Settings.SettingsFile.IsSupportedVersion(settingsFile.Version))
                {
                    // The user is told before the SID lookup starts, because the lookup may open a
                    // dialog of its own.
                    _userInteraction.InformUser(string.Empty, "The file: " + Path.GetFileName(settingsFile.FilePath) + " needs to be converted. In order to convert, the tool will search for the proper SID file.");
                    ISidDocument sidDocument = GetSidFile(owner, settingsFile.SidIdentifier);
                    // A missing SID document aborts the conversion and returns null, the same
                    // result as any other failure here.
                    if (sidDocument == null)
                    {
                        return null;
                    }
                    settingsFile.Read(sidDocument);
                }
                else
                {
                    _userInteraction.InformUser(string.Empty, "Unable to open file. Unsupported file format.");
                    return null;
                }
                return settingsFile;
            }
            catch(Exception exception)
            {
                // Every exception during loading ends as a traced message, a notice to the user
                // and a null result, so callers only need to check for null.
                Trace.WriteLine(exception.ToString());
                _userInteraction.InformUser(string.Empty, "Error reading the settings file: " + fileName + ". The file may not be a valid settings file.\n\nPlease see the diagnostics log for more information.");
                return null;
            }
            finally
            {
                _userInteraction.StopWaiting();
            }            
        }

        private ISidDocument GetSidFile(IWin32Window owner, ApplicationIdentifier sidIdentifier)
        {

            // The provider is fetched from the service provider on each call and cast directly.
            ISidDocumentProvider sidDocumentProvider = (ISidDocumentProvider)_serviceProvider.GetService(typeof(ISidDocumentProvider));
            ISidDocument sidDocument = sidDocumentProvider.GetSidDocument(sidIdentifier);
            // When this provider is the only source of SID files, nothing else can be searched, so
            // the user is told and null is returned without showing the search dialog.
            if ((sidDocument == null) && (sidDocumentProvider.IsOneAndOnlySidProvider))
            {
                _userInteraction.InformUser(string.Empty, "The proper SID file could not be found.");
                return null;
            }
            else if (sidDocument == null)
            {
                SidNotFoundView SidFileNotFoundView = new SidNotFoundView();
                WindowInteropHelper wiHelper = new WindowInteropHelper(SidFileNotFoundView);
                // WindowInteropHelper makes the WinForms owner window the owner of this WPF
                // dialog, so the dialog stays above it.
                wiHelper.Owner = owner.Handle;

                // The view's SetDialogResult method is handed to the view model so it can set the
                // dialog's result.
                SidNotFoundViewModel viewmodel = new SidNotFoundViewModel(sidIdentifier, SidFileNotFoundView, _serviceProvider, SidFileNotFoundView.SetDialogResult);

                SidFileNotFoundView.DataContext = viewmodel;
                // ShowDialog returns a nullable bool, and only an explicit true takes the view
                // model's document; any other result returns null.
                if (SidFileNotFoundView.ShowDialog() == true)
                {
                    sidDocument = viewmodel.SidDocument;
                }
            }

            return sidDocument;
        }

        /// <summary>
        /// Starts the reassociate file wizard.  Used to change the SID file association for a particular settings file. 
        /// </summary>
        public void ReassociateSettingsFile(IWin32Window owner, Window wpfOwner)
        {
            // The wizard and its ReassociateSettings are disposed in reverse order of creation,
            // with ReassociateSettings disposed before the wizard.
            WizardUI dialog = new WizardUI("Associate Settings File with Application", Resources.DocumentExchange_48x48);
            using (dialog)
            {
                // ReassociateSettings receives the wizard and the WPF owner and is kept alive only
                // while the wizard dialog is shown.
                using (ReassociateSettings reassociateSettings = new ReassociateSettings(dialog, _serviceProvider, wpfOwner))
                {
                    dialog.ShowDialog(owner);
                }
            }
        }

        /// <summary>
        /// Compares the two selected files and highlights and differences in a new "Settings Resolution Form".
        /// </summary>
        public void CompareSettingsFiles(IWin32Window owner)
        {
            try
            {
                // The selection dialog is disposed when the using block ends, before the
                // comparison form is shown.
                SettingsComparisonFileSelectionDialog PickRandFDialog = new SettingsComparisonFileSelectionDialog();
                SettingsFile file1 = null;
                SettingsFile file2 = null;

                using (PickRandFDialog)
                {
                    if (PickRandFDialog.ShowDialog(owner) == DialogResult.Cancel)
                    {
                        return;
                    }
                    // The outer finally ends this busy state on every early return, even when a
                    // file fails to open.
                    _userInteraction.Wait();
                    // Each OpenSettingsFile call runs its own Wait and StopWaiting and returns
                    // null after telling the user about any failure, so a null here just ends the
                    // comparison.
                    file1 = OpenSettingsFile(owner, PickRandFDialog.File1Name);
                    if (file1 == null)
                    {
                        return;
                    }
                    file2 = OpenSettingsFile(owner, PickRandFDialog.File2Name);
                    if (file2 == null)
                    {
                        return;
                    }
                }

                // No file is passed as the middle argument, and the Compare mode sets how the two
                // files' differences are shown.
                Form resolutionForm = new SettingsResolutionForm(file1, null, file2, SettingsResolutionForm.DifferenceModes.Compare);
                try
                {
                    // The busy state is ended before the modal comparison window opens, so it does
                    // not last while the user reads the results.
                    _userInteraction.StopWaiting();
                    resolutionForm.ShowDialog();
                }
                finally
                {
                    if (resolutionForm != null)
                    {
                        resolutionForm.Dispose();
                    }
                }
            }
            finally
            {
                _userInteraction.StopWaiting();
            }
        }

        public void CreatePartialSettings(IWin32Window owner, SettingsFile settingsFile)
        {
            // The form is given this service, so it can call back into these settings operations.
            PartialSettingsFileCreationForm partial = new PartialSettingsFileCreationForm(settingsFile, this);
            GetWindowsManagerService().AddForm(partial);
            partial.Show();
            partial.Activate();
        }

        /// <summary>
        /// Creates a new settings file based on the selected SID specification.
        /// 
        /// If there is a settings file editor for this SID file, then it is opened in that
        /// editor.
        /// </summary>
        public void CreateNewFromSID(IWin32Window owner, Window wpfOwner)
        {
            try
            {
                // The SID selection runs before the busy state starts, since it shows its own
                // dialog.
                ISidDocument sidSpecificationDocument = SelectSidSpecificationDocument(owner, wpfOwner, "Please select the SID Specification file that goes with the application program you intend to use the settings file with.");
                if (sidSpecificationDocument == null)
                {
                    return;
                }
                _userInteraction.Wait();
                // The SID's rules are checked in order: creating from defaults must be allowed,
                // then a suitable editor must exist; each failure is reported and ends the method.
                if (!sidSpecificationDocument.AllowSettingsCreationFromDefaultValues)
                {
                    _userInteraction.InformUser(string.Empty, "This SID file does not allow settings files to be created from defaults.");
                    return;
                }

                if (!ValidSettingsEditorExists(sidSpecificationDocument))
                {
                    _userInteraction.InformUser(string.Empty, "This settings file can only be opened in an editor that is designed for it.");
                    return;
                }

                // When the SID does not support groups, this empty list is passed, and the user is
                // not asked to choose any.
                ICollection<GroupDescriptor> selectedGroups = new List<GroupDescriptor>();
                if (sidSpecificationDocument.SupportsGroups)
                {
                    using (SettingsSelectionDialog groupDialog = new SettingsSelectionDialog(sidSpecificationDocument))
                    {
                        // Cancelling the group choice ends the method, and the finally block still
                        // ends the busy state.
                        if (groupDialog.ShowDialog(owner) == DialogResult.Cancel)
                        {
                            return;
                        }
                        selectedGroups = groupDialog.SelectedGroups;
                    }
                }

                SettingsFile settingsFile = new SettingsFile(sidSpecificationDocument, selectedGroups);
                // CreateSettingsEditor never returns null, so the title can be set without a
                // check.
                Form editorForm = CreateSettingsEditor(owner, settingsFile);
                editorForm.Text = sidSpecificationDocument.Specification + " Default Settings - Settings Editor";
            }
            catch (Exception exception)
            {
                Trace.WriteLine("Error creating settings file from sid: " + exception);
                _userInteraction.InformUser(string.Empty, "Settings File could not be created. See the Diagnostic Log for more information.");
            }
            finally
            {
                _userInteraction.StopWaiting();
            }
        }

        private ISidDocument SelectSidSpecificationDocument(IWin32Window owner, Window wpfOwner, string msg)
        {
            // The busy state covers only the view's construction and is ended before the modal
            // dialog opens.
            _userInteraction.Wait();
            SidSpecSelectorView sidSpecSelectorView = new SidSpecSelectorView();
            sidSpecSelectorView.Owner = wpfOwner;
            SidSpecSelectorViewModel sidSpecViewModel = new SidSpecSelectorViewModel(_serviceProvider, sidSpecSelectorView);

            sidSpecSelectorView.DataContext = sidSpecViewModel;

            sidSpecViewModel.Message = msg;

            _userInteraction.StopWaiting();
            var result = sidSpecSelectorView.ShowDialog();
            // Only an explicit false result returns null; a true or null result returns the view
            // model's document, which may itself be null.
            if (result == false)
            {
                return null;
            }
            return sidSpecViewModel.SidDocument;
            
        }

        /// <summary>
        /// Opens the settings file and looks for an editor or creates one.
        /// </summary>
        public void EditSettingsFile(IWin32Window owner, string fileName)
        {
            // A null name returns at once, so the null from a cancelled PromptForSettingsFile can
            // be passed straight in.
            if (fileName == null)
            {
                return;
            }

            try
            {
                _userInteraction.Wait();
                // OpenSettingsFile handles its own errors and returns null on any failure, in
                // which case nothing more is done.
                SettingsFile file = OpenSettingsFile(owner, fileName);
                if (file != null)
                {
                    // A strict SID file with no compatible designed editor is refused before any
                    // window is looked up or created.
                    if (!ValidSettingsEditorExists(file))
                    {
                        _userInteraction.InformUser(string.Empty, "This settings file can only be opened in an editor that is designed for it.");
                        return;
                    }

                    // FindSettingsEditor may return an open editor or a new one; null, which
                    // happens when no designed views exist, leads to the generic editor below.
                    Form editorForm = FindSettingsEditor(owner, file);
                    if (editorForm == null)
                    {
                        CreateSettingsEditor(owner, file);
                    }
                    else
                    {
                        // An editor created just above by FindSettingsEditor is activated again
                        // here, with no further effect.
                        editorForm.Activate();
                    }
                }
            }
            finally
            {
                _userInteraction.StopWaiting();
            }
        }
    }
}
