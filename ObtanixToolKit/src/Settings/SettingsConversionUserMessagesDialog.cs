/*
 * Shows the messages gathered during a settings conversion and tells the user whether it failed.
 * Callers write messages into the panel through UserMessages before showing the dialog. The Shown
 * handler renders them and picks the heading from the panel's error count. After the dialog
 * closes, ConversionCompletedWithoutMessages and AllowSave read their answers from the same panel.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using Obtanix.ToolKit.Wizard;
using System.Windows.Forms;

using Obtanix.Sid;

namespace Obtanix.ToolKit.Settings
{
    public class SettingsConversionUserMessagesDialog : Form
    {
        private System.Windows.Forms.Button _okButton;
        private System.Windows.Forms.Label _informationLabel;
        private MessagesPanel _messagesPanel;
        private System.ComponentModel.Container _components;

        public SettingsConversionUserMessagesDialog()
        {
            //
            // Required for Windows Form Designer support
            //
            this.InitializeComponent();

            // The icon is set after InitializeComponent, because the designer code does not set
            // one.
            this.Icon = Obtanix.ToolKit.Properties.Resources.ToolKitIcon;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this._components != null)
                {
                    this._components.Dispose();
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
            this._okButton = new System.Windows.Forms.Button();
            this._informationLabel = new System.Windows.Forms.Label();
            this._messagesPanel = new MessagesPanel();
            this.SuspendLayout();
            //
            // _okButton
            //
            this._okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._okButton.Location = new System.Drawing.Point(184, 248);
            this._okButton.Name = "_okButton";
            this._okButton.Size = new System.Drawing.Size(76, 24);
            this._okButton.TabIndex = 2;
            this._okButton.Text = "&OK";
            //
            // _informationLabel
            //
            this._informationLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this._informationLabel.Location = new System.Drawing.Point(12, 9);
            this._informationLabel.Name = "_informationLabel";
            this._informationLabel.Size = new System.Drawing.Size(420, 30);
            this._informationLabel.TabIndex = 3;
            this._informationLabel.Text = "Information";
            //
            // _messagesPanel
            //
            this._messagesPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this._messagesPanel.BorderStyle = BorderStyle.FixedSingle;
            this._messagesPanel.Location = new System.Drawing.Point(12, 42);
            this._messagesPanel.Name = "messagesPanel";
            this._messagesPanel.Size = new System.Drawing.Size(420, 196);
            this._messagesPanel.TabIndex = 4;
            //
            // SettingsConversionUserMessagesDialog
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(444, 283);
            this.Controls.Add(this._messagesPanel);
            this.Controls.Add(this._informationLabel);
            this.Controls.Add(this._okButton);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SettingsConversionUserMessagesDialog";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Settings Conversion";
            this.Shown += new System.EventHandler(this.SettingsConversionUserMessagesDialog_Shown);
            this.ResumeLayout(false);

        }

        #endregion

        public IUserMessages UserMessages
        {
            // The panel itself is handed out, so messages added here are the ones the Shown
            // handler later displays.
            get { return this._messagesPanel; }
        }

        public bool ConversionCompletedWithoutMessages
        {
            get { return !this._messagesPanel.ContainsMessages; }
        }

        public bool AllowSave
        {
            // Only errors block saving; a conversion with warnings or information alone still
            // returns true.
            get { return this._messagesPanel.ErrorCount == 0; }
        }
        
        //-----------------------------------------
        // Private Methods
        //-----------------------------------------
        private void SettingsConversionUserMessagesDialog_Shown(object sender, EventArgs e)
        {
            // The messages are rendered first, then the heading is chosen from ErrorCount, for
            // example 0 errors with 2 warnings gives the "completed" text.
            this._messagesPanel.DisplayMessages();

            if (this._messagesPanel.ErrorCount > 0)
            {
                this._informationLabel.Text = "Conversion failed due to the following errors:";
            }
            else
            {
                this._informationLabel.Text = "Conversion completed.  Please review the following warnings and/or information:";
            }
        }
    }
}
