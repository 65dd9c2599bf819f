namespace Obtanix.ToolKit.Settings
{
    partial class SettingsFileLoadMessagePanel
    {
        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this._showAsWarningCheckBox = new System.Windows.Forms.CheckBox();
            this._messageTextBox = new System.Windows.Forms.TextBox();
            this._messageLabel = new System.Windows.Forms.Label();
            this._showMessageCheckBox = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // _showAsWarningCheckBox
            // 
            this._showAsWarningCheckBox.AutoSize = true;
            this._showAsWarningCheckBox.Checked = true;
            this._showAsWarningCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this._showAsWarningCheckBox.Location = new System.Drawing.Point(33, 52);
            this._showAsWarningCheckBox.Name = "_showAsWarningCheckBox";
            this._showAsWarningCheckBox.Size = new System.Drawing.Size(116, 17);
            this._showAsWarningCheckBox.TabIndex = 16;
            this._showAsWarningCheckBox.Text = "Show warning icon";
            this._showAsWarningCheckBox.UseVisualStyleBackColor = true;
            // 
            // _messageTextBox
            // 
            this._messageTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._messageTextBox.Location = new System.Drawing.Point(86, 26);
            this._messageTextBox.Name = "_messageTextBox";
            this._messageTextBox.Size = new System.Drawing.Size(504, 20);
            this._messageTextBox.TabIndex = 15;
            this._messageTextBox.Text = "Enter message here";
            // 
            // _messageLabel
            // 
            this._messageLabel.AutoSize = true;
            this._messageLabel.Location = new System.Drawing.Point(30, 30);
            this._messageLabel.Name = "_messageLabel";
            this._messageLabel.Size = new System.Drawing.Size(53, 13);
            this._messageLabel.TabIndex = 14;
            this._messageLabel.Text = "Message:";
            // 
            // _showMessageCheckBox
            // 
            this._showMessageCheckBox.AutoSize = true;
            this._showMessageCheckBox.Checked = true;
            this._showMessageCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this._showMessageCheckBox.Location = new System.Drawing.Point(5, 4);
            this._showMessageCheckBox.Name = "_showMessageCheckBox";
            this._showMessageCheckBox.Size = new System.Drawing.Size(236, 17);
            this._showMessageCheckBox.TabIndex = 13;
            this._showMessageCheckBox.Text = "Show message when loading file to a device";
            this._showMessageCheckBox.UseVisualStyleBackColor = true;
            this._showMessageCheckBox.CheckedChanged += new System.EventHandler(this._showMessageCheckBox_CheckedChanged);
            // 
            // SettingsFileLoadMessagePanel
            // 
            this.Controls.Add(this._showAsWarningCheckBox);
            this.Controls.Add(this._messageTextBox);
            this.Controls.Add(this._messageLabel);
            this.Controls.Add(this._showMessageCheckBox);
            this.Name = "SettingsFileLoadMessagePanel";
            this.Size = new System.Drawing.Size(602, 74);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.CheckBox _showAsWarningCheckBox;
        private System.Windows.Forms.TextBox _messageTextBox;
        private System.Windows.Forms.Label _messageLabel;
        private System.Windows.Forms.CheckBox _showMessageCheckBox;


    }
}
