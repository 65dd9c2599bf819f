namespace Obtanix.ToolKit.SidBuilder.Wizard {
    partial class ArraySelectionPanel {

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing ) {
            base.Dispose( disposing );
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this._centerPanel = new System.Windows.Forms.Panel();
            this._arraysListBox = new System.Windows.Forms.ListBox();
            this._centerSouthPanel = new System.Windows.Forms.Panel();
            this._removeButton = new System.Windows.Forms.Button();
            this._addButton = new System.Windows.Forms.Button();
            this._itemPropertyGrid = new System.Windows.Forms.PropertyGrid();
            this._centerSouthWestPanel = new System.Windows.Forms.Panel();
            this._centerPanel.SuspendLayout();
            this._centerSouthPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // _centerPanel
            // 
            this._centerPanel.Controls.Add(this._arraysListBox);
            this._centerPanel.Controls.Add(this._centerSouthPanel);
            this._centerPanel.Controls.Add(this._itemPropertyGrid);
            this._centerPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this._centerPanel.Location = new System.Drawing.Point(0, 0);
            this._centerPanel.Name = "_centerPanel";
            this._centerPanel.Padding = new System.Windows.Forms.Padding(0, 25, 0, 0);
            this._centerPanel.Size = new System.Drawing.Size(484, 364);
            this._centerPanel.TabIndex = 14;
            // 
            // _arraysListBox
            // 
            this._arraysListBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this._arraysListBox.Location = new System.Drawing.Point(0, 25);
            this._arraysListBox.Name = "_arraysListBox";
            this._arraysListBox.Size = new System.Drawing.Size(309, 309);
            this._arraysListBox.TabIndex = 23;
            this._arraysListBox.SelectedIndexChanged += new System.EventHandler(this._arraysListBox_SelectedIndexChanged);
            // 
            // _centerSouthPanel
            // 
            this._centerSouthPanel.Controls.Add(this._removeButton);
            this._centerSouthPanel.Controls.Add(this._addButton);
            this._centerSouthPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this._centerSouthPanel.Location = new System.Drawing.Point(0, 334);
            this._centerSouthPanel.Name = "_centerSouthPanel";
            this._centerSouthPanel.Size = new System.Drawing.Size(309, 30);
            this._centerSouthPanel.TabIndex = 22;
            // 
            // _removeButton
            // 
            this._removeButton.Location = new System.Drawing.Point(88, 4);
            this._removeButton.Name = "_removeButton";
            this._removeButton.Size = new System.Drawing.Size(72, 24);
            this._removeButton.TabIndex = 22;
            this._removeButton.Text = "Remove";
            this._removeButton.Click += new System.EventHandler(this._removeButton_Click);
            // 
            // _addButton
            // 
            this._addButton.Location = new System.Drawing.Point(8, 4);
            this._addButton.Name = "_addButton";
            this._addButton.Size = new System.Drawing.Size(72, 24);
            this._addButton.TabIndex = 21;
            this._addButton.Text = "New Array";
            this._addButton.Click += new System.EventHandler(this._addButton_Click);
            // 
            // _itemPropertyGrid
            // 
            this._itemPropertyGrid.Dock = System.Windows.Forms.DockStyle.Right;
            this._itemPropertyGrid.LineColor = System.Drawing.SystemColors.ScrollBar;
            this._itemPropertyGrid.Location = new System.Drawing.Point(309, 25);
            this._itemPropertyGrid.Name = "_itemPropertyGrid";
            this._itemPropertyGrid.PropertySort = System.Windows.Forms.PropertySort.Categorized;
            this._itemPropertyGrid.Size = new System.Drawing.Size(175, 339);
            this._itemPropertyGrid.TabIndex = 15;
            this._itemPropertyGrid.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this._itemPropertyGrid_PropertyValueChanged);
            // 
            // _centerSouthWestPanel
            // 
            this._centerSouthWestPanel.Location = new System.Drawing.Point(188, 16);
            this._centerSouthWestPanel.Name = "_centerSouthWestPanel";
            this._centerSouthWestPanel.Size = new System.Drawing.Size(200, 30);
            this._centerSouthWestPanel.TabIndex = 23;
            // 
            // ArraySelectionPanel
            // 
            this.Controls.Add(this._centerPanel);
            this.Name = "ArraySelectionPanel";
            this.Size = new System.Drawing.Size(484, 364);
            this._centerPanel.ResumeLayout(false);
            this._centerSouthPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel _centerPanel;
        private System.Windows.Forms.PropertyGrid _itemPropertyGrid;
        private System.Windows.Forms.Panel _centerSouthPanel;
        private System.Windows.Forms.Button _removeButton;
        private System.Windows.Forms.Panel _centerSouthWestPanel;
        private System.Windows.Forms.Button _addButton;
        private System.Windows.Forms.ListBox _arraysListBox;
    }
}
