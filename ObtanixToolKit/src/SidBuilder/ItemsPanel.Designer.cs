namespace Obtanix.ToolKit.SidBuilder {
	partial class ItemsPanel {
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		private System.Windows.Forms.Label _headerLabel;
		private System.Windows.Forms.Panel _propertiesPanel;
		private System.Windows.Forms.Splitter _itemPanelSplitter;
		private DelimitedNameTreeView _delimitedNameTreeView;
		private System.Windows.Forms.PropertyGrid _itemPropertyGrid;
		private System.Windows.Forms.ToolTip _toolTip;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing) {
			if (!IsDisposed) {
				if (disposing && components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this._headerLabel = new System.Windows.Forms.Label();
			this._propertiesPanel = new System.Windows.Forms.Panel();
			this._itemPropertyGrid = new System.Windows.Forms.PropertyGrid();
			this._itemPanelSplitter = new System.Windows.Forms.Splitter();
			this._delimitedNameTreeView = new Obtanix.ToolKit.SidBuilder.DelimitedNameTreeView();
			this._propertiesPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// _headerLabel
			// 
			this._headerLabel.BackColor = System.Drawing.SystemColors.ControlDark;
			this._headerLabel.Dock = System.Windows.Forms.DockStyle.Top;
			this._headerLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this._headerLabel.ForeColor = System.Drawing.SystemColors.Window;
			this._headerLabel.Location = new System.Drawing.Point(0, 0);
			this._headerLabel.Name = "_headerLabel";
			this._headerLabel.Size = new System.Drawing.Size(484, 25);
			this._headerLabel.TabIndex = 18;
			this._headerLabel.Text = "Parameters";
			this._propertiesPanel.Controls.Add(this._itemPropertyGrid);
			this._propertiesPanel.Dock = System.Windows.Forms.DockStyle.Right;
			this._propertiesPanel.Location = new System.Drawing.Point(233, 25);
			this._propertiesPanel.Name = "_propertiesPanel";
			this._propertiesPanel.Size = new System.Drawing.Size(251, 339);
			this._propertiesPanel.TabIndex = 23;
			// 
			// _itemPropertyGrid
			// 
			this._itemPropertyGrid.Cursor = System.Windows.Forms.Cursors.HSplit;
			this._itemPropertyGrid.Dock = System.Windows.Forms.DockStyle.Fill;
			this._itemPropertyGrid.LineColor = System.Drawing.SystemColors.ScrollBar;
			this._itemPropertyGrid.Location = new System.Drawing.Point(0, 0);
			this._itemPropertyGrid.Name = "_itemPropertyGrid";
			this._itemPropertyGrid.Size = new System.Drawing.Size(251, 339);
			this._itemPropertyGrid.TabIndex = 23;
			this._itemPropertyGrid.ToolbarVisible = false;
			this._itemPropertyGrid.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this._itemPropertyGrid_PropertyValueChanged);
			// 
			// _itemPanelSplitter
			// 
			this._itemPanelSplitter.Dock = System.Windows.Forms.DockStyle.Right;
			this._itemPanelSplitter.Location = new System.Drawing.Point(230, 25);
			this._itemPanelSplitter.Name = "_itemPanelSplitter";
			this._itemPanelSplitter.Size = new System.Drawing.Size(3, 339);
			this._itemPanelSplitter.TabIndex = 24;
			this._itemPanelSplitter.TabStop = false;
			// 
			// _delimitedNameTreeView
			// 
			this._delimitedNameTreeView.AllowDrop = true;
			this._delimitedNameTreeView.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this._delimitedNameTreeView.Dock = System.Windows.Forms.DockStyle.Fill;
			this._delimitedNameTreeView.HideSelection = false;
			this._delimitedNameTreeView.ImageIndex = 0;
			this._delimitedNameTreeView.Location = new System.Drawing.Point(0, 25);
			this._delimitedNameTreeView.Name = "_delimitedNameTreeView";
			this._delimitedNameTreeView.PathSeparator = ".";
			this._delimitedNameTreeView.SelectedImageIndex = 0;
			this._delimitedNameTreeView.Size = new System.Drawing.Size(230, 339);
			this._delimitedNameTreeView.Sorted = true;
			this._delimitedNameTreeView.TabIndex = 25;
			this._delimitedNameTreeView.DragDrop += new System.Windows.Forms.DragEventHandler(this._delimitedNameTreeView_DragDrop);
			this._delimitedNameTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this._delimitedNameTreeView_AfterSelect);
			this._delimitedNameTreeView.DragEnter += new System.Windows.Forms.DragEventHandler(this._delimitedNameTreeView_DragEnter);
			this._delimitedNameTreeView.KeyDown += new System.Windows.Forms.KeyEventHandler(this._delimitedNameTreeView_KeyDown);
			// 
			// ItemsPanel
			// 
			this.Controls.Add(this._delimitedNameTreeView);
			this.Controls.Add(this._itemPanelSplitter);
			this.Controls.Add(this._propertiesPanel);
			this.Controls.Add(this._headerLabel);
			this.Name = "ItemsPanel";
			this.Size = new System.Drawing.Size(484, 364);
			this._propertiesPanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion
	}
}
