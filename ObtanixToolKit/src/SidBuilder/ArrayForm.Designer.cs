namespace Obtanix.ToolKit.SidBuilder {
	partial class ArrayForm {
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container _components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing && _components != null) {
				_components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this._panel1 = new System.Windows.Forms.Panel();
			this._oKButton = new System.Windows.Forms.Button();
			this._centerPanel = new System.Windows.Forms.Panel();
			this._arraysListBox = new System.Windows.Forms.ListBox();
			this._centerSouthPanel = new System.Windows.Forms.Panel();
			this._removeButton = new System.Windows.Forms.Button();
			this._addButton = new System.Windows.Forms.Button();
			this._itemPropertyGrid = new System.Windows.Forms.PropertyGrid();
			this._panel1.SuspendLayout();
			this._centerPanel.SuspendLayout();
			this._centerSouthPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// _panel1
			// 
			this._panel1.Controls.Add(this._oKButton);
			this._panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this._panel1.Location = new System.Drawing.Point(0, 361);
			this._panel1.Name = "panel1";
			this._panel1.Size = new System.Drawing.Size(472, 36);
			this._panel1.TabIndex = 28;
			// 
			// _oKButton
			// 
			this._oKButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this._oKButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this._oKButton.Location = new System.Drawing.Point(368, 8);
			this._oKButton.Name = "_oKButton";
			this._oKButton.Size = new System.Drawing.Size(75, 23);
			this._oKButton.TabIndex = 0;
			this._oKButton.Text = "&OK";
			// 
			// _centerPanel
			// 
			this._centerPanel.Controls.Add(this._arraysListBox);
			this._centerPanel.Controls.Add(this._centerSouthPanel);
			this._centerPanel.Controls.Add(this._itemPropertyGrid);
			this._centerPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this._centerPanel.Location = new System.Drawing.Point(0, 0);
			this._centerPanel.Name = "_centerPanel";
			this._centerPanel.Size = new System.Drawing.Size(472, 361);
			this._centerPanel.TabIndex = 29;
			// 
			// _arraysListBox
			// 
			this._arraysListBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this._arraysListBox.Location = new System.Drawing.Point(0, 0);
			this._arraysListBox.Name = "_arraysListBox";
			this._arraysListBox.Size = new System.Drawing.Size(297, 331);
			this._arraysListBox.Sorted = true;
			this._arraysListBox.TabIndex = 29;
			this._arraysListBox.SelectedIndexChanged += new System.EventHandler(this._arraysListBox_SelectedIndexChanged);
			// 
			// _centerSouthPanel
			// 
			this._centerSouthPanel.Controls.Add(this._removeButton);
			this._centerSouthPanel.Controls.Add(this._addButton);
			this._centerSouthPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this._centerSouthPanel.Location = new System.Drawing.Point(0, 331);
			this._centerSouthPanel.Name = "_centerSouthPanel";
			this._centerSouthPanel.Size = new System.Drawing.Size(297, 30);
			this._centerSouthPanel.TabIndex = 28;
			// 
			// _removeButton
			// 
			this._removeButton.Enabled = false;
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
			this._itemPropertyGrid.Location = new System.Drawing.Point(297, 0);
			this._itemPropertyGrid.Name = "_itemPropertyGrid";
			this._itemPropertyGrid.PropertySort = System.Windows.Forms.PropertySort.Categorized;
			this._itemPropertyGrid.Size = new System.Drawing.Size(175, 361);
			this._itemPropertyGrid.TabIndex = 27;
			// 
			// ArrayForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(472, 397);
			this.ControlBox = false;
			this.Controls.Add(this._centerPanel);
			this.Controls.Add(this._panel1);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ArrayForm";
			this.Text = "Arrays";
			this._panel1.ResumeLayout(false);
			this._centerPanel.ResumeLayout(false);
			this._centerSouthPanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private System.Windows.Forms.Panel _panel1;
		private System.Windows.Forms.Button _oKButton;
		private System.Windows.Forms.Panel _centerPanel;
		private System.Windows.Forms.ListBox _arraysListBox;
		private System.Windows.Forms.Panel _centerSouthPanel;
		private System.Windows.Forms.Button _removeButton;
		private System.Windows.Forms.Button _addButton;
		private System.Windows.Forms.PropertyGrid _itemPropertyGrid;
	}
}
