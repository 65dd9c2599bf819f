/*
 * Builds, in code, a fixed-size modal dialog that lists localized view names and returns the one
 * chosen. The caller sets ViewNames, which fills the list and selects the first entry, then shows
 * the dialog and reads SelectedViewName once it closes with OK. OK is enabled only while an item
 * is selected. Double-clicking an item or pressing OK closes the dialog with DialogResult.OK, and
 * Cancel or Escape closes it with DialogResult.Cancel.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Obtanix.Localize;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// Asks which of the tool's online views to show for the devices connected.
    /// </summary>
    public class OnlineViewDialog : Form
    {
        private readonly ListBox _viewList = new ListBox();
        private readonly Button _okButton = new Button();
        private readonly Button _cancelButton = new Button();

        public OnlineViewDialog()
        {
            Text = "Select View";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(300, 260);
            var label = new Label { Text = "Select the view to show:", Location = new Point(12, 9), AutoSize = true };
            _viewList.Name = "_viewList";
            _viewList.SetBounds(12, 30, 276, 180);
            // Ties OK to the selection, so OK can't be clicked while nothing is selected.
            _viewList.SelectedIndexChanged += delegate { _okButton.Enabled = _viewList.SelectedItem != null; };
            _viewList.DoubleClick += delegate
            {
                if (_viewList.SelectedItem != null)
                {
                    // Setting DialogResult on a modal form closes it, as the OK button would.
                    DialogResult = DialogResult.OK;
                }
            };
            _okButton.Name = "_okButton";
            _okButton.Text = "OK";
            // OK starts disabled and is enabled when ViewNames selects the first entry or when the
            // user selects one.
            _okButton.Enabled = false;
            _okButton.DialogResult = DialogResult.OK;
            _okButton.SetBounds(132, 222, 75, 25);
            _cancelButton.Name = "_cancelButton";
            _cancelButton.Text = "Cancel";
            _cancelButton.DialogResult = DialogResult.Cancel;
            _cancelButton.SetBounds(213, 222, 75, 25);
            AcceptButton = _okButton;
            CancelButton = _cancelButton;
            Controls.AddRange(new Control[] { label, _viewList, _okButton, _cancelButton });
        }

        /// <summary>
        /// The names of the views offered; the first is chosen at first.
        /// </summary>
        public List<LocalizedString> ViewNames
        {
            set
            {
                _viewList.Items.Clear();
                foreach (LocalizedString name in value)
                {
                    _viewList.Items.Add(name);
                }
                // Setting index 0 raises SelectedIndexChanged, which enables OK. An empty list
                // leaves OK disabled.
                if (_viewList.Items.Count > 0)
                {
                    _viewList.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// The view chosen; null if none.
        /// </summary>
        public LocalizedString SelectedViewName
        {
            // The cast gives null when no item is selected.
            get { return _viewList.SelectedItem as LocalizedString; }
        }
    }
}
