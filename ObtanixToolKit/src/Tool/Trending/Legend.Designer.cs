namespace Obtanix.ToolKit.Tool.Trending
{
	partial class Legend
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		#region Component Designer generated code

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
			_plotCollection.ListChanged -= new PlotCollection.PlotListChangedEventHandler(_plotCollection_ListChanged);
			base.Dispose(disposing);
		}

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
			this._dataGridView = new System.Windows.Forms.DataGridView();
			this._imageColumn = new System.Windows.Forms.DataGridViewImageColumn();
			this._nameColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this._valueColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this._unitsColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this._minColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this._maxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this._lastColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.dataGridViewImageColumn1 = new System.Windows.Forms.DataGridViewImageColumn();
			((System.ComponentModel.ISupportInitialize)(this._dataGridView)).BeginInit();
			this.SuspendLayout();
			// 
			// _dataGridView
			// 
			this._dataGridView.AllowUserToAddRows = false;
			this._dataGridView.AllowUserToDeleteRows = false;
			this._dataGridView.AllowUserToResizeRows = false;
			dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
			this._dataGridView.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle1;
			this._dataGridView.BackgroundColor = System.Drawing.SystemColors.Window;
			this._dataGridView.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this._dataGridView.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
			this._dataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this._imageColumn,
            this._nameColumn,
            this._valueColumn,
            this._unitsColumn,
            this._minColumn,
            this._maxColumn,
            this._lastColumn});
			this._dataGridView.Dock = System.Windows.Forms.DockStyle.Fill;
			this._dataGridView.Location = new System.Drawing.Point(0, 0);
			this._dataGridView.MultiSelect = false;
			this._dataGridView.Name = "_dataGridView";
			this._dataGridView.ReadOnly = true;
			this._dataGridView.RowHeadersVisible = false;
			this._dataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this._dataGridView.Size = new System.Drawing.Size(635, 69);
			this._dataGridView.TabIndex = 0;
			this._dataGridView.DoubleClick += new System.EventHandler(this._dataGridView_DoubleClick);
			this._dataGridView.CellMouseDown += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this._dataGridView_CellMouseDown);
			this._dataGridView.SelectionChanged += new System.EventHandler(this._dataGridView_SelectionChanged);
			// 
			// _imageColumn
			// 
			this._imageColumn.HeaderText = "";
			this._imageColumn.MinimumWidth = 30;
			this._imageColumn.Name = "_imageColumn";
			this._imageColumn.ReadOnly = true;
			this._imageColumn.Width = 30;
			// 
			// _nameColumn
			// 
			this._nameColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
			this._nameColumn.HeaderText = "Name";
			this._nameColumn.Name = "_nameColumn";
			this._nameColumn.ReadOnly = true;
			this._nameColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			this._nameColumn.Width = 41;
			// 
			// _valueColumn
			// 
			dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
			this._valueColumn.DefaultCellStyle = dataGridViewCellStyle2;
			this._valueColumn.HeaderText = "Value";
			this._valueColumn.Name = "_valueColumn";
			this._valueColumn.ReadOnly = true;
			this._valueColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			this._valueColumn.Width = 65;
			// 
			// _unitsColumn
			// 
			this._unitsColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
			this._unitsColumn.HeaderText = "Units";
			this._unitsColumn.Name = "_unitsColumn";
			this._unitsColumn.ReadOnly = true;
			this._unitsColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			this._unitsColumn.Width = 37;
			// 
			// _minColumn
			// 
			dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
			this._minColumn.DefaultCellStyle = dataGridViewCellStyle3;
			this._minColumn.HeaderText = "Minimum";
			this._minColumn.Name = "_minColumn";
			this._minColumn.ReadOnly = true;
			this._minColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			this._minColumn.Width = 65;
			// 
			// _maxColumn
			// 
			dataGridViewCellStyle4.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
			this._maxColumn.DefaultCellStyle = dataGridViewCellStyle4;
			this._maxColumn.HeaderText = "Maximum";
			this._maxColumn.Name = "_maxColumn";
			this._maxColumn.ReadOnly = true;
			this._maxColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			this._maxColumn.Width = 65;
			// 
			// _lastColumn
			// 
			this._lastColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this._lastColumn.HeaderText = "";
			this._lastColumn.Name = "_lastColumn";
			this._lastColumn.ReadOnly = true;
			this._lastColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			// 
			// dataGridViewImageColumn1
			// 
			this.dataGridViewImageColumn1.HeaderText = "";
			this.dataGridViewImageColumn1.MinimumWidth = 30;
			this.dataGridViewImageColumn1.Name = "dataGridViewImageColumn1";
			this.dataGridViewImageColumn1.ReadOnly = true;
			this.dataGridViewImageColumn1.Width = 30;
			// 
			// Legend
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this._dataGridView);
			this.Name = "Legend";
			this.Size = new System.Drawing.Size(635, 69);
			((System.ComponentModel.ISupportInitialize)(this._dataGridView)).EndInit();
			this.ResumeLayout(false);

		}
		
		#endregion

		System.Windows.Forms.DataGridView _dataGridView;
		System.Windows.Forms.DataGridViewImageColumn dataGridViewImageColumn1;
		System.Windows.Forms.DataGridViewImageColumn _imageColumn;
		System.Windows.Forms.DataGridViewTextBoxColumn _nameColumn;
		System.Windows.Forms.DataGridViewTextBoxColumn _valueColumn;
		System.Windows.Forms.DataGridViewTextBoxColumn _unitsColumn;
		System.Windows.Forms.DataGridViewTextBoxColumn _minColumn;
		System.Windows.Forms.DataGridViewTextBoxColumn _maxColumn;
		System.Windows.Forms.DataGridViewTextBoxColumn _lastColumn;
	}
}
