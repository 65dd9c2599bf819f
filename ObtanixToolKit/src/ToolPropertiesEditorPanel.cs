/*
 * Lays out labelled text boxes and two check boxes in a fixed stack from the top of the panel.
 * Each field is wired through Edited, which raises PropertyEdited with the field's property
 * string. ShowValues fills every field with _showing set, so filling the fields raises no event,
 * and the getters let the owner read the edited values back. The browse button only raises
 * HelpFileBrowseRequested. The owner then writes the chosen file through the HelpFileName setter,
 * which does raise PropertyEdited("HelpFileName"), because _showing is false at that time.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// The fields of the tool's properties: name, version, description, help file, and whether
    /// the home page is hidden or shows the properties. PropertyEdited names the property the user
    /// changed.
    /// </summary>
    public class ToolPropertiesEditorPanel : UserControl
    {
        private readonly TextBox _toolNameTextBox = new TextBox();
        private readonly TextBox _versionTextBox = new TextBox();
        private readonly TextBox _descriptionTextBox = new TextBox();
        private readonly TextBox _helpFileTextBox = new TextBox();
        private readonly Button _helpFileBrowseButton = new Button();
        private readonly CheckBox _hideHomePageCheckBox = new CheckBox();
        private readonly CheckBox _showPropertiesCheckBox = new CheckBox();
        /// <summary>
        /// True only while ShowValues assigns the fields; Edited checks it so that the TextChanged
        /// and CheckedChanged events caused by those assignments are not reported as user edits.
        /// </summary>
        private bool _showing;

        /// <summary>
        /// Carries the property string given to AddField or AddCheckBox (for example "ToolName" or
        /// "HideHomePage"), not the caption shown to the user.
        /// </summary>
        public event Action<string> PropertyEdited;

        /// <summary>
        /// The user asks to choose the help file.
        /// </summary>
        public event Action HelpFileBrowseRequested;

        public ToolPropertiesEditorPanel()
        {
            SuspendLayout();
            // Rows stack from top 4: tool name at 4, version at 30, description (50 high) at 56,
            // help file at 110, and the check boxes at 136 and 161, ending at 186, which fits
            // inside the 230 height.
            Height = 230;
            int top = 4;
            AddField("Tool name:", _toolNameTextBox, "ToolName", ref top, 22);
            AddField("Version:", _versionTextBox, "Version", ref top, 22);
            _descriptionTextBox.Multiline = true;
            _descriptionTextBox.ScrollBars = ScrollBars.Vertical;
            AddField("Description:", _descriptionTextBox, "Description", ref top, 50);
            AddField("Help file:", _helpFileTextBox, "HelpFileName", ref top, 22);
            // AddField sized the help box to the full column, so it is narrowed by 30 to leave
            // room for the 26-wide button placed 4 pixels after its new right edge.
            _helpFileTextBox.Width -= 30;
            _helpFileBrowseButton.Text = "...";
            _helpFileBrowseButton.Name = "_helpFileBrowseButton";
            _helpFileBrowseButton.SetBounds(_helpFileTextBox.Right + 4, _helpFileTextBox.Top, 26, 21);
            // Anchored to the right so the button stays beside the narrowed box when the
            // Left|Right-anchored box stretches.
            _helpFileBrowseButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            // The click only announces the request; with no subscriber nothing happens, and the
            // text box is left unchanged.
            _helpFileBrowseButton.Click += (sender, e) => HelpFileBrowseRequested?.Invoke();
            Controls.Add(_helpFileBrowseButton);
            AddCheckBox("Hide home page", _hideHomePageCheckBox, "HideHomePage", ref top);
            AddCheckBox("Show properties on home page", _showPropertiesCheckBox, "ShowPropertiesOnHomePage", ref top);
            ResumeLayout(false);
        }

        /// <summary>
        /// The label sits at x 4 (80 wide) and the box runs from x 88 to 4 pixels short of the
        /// panel's current Width. top then moves down by the box height plus a 4-pixel gap; for
        /// example, a 22-high field at top 4 leaves top at 30.
        /// </summary>
        private void AddField(string caption, TextBox textBox, string property, ref int top, int height)
        {
            Label label = new Label { Text = caption, TextAlign = ContentAlignment.MiddleLeft };
            label.SetBounds(4, top, 80, 21);
            textBox.SetBounds(88, top, Width - 92, height);
            textBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            // Each control gets a name of "_" plus the property, for example "_HelpFileName".
            textBox.Name = "_" + property;
            // The lambda captures this field's property string, so each box reports its own name
            // whenever its text changes.
            textBox.TextChanged += (sender, e) => Edited(property);
            Controls.Add(label);
            Controls.Add(textBox);
            top += height + 4;
        }

        /// <summary>
        /// Check boxes have no separate label; they take the text-box column at x 88, are 21 high,
        /// and always advance top by 25.
        /// </summary>
        private void AddCheckBox(string caption, CheckBox checkBox, string property, ref int top)
        {
            checkBox.Text = caption;
            checkBox.Name = "_" + property;
            checkBox.SetBounds(88, top, Width - 92, 21);
            checkBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            checkBox.CheckedChanged += (sender, e) => Edited(property);
            Controls.Add(checkBox);
            top += 25;
        }

        private void Edited(string property)
        {
            // Suppressed while ShowValues runs or when nobody listens.
            if (!_showing && PropertyEdited != null)
            {
                PropertyEdited(property);
            }
        }

        /// <summary>
        /// Shows the values given; showing them is no edit.
        /// </summary>
        public void ShowValues(string toolName, string version, string description, string helpFileName, bool hideHomePage, bool showPropertiesOnHomePage)
        {
            _showing = true;
            try
            {
                _toolNameTextBox.Text = toolName;
                _versionTextBox.Text = version;
                _descriptionTextBox.Text = description;
                _helpFileTextBox.Text = helpFileName;
                _hideHomePageCheckBox.Checked = hideHomePage;
                _showPropertiesCheckBox.Checked = showPropertiesOnHomePage;
            }
            finally
            {
                // Cleared in finally, so that an exception while assigning cannot leave every
                // later user edit silenced.
                _showing = false;
            }
        }

        public string ToolName
        {
            get { return _toolNameTextBox.Text; }
        }

        public string Version
        {
            get { return _versionTextBox.Text; }
        }

        public string Description
        {
            get { return _descriptionTextBox.Text; }
        }

        public string HelpFileName
        {
            get { return _helpFileTextBox.Text; }
            // Unlike ShowValues, this setter is not guarded, so setting it raises
            // PropertyEdited("HelpFileName") through TextChanged.
            set { _helpFileTextBox.Text = value; }
        }

        public bool HideHomePage
        {
            get { return _hideHomePageCheckBox.Checked; }
        }

        public bool ShowPropertiesOnHomePage
        {
            get { return _showPropertiesCheckBox.Checked; }
        }
    }
}
