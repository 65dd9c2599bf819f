namespace Obtanix.ToolKit {
    partial class ComponentsPanel {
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ComponentsPanel));
            System.Windows.Forms.ListViewItem listViewItem125 = new System.Windows.Forms.ListViewItem("Pointer", 0);
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this._treeView = new Obtanix.ToolKit.DelimitedNameTreeView();
            this._devicesComboBox = new Obtanix.ToolKit.ImageComboBox();
            this._imageList = new System.Windows.Forms.ImageList(this.components);
            this._deviceLabel = new System.Windows.Forms.Label();
            this.colorizableGroupPanel1 = new Obtanix.ToolKit.Tool.ColorizableGroupPanel();
            this._availableComponentsListView = new System.Windows.Forms.ListView();
            this.colorizableGroupPanel2 = new Obtanix.ToolKit.Tool.ColorizableGroupPanel();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 3);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this._treeView);
            this.splitContainer1.Panel1.Controls.Add(this._devicesComboBox);
            this.splitContainer1.Panel1.Controls.Add(this._deviceLabel);
            this.splitContainer1.Panel1.Controls.Add(this.colorizableGroupPanel1);
            this.splitContainer1.Panel1MinSize = 100;
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this._availableComponentsListView);
            this.splitContainer1.Panel2.Controls.Add(this.colorizableGroupPanel2);
            this.splitContainer1.Panel2MinSize = 100;
            this.splitContainer1.Size = new System.Drawing.Size(310, 664);
            this.splitContainer1.SplitterDistance = 471;
            this.splitContainer1.TabIndex = 35;
            // 
            // _treeView
            // 
            this._treeView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._treeView.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._treeView.HideSelection = false;
            this._treeView.ImageIndex = 0;
            this._treeView.Indent = 19;
            this._treeView.ItemHeight = 18;
            this._treeView.Location = new System.Drawing.Point(14, 79);
            this._treeView.Name = "_treeView";
            this._treeView.PathSeparator = ".";
            this._treeView.SelectedImageIndex = 0;
            this._treeView.SelectedNodes = ((System.Collections.Generic.List<System.Windows.Forms.TreeNode>)(resources.GetObject("_treeView.SelectedNodes")));
            this._treeView.Size = new System.Drawing.Size(284, 374);
            this._treeView.Sorted = true;
            this._treeView.TabIndex = 40;
            // 
            // _devicesComboBox
            // 
            this._devicesComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._devicesComboBox.FormattingEnabled = true;
            this._devicesComboBox.ImageList = this._imageList;
            this._devicesComboBox.ItemHeight = 16;
            this._devicesComboBox.Location = new System.Drawing.Point(14, 52);
            this._devicesComboBox.MaxDropDownItems = 16;
            this._devicesComboBox.Name = "_devicesComboBox";
            this._devicesComboBox.Size = new System.Drawing.Size(284, 22);
            this._devicesComboBox.TabIndex = 38;
            this._devicesComboBox.SelectedIndexChanged += new System.EventHandler(this._devicesComboBox_SelectedIndexChanged);
            // 
            // _imageList
            // 
            this._imageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this._imageList.ImageSize = new System.Drawing.Size(16, 16);
            this._imageList.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // _deviceLabel
            // 
            this._deviceLabel.AutoSize = true;
            this._deviceLabel.BackColor = System.Drawing.SystemColors.Window;
            this._deviceLabel.Location = new System.Drawing.Point(12, 36);
            this._deviceLabel.Name = "_deviceLabel";
            this._deviceLabel.Size = new System.Drawing.Size(44, 13);
            this._deviceLabel.TabIndex = 39;
            this._deviceLabel.Text = "Device:";
            // 
            // colorizableGroupPanel1
            // 
            this.colorizableGroupPanel1.BorderColor = System.Drawing.SystemColors.ActiveCaption;
            this.colorizableGroupPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.colorizableGroupPanel1.FillColor = System.Drawing.SystemColors.Window;
            this.colorizableGroupPanel1.GradientFillHeader = true;
            this.colorizableGroupPanel1.HeaderBorderColor = System.Drawing.Color.Transparent;
            this.colorizableGroupPanel1.HeaderColor = System.Drawing.SystemColors.ActiveCaption;
            this.colorizableGroupPanel1.HeaderText = "Parameter Explorer";
            this.colorizableGroupPanel1.HeaderTextColor = System.Drawing.SystemColors.Window;
            this.colorizableGroupPanel1.HeaderTextFont = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.colorizableGroupPanel1.Location = new System.Drawing.Point(0, 0);
            this.colorizableGroupPanel1.Name = "colorizableGroupPanel1";
            this.colorizableGroupPanel1.Size = new System.Drawing.Size(310, 471);
            this.colorizableGroupPanel1.TabIndex = 35;
            // 
            // _availableComponentsListView
            // 
            this._availableComponentsListView.Activation = System.Windows.Forms.ItemActivation.OneClick;
            this._availableComponentsListView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._availableComponentsListView.AutoArrange = false;
            this._availableComponentsListView.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._availableComponentsListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this._availableComponentsListView.Items.AddRange(new System.Windows.Forms.ListViewItem[] {
            listViewItem125});
            this._availableComponentsListView.LabelWrap = false;
            this._availableComponentsListView.Location = new System.Drawing.Point(14, 40);
            this._availableComponentsListView.MultiSelect = false;
            this._availableComponentsListView.Name = "_availableComponentsListView";
            this._availableComponentsListView.ShowGroups = false;
            this._availableComponentsListView.Size = new System.Drawing.Size(282, 135);
            this._availableComponentsListView.TabIndex = 37;
            this._availableComponentsListView.UseCompatibleStateImageBehavior = false;
            this._availableComponentsListView.View = System.Windows.Forms.View.List;
            this._availableComponentsListView.MouseClick += new System.Windows.Forms.MouseEventHandler(this._availableComponentsListView_MouseClick);
            // 
            // colorizableGroupPanel2
            // 
            this.colorizableGroupPanel2.BorderColor = System.Drawing.SystemColors.ActiveCaption;
            this.colorizableGroupPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.colorizableGroupPanel2.FillColor = System.Drawing.SystemColors.Window;
            this.colorizableGroupPanel2.GradientFillHeader = true;
            this.colorizableGroupPanel2.HeaderBorderColor = System.Drawing.Color.Transparent;
            this.colorizableGroupPanel2.HeaderColor = System.Drawing.SystemColors.ActiveCaption;
            this.colorizableGroupPanel2.HeaderText = "Components";
            this.colorizableGroupPanel2.HeaderTextColor = System.Drawing.SystemColors.Window;
            this.colorizableGroupPanel2.HeaderTextFont = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.colorizableGroupPanel2.Location = new System.Drawing.Point(0, 0);
            this.colorizableGroupPanel2.Name = "colorizableGroupPanel2";
            this.colorizableGroupPanel2.Size = new System.Drawing.Size(310, 189);
            this.colorizableGroupPanel2.TabIndex = 0;
            // 
            // ComponentsPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.splitContainer1);
            this.Name = "ComponentsPanel";
            this.Padding = new System.Windows.Forms.Padding(0, 3, 0, 0);
            this.Size = new System.Drawing.Size(310, 667);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel1.PerformLayout();
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        private System.Windows.Forms.SplitContainer splitContainer1;
        private Tool.ColorizableGroupPanel colorizableGroupPanel1;
        private Tool.ColorizableGroupPanel colorizableGroupPanel2;
        private Obtanix.ToolKit.ImageComboBox _devicesComboBox;
        private System.Windows.Forms.Label _deviceLabel;
        private System.Windows.Forms.ListView _availableComponentsListView;
        private DelimitedNameTreeView _treeView;
        private System.Windows.Forms.ImageList _imageList;
    }
}
