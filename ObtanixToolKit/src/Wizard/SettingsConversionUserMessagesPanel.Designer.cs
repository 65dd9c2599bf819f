namespace Obtanix.ToolKit.Wizard
{
    partial class SettingsConversionUserMessagesPanel
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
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
            this.messagesPanel = new Obtanix.ToolKit.Wizard.MessagesPanel();
            this._informationLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // messagesPanel
            // 
            this.messagesPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.messagesPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.messagesPanel.Location = new System.Drawing.Point(0, 51);
            this.messagesPanel.Name = "messagesPanel";
            this.messagesPanel.Size = new System.Drawing.Size(357, 210);
            this.messagesPanel.TabIndex = 6;
            // 
            // _informationLabel
            // 
            this._informationLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._informationLabel.Location = new System.Drawing.Point(0, 0);
            this._informationLabel.Name = "_informationLabel";
            this._informationLabel.Size = new System.Drawing.Size(360, 48);
            this._informationLabel.TabIndex = 5;
            this._informationLabel.Text = "Information";
            // 
            // SettingsConversionUserMessagesPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.messagesPanel);
            this.Controls.Add(this._informationLabel);
            this.Name = "SettingsConversionUserMessagesPanel";
            this.Size = new System.Drawing.Size(360, 264);
            this.ResumeLayout(false);
		}

		#endregion

		private MessagesPanel messagesPanel;
		private System.Windows.Forms.Label _informationLabel;
	}
}
