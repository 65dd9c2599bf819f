/*
 * Keeps the tool's properties and the panel that edits them in step, both ways. The constructor
 * fills the panel once and then subscribes. A panel edit names one property, and PropertyEdited
 * copies only that value onto the tool. Any change on the tool refills the whole panel through
 * ShowProperties. Dispose detaches all three handlers.
 */
using System;
using System.Windows.Forms;
using Obtanix.Localize;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Design
{
    /// <summary>
    /// Edits the tool's properties in the panel: what the user changes there is set on the tool,
    /// and what changes on the tool is shown there.
    /// </summary>
    public class ToolPropertiesEditorPanelController : IDisposable
    {
        private readonly ToolPropertiesEditorPanel _panel;
        private readonly ToolProperties _toolProperties;
        private readonly IWin32Window _owner;

        public ToolPropertiesEditorPanelController(ToolPropertiesEditorPanel panel, ToolDocument toolDocument, IWin32Window owner)
        {
            _panel = panel;
            _toolProperties = toolDocument.ToolProperties;
            _owner = owner;
            // Fills the panel before any handler is attached, so this first display is not routed
            // back through PropertyEdited.
            ShowProperties(null);
            _panel.PropertyEdited += PropertyEdited;
            _panel.HelpFileBrowseRequested += BrowseHelpFile;
            _toolProperties.PropertyChanged += ShowProperties;
        }

        public void Dispose()
        {
            _panel.PropertyEdited -= PropertyEdited;
            _panel.HelpFileBrowseRequested -= BrowseHelpFile;
            _toolProperties.PropertyChanged -= ShowProperties;
        }

        /// <summary>
        /// Shows all six values whatever changed, so the property name it receives is never read. A
        /// null Description is shown as an empty string.
        /// </summary>
        private void ShowProperties(string propertyName)
        {
            _panel.ShowValues(_toolProperties.ToolName.DefaultText, _toolProperties.Version.DefaultText,
                _toolProperties.Description == null ? string.Empty : _toolProperties.Description.DefaultText,
                _toolProperties.HelpFileName, _toolProperties.HideHomePage, _toolProperties.ShowPropertiesOnHomePage);
        }

        private void PropertyEdited(string propertyName)
        {
            // The cases must match the names the panel raises PropertyEdited with; an unknown name
            // matches no case and changes nothing. Texts are wrapped in a new LocalizedString,
            // while the help file name and the two flags are copied as they are.
            switch (propertyName)
            {
                case "ToolName":
                    _toolProperties.ToolName = new LocalizedString(_panel.ToolName);
                    break;
                case "Version":
                    _toolProperties.Version = new LocalizedString(_panel.Version);
                    break;
                case "Description":
                    _toolProperties.Description = new LocalizedString(_panel.Description);
                    break;
                case "HelpFileName":
                    _toolProperties.HelpFileName = _panel.HelpFileName;
                    break;
                case "HideHomePage":
                    _toolProperties.HideHomePage = _panel.HideHomePage;
                    break;
                case "ShowPropertiesOnHomePage":
                    _toolProperties.ShowPropertiesOnHomePage = _panel.ShowPropertiesOnHomePage;
                    break;
            }
        }

        private void BrowseHelpFile()
        {
            using (OpenFileDialog dialog = new OpenFileDialog { Filter = "Help files (*.chm)|*.chm|All files (*.*)|*.*", Title = "Tool Help File" })
            {
                if (dialog.ShowDialog(_owner) == DialogResult.OK)
                {
                    // Only the file name is kept, not its folder: choosing Docs\tool.chm puts
                    // tool.chm in the panel. Cancelling the dialog leaves the field as it was.
                    _panel.HelpFileName = System.IO.Path.GetFileName(dialog.FileName);
                }
            }
        }
    }
}
