/*
 * Shows a resizable multiline text box under a label asking for settings file notes, and lets the
 * host read what was typed through TextBoxText.
 */
using System.Windows.Forms;

namespace Obtanix.ToolKit.Wizard {
    public class TextBoxPanel : UserControl {
        private Label _instructionLabel;
        private TextBox _textBox;

        private System.ComponentModel.Container _components = null;

        public TextBoxPanel() {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing) {
            if (disposing && _components != null) {
                _components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        private void InitializeComponent() {
            _instructionLabel = new Label();
            _textBox = new TextBox();

            SuspendLayout();

            _instructionLabel.Location = new System.Drawing.Point(16, 30);
            _instructionLabel.Name = "_instructionLabel";
            _instructionLabel.Size = new System.Drawing.Size(328, 16);
            _instructionLabel.TabIndex = 1;
            _instructionLabel.Text = "Settings file notes:";

            _textBox.AcceptsReturn = true;
            _textBox.AcceptsTab = true;
            _textBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _textBox.Location = new System.Drawing.Point(16, 48);
            _textBox.Multiline = true;
            _textBox.Name = "_textBox";
            _textBox.Size = new System.Drawing.Size(328, 184);
            _textBox.TabIndex = 2;

            Controls.Add(_textBox);
            Controls.Add(_instructionLabel);
            Name = "TextBoxPanel";
            Size = new System.Drawing.Size(360, 264);

            ResumeLayout(false);
            PerformLayout();
        }
        #endregion

        /// <summary>
        /// Read-only, so only the user can change the text.
        /// </summary>
        public string TextBoxText { get { return _textBox.Text; } }
    }
}
