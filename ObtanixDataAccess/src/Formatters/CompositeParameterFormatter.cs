/*
 * Builds ASP.NET HtmlTable controls for composite parameters: arrays, 2D and 3D lookup tables and
 * logic-manager blocks. Each lookup or array renderer calls GetLookupTableContainer first. That
 * returns a styled inner table, nested in a one-row outer table whose leading empty cells indent
 * it by nesting level. The renderer fills the inner table with rows of cells produced by
 * CompositeValueFormatter.BuildValueCell and returns the outer table. The logic-manager renderer
 * instead appends its rows straight into a table the caller supplies. Style class names come from
 * the shared HtmlStyle. Overloads without a header style fall back to the style's default for that
 * table kind.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess.Formatters
{
	internal class CompositeParameterFormatter
	{
		/// <summary>
		/// Width of each indentation cell added per nesting level by GetLookupTableContainer, so
		/// level 2 indents the table by two 100-wide cells.
		/// </summary>
		private const int EmptyCellWidth = 100;

		private readonly HtmlStyle _style;
		private readonly HtmlTextWriter _writer;

		internal CompositeParameterFormatter(HtmlTextWriter writer, HtmlStyle style)
		{
			_writer = writer;
			_style = style;
		}

		/// <summary>
		/// Same as the overload below, with the lookup-table header style as the header class.
		/// </summary>
		internal HtmlTable RenderArrayParameter(int level, ParameterName name, string units, IList<CompositeValueFormatter> values)
		{
			return RenderArrayParameter(level, name, units, values, _style.LookupTableHeaderStyleName);
		}

		/// <summary>
		/// Produces two rows: a header cell naming the array, then one row with a cell per value.
		/// The returned table is the outer indentation wrapper, not the table that holds the rows.
		/// </summary>
		internal HtmlTable RenderArrayParameter(int level, ParameterName name, string units, IList<CompositeValueFormatter> values, string headerStyle)
		{
			var table = new HtmlTable();
			HtmlTable headeredTable = GetLookupTableContainer(table, level);

			// Add a cell spanning all columns to hold the Array name, and add it to a new row
			var row = new HtmlTableRow();
			var nameCell = new HtmlTableCell();
			nameCell.Attributes.Add("class", headerStyle);
			// The header must cover every value column; with an empty value list the span is 0 and
			// the value row has no cells.
			nameCell.ColSpan = values.Count;
			// Units are appended in parentheses only when given, for example name "Gain" and units
			// "dB" give "Gain (dB)"; null units add nothing.
			string unitsText = (units == null) ? string.Empty : " (" + units + ")";
			nameCell.Controls.Add(new LiteralControl(name.LastSubName + unitsText));
			row.Cells.Add(nameCell);
			headeredTable.Rows.Add(row);

			// Create the row holding the values
			row = new HtmlTableRow();
			foreach (CompositeValueFormatter value in values)
			{
				// Values are built at width 0, which leaves the cell width unset.
				HtmlTableCell cell = value.BuildValueCell(0, _style.LookupTableCellStyleName);
				row.Cells.Add(cell);
			}
			headeredTable.Rows.Add(row);

			return table;
		}
	
		internal HtmlTable RenderLookupTable2DParameter(int level, ParameterName indexName, string indexUnits,
			ParameterName outputName, string outputUnits, IList<CompositeValueFormatter> indexValues,
			IList<CompositeValueFormatter> outputValues)
		{
			return RenderLookupTable2DParameter(level, indexName, indexUnits, outputName, outputUnits, indexValues,
				outputValues, _style.LookupTableHeaderStyleName);
		}
		
		/// <summary>
		/// Two-column table: a header row with index and output names, then one row per index value
		/// pairing it with the output at the same position.
		/// </summary>
		internal HtmlTable RenderLookupTable2DParameter(int level, ParameterName indexName, string indexUnits,
			ParameterName outputName, string outputUnits, IList<CompositeValueFormatter> indexValues,
			IList<CompositeValueFormatter> outputValues, string headerStyle)
		{
			var table = new HtmlTable();
			HtmlTable headeredTable = GetLookupTableContainer(table, level);

			// Create the header row to hold the name and units
			var row = new HtmlTableRow();
			string indexUnitsText = (indexUnits == null) ? string.Empty : " (" + indexUnits +")";
			string outputUnitsText = (outputUnits == null) ? string.Empty : " (" + outputUnits + ")";
			// The header texts are wrapped in fresh CompositeValueFormatter instances so they are
			// built the same way as data cells, but with the header style.
			row.Cells.Add(new CompositeValueFormatter(indexName.LastSubName + indexUnitsText).BuildValueCell(0, headerStyle));
			row.Cells.Add(new CompositeValueFormatter(outputName.LastSubName + outputUnitsText).BuildValueCell(0, headerStyle));
			headeredTable.Rows.Add(row);

			// Create the table with data
			for (int i = 0; i < indexValues.Count; i++)
			{
				row = new HtmlTableRow();
				row.Cells.Add(indexValues[i].BuildValueCell(0, _style.LookupTableCellStyleName));
				// When there are fewer outputs than index values the missing outputs render as
				// empty cells. For example, 3 indexes and 2 outputs leave the third row's output
				// blank. Outputs beyond the index count are not shown, because the loop runs over
				// the index list.
				row.Cells.Add((i < outputValues.Count) ? outputValues[i].BuildValueCell(0, _style.LookupTableCellStyleName) :
					RenderEmptyTableCell(0, _style.LookupTableCellStyleName));
				headeredTable.Rows.Add(row);
			}

			return table;
		}
	
		/// <summary>
		/// Same as the overload below, with the lookup-table header style for all name cells.
		/// </summary>
		internal HtmlTable RenderLookupTable3DParameter(int level, ParameterName vertIndexName, string vertIndexUnits, 
			ParameterName horzIndexName, string horzIndexUnits, ParameterName outputName, string outputUnits,
			IList<CompositeValueFormatter> vertIndexValues, IList<CompositeValueFormatter> horzIndexValues,
			IList<CompositeValueFormatter> outputValues)
		{
			return RenderLookupTable3DParameter(level, vertIndexName, vertIndexUnits, horzIndexName, horzIndexUnits, 
				outputName, outputUnits, vertIndexValues, horzIndexValues, outputValues, _style.LookupTableHeaderStyleName);
		}

		/// <summary>
		/// Grid layout: the top row holds a blank corner and the horizontal-axis name, followed by
		/// a row of horizontal index values. Next comes one row per vertical index value, with the
		/// vertical-axis name running down the left side. The last row holds a blank corner and the
		/// output name.
		/// </summary>
		internal HtmlTable RenderLookupTable3DParameter(int level, ParameterName vertIndexName, string vertIndexUnits,
			ParameterName horzIndexName, string horzIndexUnits, ParameterName outputName, string outputUnits,
			IList<CompositeValueFormatter> vertIndexValues, IList<CompositeValueFormatter> horzIndexValues,
			IList<CompositeValueFormatter> outputValues, string headerStyle)
		{
			var table = new HtmlTable();
			HtmlTable headeredTable = GetLookupTableContainer(table, level);

			// Create the header row to hold the name and units

			var row = new HtmlTableRow();
			var nameCell = new HtmlTableCell();
			nameCell.Attributes.Add("class", headerStyle);
			// The horizontal-axis name spans one column per horizontal index value.
			nameCell.ColSpan = horzIndexValues.Count;
			string unitsText = (horzIndexUnits == null) ? string.Empty : " (" + horzIndexUnits + ")";
			nameCell.Controls.Add(new LiteralControl(horzIndexName.LastSubName + unitsText));

			// The corner cell spans the vertical-name and vertical-index columns, and also the
			// horizontal-index row below. It is styled as a header, overriding the cell style it
			// was created with.
			IList<HtmlTableCell> blankOutputHeaderCells = AddHtmlEmptyCells(row, 1, 0, _style.LookupTableCellStyleName);
			blankOutputHeaderCells[0].ColSpan = 2; // account for the vert index as well
			blankOutputHeaderCells[0].RowSpan = 2; // account for the out index as well
			blankOutputHeaderCells[0].Attributes.Add("class", headerStyle);
			row.Cells.Add(nameCell);
			headeredTable.Rows.Add(row);

			// Create the row holding the horizontal index values
			row = new HtmlTableRow();
			foreach (CompositeValueFormatter value in horzIndexValues)
			{
				HtmlTableCell cell = value.BuildValueCell(0, _style.LookupTableIndexStyleName);
				row.Cells.Add(cell);
			}
			headeredTable.Rows.Add(row);
			headeredTable.Rows.Add(row);

			// Create the row holding the output values
			row = new HtmlTableRow();
			// vertical header name cell
			nameCell = new HtmlTableCell();
			// Added only to the first data row, this cell spans every vertical-index row. Width
			// "1" keeps the column as narrow as the stacked letters allow.
			nameCell.RowSpan = vertIndexValues.Count;
			nameCell.Width = "1";
			nameCell.Attributes.Add("class", headerStyle);
			unitsText = (vertIndexUnits == null) ? string.Empty : " (" + vertIndexUnits + ")";
			// The name is stacked one character per line so it reads downward in the narrow
			// column.
			string rotatedText = GetRotatedText(vertIndexName.LastSubName + unitsText);
			nameCell.Controls.Add(new LiteralControl("<div>" + rotatedText + "</div>"));
			row.Cells.Add(nameCell);
			// Each data row starts with its vertical index value, followed by one output cell per
			// horizontal index value.
			for (int i = 0; i < vertIndexValues.Count; i++ )
			{
				row.Cells.Add(vertIndexValues[i].BuildValueCell(0, _style.LookupTableIndexStyleName));
				for (int j = 0; j < horzIndexValues.Count; j++)
				{
					// for tables with 2 output dimensions, make sure to use the correct function for getting the proper index
					HtmlTableCell valueCell;
					
					// The output count selects the layout. With a full grid of v*h values the
					// index is i*h+j, so v=3, h=4, i=1, j=2 gives 6. Otherwise the last row and
					// last column are left empty and the rest is read with row stride h-1. With
					// v=3, h=4, i=1, j=2 that gives 1*3+2=5, which needs at least (v-1)*(h-1)=6
					// outputs.
					if(outputValues.Count == vertIndexValues.Count * horzIndexValues.Count)
					{
						// the lookup table has 2 output dimensions, uses the full amount of outputs
						valueCell = outputValues[(i * horzIndexValues.Count) + j].BuildValueCell(0, _style.LookupTableCellStyleName);
					}
					else
					{
						// the lookup table has only 1 output dimension, partially used -> need to remove corner values
						valueCell = (j == horzIndexValues.Count - 1 || i == vertIndexValues.Count - 1) ? // last horizontal and vertical rows are empty
							RenderEmptyTableCell(0, _style.LookupTableCellStyleName) :
							outputValues[(i * (horzIndexValues.Count - 1)) + j].BuildValueCell(0, _style.LookupTableCellStyleName);
					}

					row.Cells.Add(valueCell);
				}
				headeredTable.Rows.Add(row);
				// A fresh row object is required per iteration; reusing one would put every value
				// into the same row.
				row = new HtmlTableRow();	// start the next row in the table
			}

			// Output name and units in last row
			row = new HtmlTableRow();
			nameCell = new HtmlTableCell();
			nameCell.ColSpan = horzIndexValues.Count;
			nameCell.Attributes.Add("class", headerStyle);
			unitsText = (outputUnits == null) ? string.Empty : " (" + outputUnits + ")";
			nameCell.Controls.Add(new LiteralControl(outputName.LastSubName + unitsText));
			// This blank cell sits under the vertical-name and vertical-index columns, so the
			// output name lines up under the value columns it spans.
			HtmlTableCell blankOutputCell = AddHtmlEmptyCells(row, 1, 0, headerStyle)[0];
			blankOutputCell.ColSpan = 2; // account for the vert index as well
			row.Cells.Add(nameCell);
			headeredTable.Rows.Add(row);

			return table;
		}

		/// <summary>
		/// Fills the caller's table with three rows: the name beside the logic value, then delay-on
		/// and delay-off rows of text, value and units. The value in the first row spans two
		/// columns to match the three-column rows below. Cell spacing is set to 0 on the supplied
		/// table.
		/// </summary>
		internal HtmlTable RenderLogicManagerParameter(HtmlTable logicManager,
			ParameterName name, CompositeValueFormatter logicValue,
			CompositeValueFormatter delayOnText, CompositeValueFormatter delayOnValue,
			CompositeValueFormatter delayOffText, CompositeValueFormatter delayOffValue,
			string units, string headerStyle)
		{

			logicManager.CellSpacing = 0;

			// Log Manager Name and Value
			var htmlRow = new HtmlTableRow();
			var nameCell = new HtmlTableCell();
			nameCell.Attributes.Add("class", headerStyle);
			nameCell.Controls.Add(new LiteralControl(name.LastSubName));
			HtmlTableCell valueCell = logicValue.BuildValueCell(0, _style.LogicManagerCellLeftStyleName);
			valueCell.ColSpan = 2;
			htmlRow.Cells.Add(nameCell);
			htmlRow.Cells.Add(valueCell);
			logicManager.Rows.Add(htmlRow);

			// Logic Manager DelayON
			htmlRow = new HtmlTableRow();
			HtmlTableCell delayOnTextCell = delayOnText.BuildValueCell(0, _style.LogicManagerCellLeftStyleName);
			HtmlTableCell delayOnValueCell = delayOnValue.BuildValueCell(0, _style.LogicManagerCellRightStyleName);
			HtmlTableCell unitsCell = new HtmlTableCell();
			unitsCell.Attributes.Add("class", _style.LogicManagerCellLeftStyleName);
			unitsCell.Controls.Add(new LiteralControl(units));

			htmlRow.Cells.Add(delayOnTextCell);
			htmlRow.Cells.Add(delayOnValueCell);
			htmlRow.Cells.Add(unitsCell);
			logicManager.Rows.Add(htmlRow);

			// Logic Manager DelayOFF
			htmlRow = new HtmlTableRow();
			HtmlTableCell delayOffTextCell = delayOffText.BuildValueCell(0, _style.LogicManagerCellLeftStyleName);
			HtmlTableCell delayOffValueCell = delayOffValue.BuildValueCell(0, _style.LogicManagerCellRightStyleName);
			unitsCell = new HtmlTableCell();
			unitsCell.Attributes.Add("class", _style.LogicManagerCellLeftStyleName);
			unitsCell.Controls.Add(new LiteralControl(units));

			htmlRow.Cells.Add(delayOffTextCell);
			htmlRow.Cells.Add(delayOffValueCell);
			htmlRow.Cells.Add(unitsCell);
			logicManager.Rows.Add(htmlRow);

			return logicManager;
		}
		
		/// <summary>
		/// Uses the left logic-manager cell style as the name cell's header class.
		/// </summary>
		internal HtmlTable RenderLogicManagerParameter(HtmlTable logicManager,
			ParameterName name, CompositeValueFormatter logicValue,
			CompositeValueFormatter delayOnText, CompositeValueFormatter delayOnValue,
			CompositeValueFormatter delayOffText, CompositeValueFormatter delayOffValue,
			string units)
		{
			return RenderLogicManagerParameter(logicManager, name, logicValue, delayOnText, delayOnValue, delayOffText,
				delayOffValue, units, _style.LogicManagerCellLeftStyleName);
		}
		
		/// <summary>
		/// Appends count empty cells to the row and returns them so callers can change span or
		/// style afterwards. A zero or negative count adds nothing and returns an empty list.
		/// </summary>
		private IList<HtmlTableCell> AddHtmlEmptyCells(HtmlTableRow row, int count, int width, string className)
		{
			if (count <= 0)
			{
				count = 0;
			}

			var cells = new List<HtmlTableCell>();
			for (int i = 0; i < count; i++)
			{
				HtmlTableCell newCell = RenderEmptyTableCell(width, className);
				row.Cells.Add(newCell);
				cells.Add(newCell);
			}
			return cells;
		}

		/// <summary>
		/// A null or empty class name adds no class attribute, and a width of 0 or less leaves the
		/// width unset.
		/// </summary>
		private HtmlTableCell RenderEmptyTableCell(int width, string className)
		{
			var cell = new HtmlTableCell();
			cell.Controls.Add(new LiteralControl(String.Empty));
			if (!String.IsNullOrEmpty(className))
			{
				cell.Attributes.Add("class", className);
			}
			if (width > 0)
			{
				cell.Width = width.ToString();
			}
			return cell;
		}
		
		/// <summary>
		/// Wraps the content: the outer table gets one row with level indentation cells, then a
		/// cell holding the new styled table. Rows must be added to the returned inner table, while
		/// callers return the outer one.
		/// </summary>
		private HtmlTable GetLookupTableContainer(HtmlTable outerTable, int level)
		{
			// Create the table that will hold everything
			var contTable = new HtmlTable();
			contTable.Attributes.Add("class", _style.TableStyleName);
			// The row
			var contRow = new HtmlTableRow();
			AddHtmlEmptyCells(contRow, level, EmptyCellWidth, null);
			// The cell
			var contCell = new HtmlTableCell();
			contCell.Controls.Add(contTable);
			contRow.Cells.Add(contCell);
			outerTable.Rows.Add(contRow);
			
			return contTable;
		}

		/// <summary>
		/// Places each character on its own line by appending a newline after it, then drops the
		/// final newline, so "Rpm" becomes "R\np\nm". The text must be non-empty, since an empty
		/// string makes the requested length -1, which StringBuilder.ToString rejects.
		/// </summary>
		private string GetRotatedText(string text)
		{
			var rotatedText = new StringBuilder();
			foreach(char c in text)
			{
				rotatedText.Append(c);
				rotatedText.Append("\n");
			}
			return rotatedText.ToString(0, rotatedText.Length-1);
		}
	}
}
