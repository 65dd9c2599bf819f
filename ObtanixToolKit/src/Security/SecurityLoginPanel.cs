/*
 * Lays out a message above up to three label-and-field rows (account, level, password) and adds
 * the account and level rows only when they are asked for. Edits are reported through
 * CredentialsChanged, and Enter in the password box through EnterPressed. AddRow advances a shared
 * y offset, so the panel's height follows from how many rows were added. Callers read the typed
 * values back through AccountName, Password and SelectedLevel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Obtanix.ToolKit.Security
{
    /// <summary>
    /// Where the user types the credentials of a device: an account name (account-based
    /// security), a password, and the security level to log in at (password-level security).
    /// </summary>
    public class SecurityLoginPanel : UserControl
    {
        private readonly Label _messageLabel = new Label();
        private readonly Label _accountLabel = new Label();
        private readonly TextBox _accountTextBox = new TextBox();
        private readonly Label _levelLabel = new Label();
        private readonly ComboBox _levelComboBox = new ComboBox();
        private readonly Label _passwordLabel = new Label();
        private readonly TextBox _passwordTextBox = new TextBox();

        /// <summary>
        /// Raised when what was typed or chosen changes.
        /// </summary>
        public event Action CredentialsChanged;

        /// <summary>
        /// Raised when Enter is pressed in the password box.
        /// </summary>
        public event Action EnterPressed;

        public SecurityLoginPanel(string message, bool withAccount, object[] levels)
        {
            _messageLabel.SetBounds(8, 8, 360, 40);
            _messageLabel.Text = message;
            // The first row starts just below the message label, which runs from y 8 to y 48.
            int y = 56;
            if (withAccount)
            {
                AddRow(_accountLabel, "&Account:", _accountTextBox, ref y);
                _accountTextBox.Name = "_accountTextBox";
            }
            // A null or empty levels array leaves out the level row; the combo box then has no
            // items, so SelectedLevel reads null.
            if (levels != null && levels.Length > 0)
            {
                AddRow(_levelLabel, "&Level:", _levelComboBox, ref y);
                _levelComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
                _levelComboBox.Items.AddRange(levels);
                // Choosing the first level up front means SelectedLevel is not null whenever
                // levels were given.
                _levelComboBox.SelectedIndex = 0;
                _levelComboBox.Name = "_levelComboBox";
            }
            AddRow(_passwordLabel, "&Password:", _passwordTextBox, ref y);
            _passwordTextBox.UseSystemPasswordChar = true;
            _passwordTextBox.Name = "_passwordTextBox";
            // Handlers are attached only after the fields are filled, so setting SelectedIndex
            // above raises no CredentialsChanged. The account box and the combo box are wired even
            // when their rows were left out; they then change only if AccountName or SelectedLevel
            // is set in code.
            _accountTextBox.TextChanged += delegate { OnCredentialsChanged(); };
            _passwordTextBox.TextChanged += delegate { OnCredentialsChanged(); };
            _levelComboBox.SelectedIndexChanged += delegate { OnCredentialsChanged(); };
            _passwordTextBox.KeyDown += PasswordKeyDown;
            Controls.Add(_messageLabel);
            // With account and password rows, y goes 56 to 84 to 112, so the panel is 120 pixels
            // high.
            Size = new Size(380, y + 8);
        }

        /// <summary>
        /// Reads the text box even when no account row is shown, which gives an empty string then.
        /// </summary>
        public string AccountName
        {
            get { return _accountTextBox.Text; }
            set { _accountTextBox.Text = value; }
        }

        public string Password
        {
            get { return _passwordTextBox.Text; }
            set { _passwordTextBox.Text = value; }
        }

        /// <summary>
        /// The level chosen; null when the panel offers no levels.
        /// </summary>
        public object SelectedLevel
        {
            get { return _levelComboBox.SelectedItem; }
            set { _levelComboBox.SelectedItem = value; }
        }

        public string Message
        {
            set { _messageLabel.Text = value; }
        }

        private void AddRow(Label label, string text, Control field, ref int y)
        {
            label.Text = text;
            label.SetBounds(8, y + 3, 80, 20);
            field.SetBounds(96, y, 260, 20);
            Controls.Add(label);
            Controls.Add(field);
            // Each row takes 28 pixels: a 20-pixel field plus 8 pixels of spacing.
            y += 28;
        }

        private void OnCredentialsChanged()
        {
            if (CredentialsChanged != null)
            {
                CredentialsChanged();
            }
        }

        private void PasswordKeyDown(object sender, KeyEventArgs e)
        {
            // The Enter key is handled only when something listens; otherwise the key press is
            // left alone.
            if (e.KeyCode == Keys.Enter && EnterPressed != null)
            {
                // Suppressing the key press keeps the text box from handling the Enter itself.
                e.SuppressKeyPress = true;
                EnterPressed();
            }
        }
    }
}
