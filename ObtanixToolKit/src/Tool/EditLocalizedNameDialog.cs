/*
 * Shows a fixed dialog with two text boxes, one for a name's text and one for its translation key,
 * filled from the name it is given. After the dialog closes, LocalizedName builds a new name from
 * the boxes if OK was pressed, and otherwise returns the name it was given.
 */
using System.Drawing;
using System.Windows.Forms;
using Obtanix.Localize;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Edits a name with its translation key. Cancelled, it gives the name it was given.
    /// </summary>
    public class EditLocalizedNameDialog : Form
    {
        private readonly TextBox _textBox = new TextBox();
        private readonly TextBox _keyTextBox = new TextBox();
        private readonly LocalizedString _originalName;

        public EditLocalizedNameDialog(string title, LocalizedString localizedName)
        {
            // Kept so that a cancelled dialog can return the very object it was given.
            _originalName = localizedName;
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(360, 112);

            Label textLabel = new Label { Text = "Text:", TextAlign = ContentAlignment.MiddleLeft };
            textLabel.SetBounds(8, 10, 100, 21);
            _textBox.SetBounds(110, 10, 240, 21);
            _textBox.Name = "_textBox";
            // A null name shows empty fields.
            _textBox.Text = localizedName == null ? string.Empty : localizedName.DefaultText;
            Label keyLabel = new Label { Text = "Translation key:", TextAlign = ContentAlignment.MiddleLeft };
            keyLabel.SetBounds(8, 40, 100, 21);
            _keyTextBox.SetBounds(110, 40, 240, 21);
            _keyTextBox.Name = "_keyTextBox";
            _keyTextBox.Text = localizedName == null ? string.Empty : localizedName.LocalizationIndex;

            Button okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Name = "_okButton" };
            okButton.SetBounds(194, 78, 75, 23);
            Button cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Name = "_cancelButton" };
            cancelButton.SetBounds(275, 78, 75, 23);
            // Enter presses OK and Escape presses Cancel, and each button sets DialogResult to
            // close the dialog.
            AcceptButton = okButton;
            CancelButton = cancelButton;
            Controls.AddRange(new Control[] { textLabel, _textBox, keyLabel, _keyTextBox, okButton, cancelButton });
        }

        /// <summary>
        /// The name edited; an empty key leaves the name without one.
        /// </summary>
        public LocalizedString LocalizedName
        {
            get
            {
                // Any result other than OK, including closing the window, returns the original
                // name, which may be null.
                if (DialogResult != DialogResult.OK)
                {
                    return _originalName;
                }
                // Example: text "Pump" with an empty key gives a name made from the text alone;
                // with the key "K1" it gives a name made from the text and that key.
                return string.IsNullOrEmpty(_keyTextBox.Text)
                    ? new LocalizedString(_textBox.Text)
                    : new LocalizedString(_textBox.Text, _keyTextBox.Text);
            }
        }
    }
}
