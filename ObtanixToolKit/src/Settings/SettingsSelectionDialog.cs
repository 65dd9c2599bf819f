/*
 * Builds a fixed-size modal dialog around a SettingsSelectionPanel that is filled from the SID
 * document, with OK and Cancel buttons placed under it. The panel reports through SelectionChanged
 * whether its current choice is valid, and the OK button is enabled or disabled to match. After
 * the dialog closes with OK, the caller reads SelectedGroups from it.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Wizard;

namespace Obtanix.ToolKit.Settings
{
    /// <summary>
    /// Asks which of the SID's settings groups a new settings file is to hold (all of them, or
    /// the groups chosen).
    /// </summary>
    public class SettingsSelectionDialog : Form
    {
        private readonly SettingsSelectionPanel _selectionPanel = new SettingsSelectionPanel();
        private readonly Button _okButton = new Button();
        private readonly Button _cancelButton = new Button();

        public SettingsSelectionDialog(ISidDocument sidDocument)
        {
            Text = "Settings Selection";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            _selectionPanel.Location = new Point(8, 8);
            _selectionPanel.Name = "_selectionPanel";
            _selectionPanel.InitializeGroups(sidDocument);
            // OK is enabled only while the panel reports a valid choice.
            _selectionPanel.SelectionChanged += valid => _okButton.Enabled = valid;
            _okButton.Text = "OK";
            _okButton.DialogResult = DialogResult.OK;
            _cancelButton.Text = "Cancel";
            _cancelButton.DialogResult = DialogResult.Cancel;
            // The layout uses the panel's size after InitializeGroups has filled it. The client
            // area is the panel plus an 8-pixel margin and a 32-pixel button row, and both buttons
            // sit right-aligned in that row, OK at 170 and Cancel at 87 pixels from the right
            // edge.
            int y = _selectionPanel.Bottom + 8;
            ClientSize = new Size(_selectionPanel.Right + 8, y + 32);
            _okButton.SetBounds(ClientSize.Width - 170, y, 75, 23);
            _cancelButton.SetBounds(ClientSize.Width - 87, y, 75, 23);
            Controls.AddRange(new Control[] { _selectionPanel, _okButton, _cancelButton });
            AcceptButton = _okButton;
            CancelButton = _cancelButton;
        }

        /// <summary>
        /// The groups chosen; empty when "All Settings" is chosen.
        /// </summary>
        public ICollection<GroupDescriptor> SelectedGroups
        {
            get { return _selectionPanel.SelectedGroups; }
        }
    }
}
