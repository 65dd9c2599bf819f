/*
 * Modal find dialog whose Find Next and Close buttons close it with OK and Cancel, with Enter and
 * Escape mapped to them through AcceptButton and CancelButton. A caller shows the dialog and then
 * reads the entered text through GetFindString.
 */
using System.Windows.Forms;

namespace Obtanix.ToolKit.SidBuilder
{
    /// <summary>
    /// Summary description for FindDialog.
    /// </summary>
    public class FindDialog : Form
    {
        private Label _findWhatLabel;
        private TextBox _findWhatTextBox;
        private Button _findNextButton;
        private Button _closeButton;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container _components;

        /// <summary>
        /// Initializes a new instance of the <see cref="FindDialog"/> class.
        /// </summary>
        public FindDialog()
        {
            // Creates and lays out the label, text box and both buttons, so the controls exist
            // only after this call.
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_components != null)
                {
                    _components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            _findWhatLabel = new Label();
            _findWhatTextBox = new TextBox();
            _findNextButton = new Button();
            _closeButton = new Button();

            SuspendLayout();

            _findWhatLabel.Location = new System.Drawing.Point(15, 15);
            _findWhatLabel.Name = "_findWhatLabel";
            _findWhatLabel.Size = new System.Drawing.Size(60, 14);
            _findWhatLabel.TabIndex = 0;
            _findWhatLabel.Text = "Find what:";

            _findWhatTextBox.Location = new System.Drawing.Point(80, 12);
            _findWhatTextBox.Name = "_findWhatTextBox";
            _findWhatTextBox.Size = new System.Drawing.Size(224, 20);
            _findWhatTextBox.TabIndex = 1;
            _findWhatTextBox.Text = string.Empty;

            _findNextButton.DialogResult = DialogResult.OK;
            _findNextButton.Location = new System.Drawing.Point(320, 12);
            _findNextButton.Name = "_findNextButton";
            _findNextButton.TabIndex = 2;
            _findNextButton.Text = "&Find Next";

            _closeButton.DialogResult = DialogResult.Cancel;
            _closeButton.Location = new System.Drawing.Point(320, 44);
            _closeButton.Name = "_closeButton";
            _closeButton.TabIndex = 3;
            _closeButton.Text = "&Close";

            AcceptButton = _findNextButton;
            AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            CancelButton = _closeButton;
            ClientSize = new System.Drawing.Size(414, 91);
            Controls.Add(_closeButton);
            Controls.Add(_findNextButton);
            Controls.Add(_findWhatTextBox);
            Controls.Add(_findWhatLabel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Name = "FindDialog";
            StartPosition = FormStartPosition.CenterParent;
            Text = "FindDialog";

            ResumeLayout(false);
        }

        #endregion

        /// <summary>
        /// Gets the find string.
        /// </summary>
        /// <returns></returns>
        public string GetFindString()
        {
            // Returns the text box contents as typed, or an empty string if nothing was entered,
            // whichever button closed the dialog.
            return _findWhatTextBox.Text;
        }
    }
}
