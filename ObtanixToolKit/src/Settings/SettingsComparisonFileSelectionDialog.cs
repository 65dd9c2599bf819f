/*
 * Lets the user pick two settings files to compare and exposes their full paths through File1Name
 * and File2Name. Each Browse button opens a file picker that shows only
 * SettingsManagerService.SettingsFileFilter files and starts in the configured settings directory,
 * then writes the chosen path into its label. After each completed pick, FileNameChanged checks
 * both labels, so OK, disabled at start, turns on only once both paths are set. OK and Cancel
 * close the form through their DialogResult.
 */
using System;
using System.Windows.Forms;
using Obtanix.ToolKit.Properties;

namespace Obtanix.ToolKit.Settings
{
    public class SettingsComparisonFileSelectionDialog : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// The label's Text is the only store of the File 1 selection; File1Name returns it
        /// unchanged.
        /// </summary>
        private Tool.OrientableLabel orientableLabel1;
        private System.Windows.Forms.Label _messageLabel;
        private System.Windows.Forms.Button _browse1Button;
        private System.Windows.Forms.Label _file1Label;
        private System.Windows.Forms.Label _file2Label;
        private Tool.OrientableLabel orientableLabel2;
        private System.Windows.Forms.Button _browse2Button;
        private System.Windows.Forms.Button _okButton;
        private System.Windows.Forms.Button _cancelButton;

        public SettingsComparisonFileSelectionDialog() : base()
        {
            this.InitializeComponent();
            this.Icon = ToolKit.Properties.Resources.ToolkitDocIcon;
        }

        /// <summary>
        /// Returns what the label shows, which the dialog sets only from a completed Browse.
        /// </summary>
        public string File1Name { get { return orientableLabel1.Text; } }
        public string File2Name { get { return orientableLabel2.Text; } }

        /// <summary>
        /// Needs both paths to be non-empty; choosing the same file twice still enables OK, as the
        /// paths are never compared.
        /// </summary>
        private void FileNameChanged()
        {
            _okButton.Enabled = (!string.IsNullOrEmpty(orientableLabel1.Text) && !string.IsNullOrEmpty(orientableLabel2.Text));
        }

        private void _browse1Button_Click(object sender, EventArgs e)
        {
            //Open OpenFileDialog to allow the user to locate the file
            OpenFileDialog openFileDlg = new OpenFileDialog();
            openFileDlg.Title = "Select File1 for comparison.";
            openFileDlg.Filter = SettingsManagerService.SettingsFileFilter;
            openFileDlg.InitialDirectory = ApplicationProperties.Singleton.SettingsFileDirectory;

            // Disposes the picker once its path has been copied into the label.
            using (openFileDlg)
            {
                // Returning here leaves both the label and the OK state unchanged, so an earlier
                // pick stays in place.
                if (openFileDlg.ShowDialog() == DialogResult.Cancel)
                {
                    return;
                }

                orientableLabel1.Text = openFileDlg.FileName;
            }

            FileNameChanged();
        }

        /// <summary>
        /// Same steps as the File 1 handler, but fills orientableLabel2.
        /// </summary>
        private void _browse2Button_Click(object sender, EventArgs e)
        {
            //Open OpenFileDialog to allow the user to locate the file
            OpenFileDialog openFileDlg = new OpenFileDialog();
            openFileDlg.Title = "Select File2 for comparison.";
            openFileDlg.Filter = SettingsManagerService.SettingsFileFilter;
            openFileDlg.InitialDirectory = ApplicationProperties.Singleton.SettingsFileDirectory;

            using (openFileDlg)
            {
                if (openFileDlg.ShowDialog() == DialogResult.Cancel)
                {
                    return;
                }

                orientableLabel2.Text = openFileDlg.FileName;
            }

            FileNameChanged();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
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
            this._messageLabel = new System.Windows.Forms.Label();
            this._browse1Button = new System.Windows.Forms.Button();
            this._file1Label = new System.Windows.Forms.Label();
            this._file2Label = new System.Windows.Forms.Label();
            this._browse2Button = new System.Windows.Forms.Button();
            this._okButton = new System.Windows.Forms.Button();
            this._cancelButton = new System.Windows.Forms.Button();
            this.orientableLabel2 = new Obtanix.ToolKit.Tool.OrientableLabel();
            this.orientableLabel1 = new Obtanix.ToolKit.Tool.OrientableLabel();
            this.SuspendLayout();
            // 
            // _messageLabel
            // 
            this._messageLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._messageLabel.Location = new System.Drawing.Point(12, 9);
            this._messageLabel.Name = "_messageLabel";
            this._messageLabel.Size = new System.Drawing.Size(404, 19);
            this._messageLabel.TabIndex = 8;
            this._messageLabel.Text = "Click \'Browse\' to select the two files to compare.";
            // 
            // _browse1Button
            // 
            this._browse1Button.Location = new System.Drawing.Point(341, 36);
            this._browse1Button.Name = "_browse1Button";
            this._browse1Button.Size = new System.Drawing.Size(75, 23);
            this._browse1Button.TabIndex = 7;
            this._browse1Button.Text = "&Browse...";
            this._browse1Button.Click += new System.EventHandler(this._browse1Button_Click);
            // 
            // _file1Label
            // 
            this._file1Label.AutoSize = true;
            this._file1Label.Location = new System.Drawing.Point(13, 41);
            this._file1Label.Name = "_file1Label";
            this._file1Label.Size = new System.Drawing.Size(35, 13);
            this._file1Label.TabIndex = 11;
            this._file1Label.Text = "File 1:";
            // 
            // _file2Label
            // 
            this._file2Label.AutoSize = true;
            this._file2Label.Location = new System.Drawing.Point(13, 75);
            this._file2Label.Name = "_file2Label";
            this._file2Label.Size = new System.Drawing.Size(35, 13);
            this._file2Label.TabIndex = 15;
            this._file2Label.Text = "File 2:";
            // 
            // _browse2Button
            // 
            this._browse2Button.Location = new System.Drawing.Point(341, 70);
            this._browse2Button.Name = "_browse2Button";
            this._browse2Button.Size = new System.Drawing.Size(75, 23);
            this._browse2Button.TabIndex = 12;
            this._browse2Button.Text = "&Browse...";
            this._browse2Button.Click += new System.EventHandler(this._browse2Button_Click);
            // 
            // _okButton
            // 
            this._okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._okButton.Enabled = false;
            this._okButton.Location = new System.Drawing.Point(251, 115);
            this._okButton.Name = "_okButton";
            this._okButton.Size = new System.Drawing.Size(75, 23);
            this._okButton.TabIndex = 16;
            this._okButton.Text = "&OK";
            this._okButton.UseVisualStyleBackColor = true;
            // 
            // _cancelButton
            // 
            this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._cancelButton.Location = new System.Drawing.Point(332, 115);
            this._cancelButton.Name = "_cancelButton";
            this._cancelButton.Size = new System.Drawing.Size(75, 23);
            this._cancelButton.TabIndex = 17;
            this._cancelButton.Text = "&Cancel";
            this._cancelButton.UseVisualStyleBackColor = true;
            // 
            // orientableLabel2
            // 
            this.orientableLabel2.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.orientableLabel2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.orientableLabel2.Location = new System.Drawing.Point(54, 70);
            this.orientableLabel2.Name = "orientableLabel2";
            this.orientableLabel2.Size = new System.Drawing.Size(281, 23);
            this.orientableLabel2.TabIndex = 14;
            this.orientableLabel2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.orientableLabel2.TextFormat = Obtanix.ToolKit.Tool.OrientableLabel.StringFormats.NoWrap;
            this.orientableLabel2.TextTrimming = System.Drawing.StringTrimming.EllipsisPath;
            this.orientableLabel2.UseMnemonic = false;
            // 
            // orientableLabel1
            // 
            this.orientableLabel1.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.orientableLabel1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.orientableLabel1.Location = new System.Drawing.Point(54, 36);
            this.orientableLabel1.Name = "orientableLabel1";
            this.orientableLabel1.Size = new System.Drawing.Size(281, 23);
            this.orientableLabel1.TabIndex = 10;
            this.orientableLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.orientableLabel1.TextFormat = Obtanix.ToolKit.Tool.OrientableLabel.StringFormats.NoWrap;
            this.orientableLabel1.TextTrimming = System.Drawing.StringTrimming.EllipsisPath;
            this.orientableLabel1.UseMnemonic = false;
            // 
            // SettingsComparisonFileSelectionDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(428, 150);
            this.Controls.Add(this._cancelButton);
            this.Controls.Add(this._okButton);
            this.Controls.Add(this._file2Label);
            this.Controls.Add(this.orientableLabel2);
            this.Controls.Add(this._browse2Button);
            this.Controls.Add(this._file1Label);
            this.Controls.Add(this.orientableLabel1);
            this.Controls.Add(this._messageLabel);
            this.Controls.Add(this._browse1Button);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SettingsComparisonFileSelectionDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Compare Settings File Differences";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
