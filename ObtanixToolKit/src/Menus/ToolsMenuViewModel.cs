using System;
using System.IO;
using System.Windows;
using Obtanix.ToolKit.SidBuilder;
using Obtanix.ToolKit.ToolSpecification;

namespace Obtanix.ToolKit.Menus
{
    /// <summary>
    /// The Tools menu: the SID builder, the XML specification of the open tool (which is read from
    /// its file, so the tool is saved first), the SID folders, and the language the tool is shown
    /// in.
    /// </summary>
    public class ToolsMenuViewModel
    {
        /// <summary>
        /// Asks the user to save the tool before the action named; Cancel when it was not saved.
        /// </summary>
        public delegate MessageBoxResult EnsureToolSavedDelegate(string action);

        private readonly Window _owner;
        private readonly App _app;
        private readonly IUserInteraction _userInteraction;
        private readonly EnsureToolSavedDelegate _ensureToolSaved;

        public ToolsMenuViewModel(Window owner, App app, IUserInteraction userInteraction, EnsureToolSavedDelegate ensureToolSaved)
        {
            _owner = owner;
            _app = app;
            _userInteraction = userInteraction;
            _ensureToolSaved = ensureToolSaved;
        }

        public void ShowSidBuilder()
        {
            var form = new SidBuilderForm(_app);
            ((WindowsManagerService)_app.GetService(typeof(WindowsManagerService))).AddForm(form);
            form.Show();
        }

        public bool CanCreateToolSpecification()
        {
            return _app.IsToolOpen();
        }

        /// <summary>
        /// Writes the XML specification of the saved tool to the file the user names.
        /// </summary>
        public void CreateToolSpecification()
        {
            if (_ensureToolSaved("create the tool specification") == MessageBoxResult.Cancel || _app.ToolDocument.FileName == null)
            {
                return;
            }
            string toolFile = _app.ToolDocument.FileName;
            var dialog = new Microsoft.Win32.SaveFileDialog { Filter = "XML files (*.xml)|*.xml", FileName = Path.ChangeExtension(toolFile, ".xml") };
            if (dialog.ShowDialog(_owner) != true)
            {
                return;
            }
            _userInteraction.Wait();
            try
            {
                using (Stream stream = File.OpenRead(toolFile))
                {
                    var generator = new ToolSpecificationGenerator(stream, toolFile);
                    generator.Generate();
                    generator.ToolSpecification.Save(dialog.FileName);
                }
            }
            catch (Exception e)
            {
                _userInteraction.DisplayError(null, "Unable to create the tool specification: " + e.Message);
            }
            finally
            {
                _userInteraction.StopWaiting();
            }
        }

        public void EditSidFolders()
        {
            FoldersViewModel.EditSidFileDirectories(_owner, _app);
        }

        public bool CanSelectLanguage()
        {
            return Localize.LocalizationProvider.ResourceLocalesAvailable;
        }

        /// <summary>
        /// Lets the user choose among the languages the open tool is translated to.
        /// </summary>
        public void SelectLanguage()
        {
            var viewModel = new LanguageSelectionViewModel();
            if (new LanguageSelectionView { Owner = _owner, DataContext = viewModel }.ShowDialog() == true)
            {
                viewModel.AssignSelectedLanguage();
            }
        }
    }
}
