/*
 * Shows one grid row per plot in a plot collection, holding a color swatch or state icon, label,
 * live value, units and scale range, and keeps those rows in step with the collection. SetPlots
 * swaps in a collection, rebuilds the rows through UpdateLegend and then listens for list changes.
 * Each plot's ScaleChanged is subscribed when its row is built, so Plot_ScaleChanged can rewrite
 * only the min and max cells. Rows find their plot through the Tag each row carries, and GetRow
 * finds a row by scanning them. Grid selection changes are raised again as SelectedPlotChanged.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Obtanix.ToolKit.Properties;
using Obtanix.ToolKit.Tool.Trending.DataLogging;

namespace Obtanix.ToolKit.Tool.Trending
{
	partial class Legend : UserControl
	{
		PlotCollection _plotCollection = new PlotCollection();

		/// <summary>
		/// Constructor.
		/// </summary>
		public Legend()
		{
			InitializeComponent();
		}

		public void SetPlots(PlotCollection plots)
		{
			// Detach from the old collection and its plots before replacing it, so they stop
			// reaching this legend.
			_plotCollection.ListChanged -= new PlotCollection.PlotListChangedEventHandler(_plotCollection_ListChanged);

			foreach (Plot plot in _plotCollection)
			{
				plot.ScaleChanged -= new EventHandler(Plot_ScaleChanged);
			}

			_plotCollection = plots;
			UpdateLegend();
			_plotCollection.ListChanged += new PlotCollection.PlotListChangedEventHandler(_plotCollection_ListChanged);
		}

		public Plot SelectedPlot
		{
			get
			{
				// MultiSelect is off, so at most one row is selected and the first selected row is
				// the selection.
				if (_dataGridView.SelectedRows.Count <= 0)
					return null;
				else
					return _dataGridView.SelectedRows[0].Tag as Plot;
			}
		}

		public new bool Enabled
		{
			get { return base.Enabled; }
			set
			{
				base.Enabled = value;
				// When disabled, selection colors match the normal ones, so a selected row shows
				// no highlight.
				_dataGridView.BackgroundColor = value ? SystemColors.Window : SystemColors.Control;
				_dataGridView.DefaultCellStyle.BackColor = value ? SystemColors.Window : SystemColors.Control;
				_dataGridView.DefaultCellStyle.ForeColor = value ? SystemColors.WindowText : ControlPaint.ContrastControlDark;
				_dataGridView.DefaultCellStyle.SelectionBackColor = value ? SystemColors.Highlight : SystemColors.Control;
				_dataGridView.DefaultCellStyle.SelectionForeColor = value ? SystemColors.HighlightText : ControlPaint.ContrastControlDark;
			}
		}

		public void UpdateDynamicDisplay()
		{
			DataGridViewRow row;

			foreach (Plot plot in _plotCollection)
			{
				row = GetRow(plot);
				if (row != null)
				{
					// Value cells are created empty by GetRowData and are filled only here, each
					// time this is called.
					_dataGridView[_valueColumn.Index, row.Index].Value = plot.CurrentValueAsString;
				}
			}
		}

		void UpdateLegend()
		{
			// The current plot and scroll position are saved before the rows are cleared and
			// restored afterwards. The old scroll index may be out of range once fewer rows exist,
			// and setting it then throws, which the empty catch absorbs.
			Plot selectedPlot = null;
			if (_dataGridView.CurrentRow != null)
				selectedPlot = _dataGridView.CurrentRow.Tag as Plot;

			int scrollIndex = _dataGridView.FirstDisplayedScrollingRowIndex;

			_dataGridView.ClearSelection();
			_dataGridView.Rows.Clear();

			int index;
			foreach (Plot plot in _plotCollection)
			{
				plot.ScaleChanged += new EventHandler(Plot_ScaleChanged);
				index = _dataGridView.Rows.Add(GetRowData(plot));
				_dataGridView.Rows[index].Tag = plot;
				_dataGridView.Rows[index].Selected = plot == selectedPlot;
			}

			if (scrollIndex > -1)
			{
				try { _dataGridView.FirstDisplayedScrollingRowIndex = scrollIndex; }
				catch { }
			}
		}

		object[] GetRowData(Plot plot)
		{
			// Values must follow the column order: image, name, value, units, minimum, maximum.
			// The trailing fill column gets no value.
			List<object> data = new List<object>();
			data.Add(GetPlotImage(plot));
			data.Add(plot.Label);
			data.Add(string.Empty);
			data.Add(plot.Units);
			data.Add(plot.ScaleLow);
			data.Add(plot.ScaleHigh);
			return data.ToArray();
		}

		Image GetPlotImage(Plot plot)
		{
			switch (plot.State)
			{
				case ParameterValueLog.ParameterValueLogState.Error:
					return Resources.Error;
				case ParameterValueLog.ParameterValueLogState.NotAuthorized:
					return Resources.Lock;
				default:
					// DrawRectangle draws one pixel past the rectangle's width and height, so a
					// 24x15 rectangle's outline spans exactly the 25x16 bitmap.
					Bitmap bitmap = new Bitmap(25, 16);
					Graphics graphics = Graphics.FromImage(bitmap);
					Rectangle rectangle = new Rectangle(0, 0, 24, 15);
					graphics.FillRectangle(new SolidBrush(plot.Color.DrawingColor), rectangle);
					graphics.DrawRectangle(new Pen(Color.Black), rectangle);
					return bitmap;
			}
		}

		DataGridViewRow GetRow(Plot plot)
		{
			foreach (DataGridViewRow row in _dataGridView.Rows)
			{
				if (row.Tag == plot)
					return row;
			}
			return null;
		}

		void UpdateRow(Plot plot)
		{
			DataGridViewRow row = GetRow(plot);
			if (row != null)
				row.SetValues(GetRowData(plot));
		}

		void Plot_ScaleChanged(object sender, EventArgs e)
		{
			Plot plot = sender as Plot;
			if (plot == null)
				return;
			DataGridViewRow row = GetRow(plot);
			if (row != null)
			{
				_dataGridView[_minColumn.Index, row.Index].Value = plot.ScaleLow;
				_dataGridView[_maxColumn.Index, row.Index].Value = plot.ScaleHigh;
			}
		}

		void _plotCollection_ListChanged(object sender, PlotListChangedEventArgs e)
		{
			switch (e.ListChangedType)
			{
				case System.ComponentModel.ListChangedType.ItemAdded:
					int index = _dataGridView.Rows.Add(GetRowData(e.NewPlot));
					_dataGridView.Rows[index].Tag = e.NewPlot;
					if (index == 0)
						_dataGridView.Rows[index].Selected = false;
					_dataGridView.Rows[index].Selected = true;
					e.NewPlot.ScaleChanged += new EventHandler(Plot_ScaleChanged);
					break;

				case System.ComponentModel.ListChangedType.ItemChanged:
					UpdateRow(e.NewPlot);
					break;

				case System.ComponentModel.ListChangedType.ItemDeleted:
					e.OldPlot.ScaleChanged -= new EventHandler(Plot_ScaleChanged);
					_dataGridView.Rows.Remove(GetRow(e.OldPlot));
					// Removing the last row leaves SelectedPlot null, and the change is announced
					// here so listeners see it.
					if (_dataGridView.Rows.Count == 0)
						SignalSelectionChanged(this, EventArgs.Empty);
					break;

				case System.ComponentModel.ListChangedType.Reset:
					UpdateLegend();
					break;

				case System.ComponentModel.ListChangedType.ItemMoved:
					UpdateLegend();
					break;
			}
		}

		#region SelectedPlotChanged Event

		/// <summary>
		/// Event signalling that the selected scope plot has changed.
		/// </summary>
		public event EventHandler SelectedPlotChanged;

		void SignalSelectionChanged(object sender, EventArgs e)
		{
			if (SelectedPlotChanged != null)
				SelectedPlotChanged(this, e);
		}

		#endregion

		private void _dataGridView_SelectionChanged(object sender, EventArgs e)
		{
			SignalSelectionChanged(sender, e);
		}

		private void _dataGridView_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
		{
			// A right click makes the clicked cell current, which with full-row selection selects
			// its row, so SelectedPlot follows the row under the pointer.
			if (e.Button == MouseButtons.Right && e.ColumnIndex >= 0 && e.RowIndex >= 0)
				_dataGridView.CurrentCell = _dataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex];
		}

		#region DoubleClick Event

		public event EventHandler DoubleClick;

		private void _dataGridView_DoubleClick(object sender, EventArgs e)
		{
			// The grid's double click is raised again with the legend as sender.
			if (DoubleClick != null)
				DoubleClick(this, e);
		}

		#endregion

	}
}
