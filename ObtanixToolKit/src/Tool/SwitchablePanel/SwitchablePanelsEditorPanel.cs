/*
 * Dialog that edits a working list of panels, kept directly as the items of a list box. The list
 * starts with the view's panels. Add appends a new, empty SwitchablePanel under the trimmed name,
 * and Remove drops the selected one. Panels reads the items back, so it reflects every add and
 * remove so far and is taken after OK. The text and selection handlers enable the Add and Remove
 * buttons, and the click handlers check the same rules again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Obtanix.ToolKit.Tool.SwitchablePanel
{
    /// <summary>
    /// "Panels" dialog of a switchable panel: adds panels by name and removes them (one panel at
    /// least stays). On OK, Panels is the list to give the view.
    /// </summary>
    internal class SwitchablePanelsEditorPanel : Form
    {
        private readonly ListBox _panelListBox = new ListBox();
        private readonly TextBox _nameTextBox = new TextBox();
        private readonly Button _addButton = new Button();
        private readonly Button _removeButton = new Button();
        private readonly Button _okButton = new Button();
        private readonly Button _cancelButton = new Button();

        public SwitchablePanelsEditorPanel(SwitchablePanelView view)
        {
            Text = "Panels";
            ClientSize = new Size(330, 260);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;

            _panelListBox.Location = new Point(12, 12);
            _panelListBox.Size = new Size(220, 160);
            _panelListBox.Name = "_panelListBox";
            // The list box shows each panel through its ToString, which is its name.
            _panelListBox.Items.AddRange(view.Panels.ToArray());
            // Remove needs a selection and at least two panels, so the last panel cannot be
            // removed. The click handler checks the rule again, because this handler runs only
            // when the selection changes.
            _panelListBox.SelectedIndexChanged += (sender, e) => _removeButton.Enabled = _panelListBox.SelectedItem != null && _panelListBox.Items.Count > 1;

            _nameTextBox.Location = new Point(12, 184);
            _nameTextBox.Size = new Size(220, 20);
            _nameTextBox.Name = "_nameTextBox";
            _nameTextBox.TextChanged += (sender, e) => _addButton.Enabled = CanAdd(_nameTextBox.Text);

            SetButton(_addButton, "&Add", new Point(243, 182), AddButtonClicked);
            // Add stays disabled until the text box holds a name that no panel uses.
            _addButton.Enabled = false;
            SetButton(_removeButton, "&Remove", new Point(243, 12), RemoveButtonClicked);
            _removeButton.Enabled = false;
            SetButton(_okButton, "OK", new Point(162, 225), null);
            _okButton.DialogResult = DialogResult.OK;
            SetButton(_cancelButton, "Cancel", new Point(243, 225), null);
            _cancelButton.DialogResult = DialogResult.Cancel;

            Controls.AddRange(new Control[] { _panelListBox, _nameTextBox, _addButton, _removeButton, _okButton, _cancelButton });
            AcceptButton = _okButton;
            CancelButton = _cancelButton;
        }

        private static void SetButton(Button button, string text, Point location, EventHandler click)
        {
            button.Text = text;
            button.Location = location;
            button.Size = new Size(75, 23);
            if (click != null)
            {
                button.Click += click;
            }
        }

        public List<SwitchablePanel> Panels
        {
            get { return _panelListBox.Items.Cast<SwitchablePanel>().ToList(); }
        }

        /// <summary>
        /// A new panel needs a name no other panel has.
        /// </summary>
        private bool CanAdd(string name)
        {
            // Names are compared after trimming and with case: with "Main" present, " Main " is
            // refused but "main" is accepted.
            return !string.IsNullOrWhiteSpace(name) && !Panels.Any(panel => panel.Name == name.Trim());
        }

        private void AddButtonClicked(object sender, EventArgs e)
        {
            if (CanAdd(_nameTextBox.Text))
            {
                // Items.Add returns the new item's index, so the new panel becomes selected.
                // Through SelectedIndexChanged this also re-evaluates the Remove button.
                _panelListBox.SelectedIndex = _panelListBox.Items.Add(new SwitchablePanel(_nameTextBox.Text.Trim()));
                // Clearing the text raises TextChanged, and since CanAdd of an empty name is
                // false, Add is disabled again.
                _nameTextBox.Clear();
            }
        }

        private void RemoveButtonClicked(object sender, EventArgs e)
        {
            if (_panelListBox.SelectedItem != null && _panelListBox.Items.Count > 1)
            {
                _panelListBox.Items.Remove(_panelListBox.SelectedItem);
            }
        }
    }
}
