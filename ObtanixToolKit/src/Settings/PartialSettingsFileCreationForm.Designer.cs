namespace Obtanix.ToolKit.Settings
{
    partial class PartialSettingsFileCreationForm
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PartialSettingsFileCreationForm));
            this._imageList = new System.Windows.Forms.ImageList(this.components);
            this._cancelButton = new System.Windows.Forms.Button();
            this._okButton = new System.Windows.Forms.Button();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this._settingsSeparator = new Obtanix.ToolKit.Tool.Separator();
            this._treeView = new DelimitedNameTreeView();
            this.separator1 = new Obtanix.ToolKit.Tool.Separator();
            this._notesTextBox = new System.Windows.Forms.TextBox();
            this.separator3 = new Obtanix.ToolKit.Tool.Separator();
            this._settingsFileLoadMessagePanel = new SettingsFileLoadMessagePanel();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // _imageList
            // 
            this._imageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this._imageList.ImageSize = new System.Drawing.Size(16, 16);
            this._imageList.TransparentColor = System.Drawing.Color.Empty;
            // 
            // _cancelButton
            // 
            this._cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._cancelButton.Location = new System.Drawing.Point(520, 475);
            this._cancelButton.Name = "_cancelButton";
            this._cancelButton.Size = new System.Drawing.Size(75, 23);
            this._cancelButton.TabIndex = 1;
            this._cancelButton.Text = "&Cancel";
            this._cancelButton.UseVisualStyleBackColor = true;
            this._cancelButton.Click += new System.EventHandler(this._cancelButton_Click);
            // 
            // _okButton
            // 
            this._okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._okButton.Location = new System.Drawing.Point(439, 475);
            this._okButton.Name = "_okButton";
            this._okButton.Size = new System.Drawing.Size(75, 23);
            this._okButton.TabIndex = 2;
            this._okButton.Text = "&OK";
            this._okButton.UseVisualStyleBackColor = true;
            this._okButton.Click += new System.EventHandler(this._okButton_Click);
            // 
            // splitContainer1
            // 
            this.splitContainer1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.splitContainer1.Location = new System.Drawing.Point(8, 12);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this._settingsSeparator);
            this.splitContainer1.Panel1.Controls.Add(this._treeView);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.separator1);
            this.splitContainer1.Panel2.Controls.Add(this._notesTextBox);
            this.splitContainer1.Size = new System.Drawing.Size(600, 373);
            this.splitContainer1.SplitterDistance = 256;
            this.splitContainer1.TabIndex = 7;
            // 
            // _settingsSeparator
            // 
            this._settingsSeparator.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this._settingsSeparator.LineColor = System.Drawing.SystemColors.ControlDark;
            this._settingsSeparator.Location = new System.Drawing.Point(0, 3);
            this._settingsSeparator.Name = "_settingsSeparator";
            this._settingsSeparator.Size = new System.Drawing.Size(600, 14);
            this._settingsSeparator.TabIndex = 9;
            this._settingsSeparator.TabStop = false;
            this._settingsSeparator.Text = "Settings";
            // 
            // _treeView
            // 
            this._treeView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this._treeView.CheckBoxes = true;
            this._treeView.ImageIndex = 0;
            this._treeView.Location = new System.Drawing.Point(6, 23);
            this._treeView.Name = "_treeView";
            this._treeView.SelectedImageIndex = 0;
            this._treeView.SelectedNodes = ((System.Collections.Generic.List<System.Windows.Forms.TreeNode>)(resources.GetObject("_treeView.SelectedNodes")));
            this._treeView.Size = new System.Drawing.Size(591, 230);
            this._treeView.TabIndex = 1;
            this._treeView.Sorted = true;
            // 
            // separator1
            // 
            this.separator1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.separator1.LineColor = System.Drawing.SystemColors.ControlDark;
            this.separator1.Location = new System.Drawing.Point(0, 3);
            this.separator1.Name = "separator1";
            this.separator1.Size = new System.Drawing.Size(600, 14);
            this.separator1.TabIndex = 8;
            this.separator1.TabStop = false;
            this.separator1.Text = "Notes";
            // 
            // _notesTextBox
            // 
            this._notesTextBox.AcceptsReturn = true;
            this._notesTextBox.AcceptsTab = true;
            this._notesTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this._notesTextBox.Location = new System.Drawing.Point(6, 22);
            this._notesTextBox.Multiline = true;
            this._notesTextBox.Name = "_notesTextBox";
            this._notesTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this._notesTextBox.Size = new System.Drawing.Size(591, 83);
            this._notesTextBox.TabIndex = 7;
            this._notesTextBox.TabStop = false;
            // 
            // separator3
            // 
            this.separator3.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.separator3.LineColor = System.Drawing.SystemColors.ControlDark;
            this.separator3.Location = new System.Drawing.Point(8, 465);
            this.separator3.Name = "separator3";
            this.separator3.Size = new System.Drawing.Size(600, 5);
            this.separator3.TabIndex = 9;
            this.separator3.TabStop = false;
            // 
            // _settingsFileLoadMessagePanel
            // 
            this._settingsFileLoadMessagePanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this._settingsFileLoadMessagePanel.Location = new System.Drawing.Point(8, 391);
            this._settingsFileLoadMessagePanel.Name = "_settingsFileLoadMessagePanel";
            this._settingsFileLoadMessagePanel.Size = new System.Drawing.Size(600, 68);
            this._settingsFileLoadMessagePanel.TabIndex = 10;
            // 
            // PartialSettingsFileCreationForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(618, 510);
            this.Controls.Add(this._settingsFileLoadMessagePanel);
            this.Controls.Add(this.separator3);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this._okButton);
            this.Controls.Add(this._cancelButton);
            this.Name = "PartialSettingsFileCreationForm";
            this.Text = "Create Partial Settings File";
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.Panel2.PerformLayout();
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ImageList _imageList;
        private System.Windows.Forms.Button _cancelButton;
        private System.Windows.Forms.Button _okButton;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private DelimitedNameTreeView _treeView;
        private Obtanix.ToolKit.Tool.Separator separator1;
        private System.Windows.Forms.TextBox _notesTextBox;
        private Obtanix.ToolKit.Tool.Separator _settingsSeparator;
        private Obtanix.ToolKit.Tool.Separator separator3;
        private SettingsFileLoadMessagePanel _settingsFileLoadMessagePanel;
    }
}
