namespace Obtanix.ToolKit.Wizard
{
    partial class SettingsInputPanel
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this._messageLabel = new System.Windows.Forms.Label();
            this._statusStrip = new System.Windows.Forms.StatusStrip();
            this._writeConstraintStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this._settingsEditorPanel = new Obtanix.ToolKit.Settings.SettingsEditorPanel();
            this._statusStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // _messageLabel
            // 
            this._messageLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this._messageLabel.Location = new System.Drawing.Point(0, 0);
            this._messageLabel.Name = "_messageLabel";
            this._messageLabel.Size = new System.Drawing.Size(360, 56);
            this._messageLabel.TabIndex = 1;
            this._messageLabel.Text = "Enter values for the following parameters and then press next:";
            this._messageLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // _statusStrip
            // 
            this._statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._writeConstraintStatusLabel});
            this._statusStrip.Location = new System.Drawing.Point(0, 242);
            this._statusStrip.Name = "_statusStrip";
            this._statusStrip.Size = new System.Drawing.Size(360, 22);
            this._statusStrip.SizingGrip = false;
            this._statusStrip.TabIndex = 2;
            this._statusStrip.Text = "statusStrip1";
            // 
            // _writeConstraintStatusLabel
            // 
            this._writeConstraintStatusLabel.Name = "_writeConstraintStatusLabel";
            this._writeConstraintStatusLabel.Size = new System.Drawing.Size(0, 17);
            // 
            // _settingsEditorPanel
            // 
            this._settingsEditorPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this._settingsEditorPanel.AutoScroll = true;
            this._settingsEditorPanel.BackColor = System.Drawing.SystemColors.Control;
            this._settingsEditorPanel.Location = new System.Drawing.Point(3, 59);
            this._settingsEditorPanel.Name = "_settingsEditorPanel";
            this._settingsEditorPanel.Settings = null;
            this._settingsEditorPanel.Size = new System.Drawing.Size(354, 180);
            this._settingsEditorPanel.TabIndex = 0;
            // 
            // SettingsInputPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._statusStrip);
            this.Controls.Add(this._messageLabel);
            this.Controls.Add(this._settingsEditorPanel);
            this.Name = "SettingsInputPanel";
            this.Size = new System.Drawing.Size(360, 264);
            this._statusStrip.ResumeLayout(false);
            this._statusStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private Obtanix.ToolKit.Settings.SettingsEditorPanel _settingsEditorPanel;
        private System.Windows.Forms.Label _messageLabel;
        private System.Windows.Forms.StatusStrip _statusStrip;
        private System.Windows.Forms.ToolStripStatusLabel _writeConstraintStatusLabel;
    }
}
