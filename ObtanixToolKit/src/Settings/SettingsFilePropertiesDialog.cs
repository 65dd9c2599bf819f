/*
 * Builds a fixed-size, read-only "Properties" dialog that shows a settings file's name,
 * application description, SID specification and format version as tab-separated lines, with a
 * Close button that returns DialogResult.OK.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using Obtanix.Settings;

namespace Obtanix.ToolKit.Settings
{
    /// <summary>
    /// Class that displays a dialog containing the properties of a .set file
    /// </summary>
    public class SettingsFilePropertiesDialog : Form
    {
        /// <summary>
        /// The container
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// The close button
        /// </summary>
        private System.Windows.Forms.Button _closeButton;

        /// <summary>
        /// The rich text box
        /// </summary>
        private System.Windows.Forms.RichTextBox _propertiesTextBox;

        /// <summary>
        /// Disposes the specified disposing.
        /// </summary>
        /// <param name="disposing">if set to <c>true</c> [disposing].</param>
        protected override void Dispose(bool disposing)
        {
            //Clean up any resources being used.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Initializes the component.
        /// </summary>
        private void InitializeComponent()
        {
            this._closeButton = new System.Windows.Forms.Button();
            this._propertiesTextBox = new System.Windows.Forms.RichTextBox();
            this.SuspendLayout();
            // 
            // _closeButton
            // 
            this._closeButton.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
            this._closeButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._closeButton.Location = new System.Drawing.Point(315, 106);
            this._closeButton.Name = "_closeButton";
            this._closeButton.Size = new System.Drawing.Size(75, 23);
            this._closeButton.TabIndex = 0;
            this._closeButton.Text = "&Close";
            this._closeButton.UseVisualStyleBackColor = true;
            // 
            // _propertiesTextBox
            // 
            this._propertiesTextBox.Anchor = ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right));
            this._propertiesTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._propertiesTextBox.Location = new System.Drawing.Point(12, 12);
            this._propertiesTextBox.Name = "_propertiesTextBox";
            this._propertiesTextBox.ReadOnly = true;
            this._propertiesTextBox.Size = new System.Drawing.Size(378, 88);
            this._propertiesTextBox.TabIndex = 1;
            this._propertiesTextBox.Text = "";
            this._propertiesTextBox.WordWrap = false;
            // 
            // SettingsFilePropertiesDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(402, 141);
            this.ControlBox = false;
            this.Controls.Add(this._propertiesTextBox);
            this.Controls.Add(this._closeButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "SettingsFilePropertiesDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Properties";
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsFilePropertiesDialog"/> class.
        /// </summary>
        /// <param name="settingsFile">The settings file.</param>
        public SettingsFilePropertiesDialog(SettingsFile settingsFile)
        {
            // Must run first, because it creates _propertiesTextBox, which the end of this
            // constructor writes to.
            InitializeComponent();

            string fileName = string.Empty;
            string sidDescription = settingsFile.ApplicationDescription;
            int formatVersion = 20;
            string sidSpecification = settingsFile.SidSpecification;

            if (settingsFile.FilePath != null)
            {
                // Keeps the text after the last backslash, so "dir\x.set" becomes "x.set"; with no
                // backslash, LastIndexOf returns -1, +1 gives 0, and the whole path is kept.
                fileName = settingsFile.FilePath.Substring(settingsFile.FilePath.LastIndexOf('\\') + 1);
                formatVersion = settingsFile.Version;
            }

            // When there is no path, fileName stays empty and the caption is just " Properties".
            this.Text = fileName + " Properties";

            _propertiesTextBox.Text = "File Name:\t\t" + fileName + "\nSID Description:\t\t" + sidDescription +
                "\nSID Specification:\t\t" + sidSpecification + "\nFormat Version:\t\t" + formatVersion;
        }
    }
}
