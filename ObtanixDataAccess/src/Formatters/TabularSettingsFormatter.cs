/*
 * Exports settings as HTML in a flat, tabular layout that suits later conversion to a DataTable.
 * It shares a SettingsFileFormatter over the given stream. Every parameter row carries each parent
 * name part in its own column. The row is then padded with empty cells up to the fixed namespace
 * depth given at construction, so every row has the same column count. AddRowAtLevel always
 * returns true, so name parts are repeated on every row instead of being collapsed. Event-status
 * cells only alternate light and dark styles.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess.Formatters
{
	public class TabularSettingsFormatter : IExportFormatter
	{
		/// <summary>
		/// Column count reserved for name parts; rows with fewer parent parts are padded with empty
		/// cells up to this number.
		/// </summary>
		private readonly int _maxNamespaceCount;
		private readonly SettingsFileFormatter _settingsFileFormatter;
		private readonly HtmlStyle _htmlStyle;

		public TabularSettingsFormatter(Stream stream, int maxNamespaceCount)
		{
			_maxNamespaceCount = maxNamespaceCount;
			_htmlStyle = new HtmlStyle();
			_settingsFileFormatter = new SettingsFileFormatter(stream, _htmlStyle);
		}

		public void RenderHeader(string mainHeading, string[,] headerTable, string additionalText)
		{
			_settingsFileFormatter.RenderHeader(mainHeading, headerTable, additionalText, null);
		}

		public void RenderBasicParameter(ParameterName name, string value, string units)
		{
			var htmlRow = new HtmlTableRow();
			HtmlTable table;
			// Writes the parent name parts as cells, and returns their count and the shared
			// parameters table through the out parameter.
			int nameCount = AddNameHierarchy(name.AsArray, htmlRow, out table);
			// For example, a depth of 4 and a name "A.B.C" give 2 name cells and 2 padding cells.
			_settingsFileFormatter.AddHtmlEmptyCells(htmlRow, _maxNamespaceCount - nameCount);
			_settingsFileFormatter.RenderBasicParameter(name, value, units, table, htmlRow);
		}

		public void RenderBasicParameter(ParameterName name, string value)
		{
			RenderBasicParameter(name, value, String.Empty);
		}

		public void RenderLookupTable2DParameter(ParameterName indexName, string[] indexValues, string indexUnits,
			ParameterName outputName, string[] outputValues, string outputUnits)
		{
			_settingsFileFormatter.RenderLookupTable2DParameter(indexName, indexValues, indexUnits, outputName, outputValues,
				outputUnits, AddRowAtLevel);
		}

		public void RenderLookupTable3DParameter(ParameterName vertIndexName, string[] vertIndexValues, string vertIndexUnits, 
			ParameterName horzIndexName, string[] horzIndexValues, string horzIndexUnits, ParameterName outputName, 
			string[] outputValues, string outputUnits)
		{
			_settingsFileFormatter.RenderLookupTable3DParameter(vertIndexName, vertIndexValues, vertIndexUnits, horzIndexName, 
				horzIndexValues, horzIndexUnits, outputName, outputValues, outputUnits, AddRowAtLevel);
		}

		public void RenderLogicManagerParameter(ParameterName name, string logicValue, string delayOnText, string delayOnValue,
			string delayOffText, string delayOffValue, string delayUnits)
		{
			var htmlRow = new HtmlTableRow();
			HtmlTable table;

			// account for all levels, even blank ones so the eventual resulting DataTable has consistent columns
			int newLevels = AddNameHierarchy(name.AsArray, htmlRow, out table);
			// Cell spacing 0 is set on the shared parameters table, so it applies to all of its
			// rows, not only these.
			table.CellSpacing = 0;
			_settingsFileFormatter.AddHtmlEmptyCells(htmlRow, _maxNamespaceCount - newLevels);

			// Logic Manager Name
			HtmlTableCell[] cells = _settingsFileFormatter.AddHtmlTableCells(htmlRow, 0, name.LastSubName, logicValue);
			// The name cell gets the header style. The value spans two columns to line up with the
			// text, value and units cells of the delay rows.
			cells[0].Attributes.Add("class", _htmlStyle.LogicManagerHeaderStyleName);
			cells[1].Width = _settingsFileFormatter.ParameterNameCellWidth.ToString();
			cells[1].Attributes.Add("class", _htmlStyle.LogicManagerCellLeftStyleName);
			cells[1].ColSpan = 2; // Spans remainder of columns as there is no units value to be put here
			table.Rows.Add(htmlRow);

			// Log Manager DelayON
			htmlRow = new HtmlTableRow();
			// Delay rows leave every namespace column empty, so their cells line up with the name
			// and value cells of the first row.
			_settingsFileFormatter.AddHtmlEmptyCells(htmlRow, _maxNamespaceCount);
			cells = _settingsFileFormatter.AddHtmlTableCells(htmlRow, 0, delayOnText, delayOnValue, delayUnits);
			cells[0].Width = _settingsFileFormatter.ParameterNameCellWidth.ToString();
			cells[0].Attributes.Add("class", _htmlStyle.LogicManagerCellLeftStyleName);
			cells[1].Width = _settingsFileFormatter.ParameterNameCellWidth.ToString();
			cells[1].Attributes.Add("class", _htmlStyle.LogicManagerCellRightStyleName);
			cells[2].Attributes.Add("class", _htmlStyle.LogicManagerCellLeftStyleName);
			table.Rows.Add(htmlRow);

			// Log Manager DelayOFF
			htmlRow = new HtmlTableRow();
			_settingsFileFormatter.AddHtmlEmptyCells(htmlRow, _maxNamespaceCount);
			cells = _settingsFileFormatter.AddHtmlTableCells(htmlRow, 0, delayOffText, delayOffValue, delayUnits);
			cells[0].Width = _settingsFileFormatter.ParameterNameCellWidth.ToString();
			cells[0].Attributes.Add("class", _htmlStyle.LogicManagerCellLeftStyleName);
			cells[1].Width = _settingsFileFormatter.ParameterNameCellWidth.ToString();
			cells[1].Attributes.Add("class", _htmlStyle.LogicManagerCellRightStyleName);
			cells[2].Attributes.Add("class", _htmlStyle.LogicManagerCellLeftStyleName);
			table.Rows.Add(htmlRow);
		}

		public void RenderEventStatusParameter(ParameterName name, string[] attributes, IList<string[]> events)
		{
			_settingsFileFormatter.RenderEventStatusParameter(name, attributes, events, AddEventStatusCellAttributes);
		}

		public void RenderArrayParameter(ParameterName name, string[] values, string units)
		{
			_settingsFileFormatter.RenderArrayParameter(name, values, units, AddRowAtLevel);
		}

		public void RenderFooter(string footer)
		{
			_settingsFileFormatter.RenderFooter(footer);
		}

		public void Close()
		{
			_settingsFileFormatter.Close();
		}

		/// <summary>
		/// Always true: in the tabular layout every name level is printed on every row, with no
		/// collapsing of shared prefixes.
		/// </summary>
		private bool AddRowAtLevel(int level, string[] fullName, string[] previousName)
		{
			return true;
		}

		/// <summary>
		/// Unlike the hierarchical layout, the event values are not inspected, so numbers and dates
		/// are not right-aligned.
		/// </summary>
		private void AddEventStatusCellAttributes(bool lightRow, string[] eventValues, HtmlTableCell[] newCells, HtmlStyle style)
		{
			// TABULAR format doesn't care about number vs text, so just alternating colors
			foreach (HtmlTableCell newCell in newCells)
			{
				newCell.Attributes.Add("class", (lightRow) ? style.EventStatusLightCellStyleName : style.EventStatusDarkCellStyleName);
			}
		}

		/// <summary>
		/// Adds one cell per name part except the last one, which the parameter renderer prints
		/// itself, and returns how many were added. "A.B.C" yields cells "A" and "B" and returns 2;
		/// a single-part name yields no cells and 0.
		/// </summary>
		private int AddNameHierarchy(string[] fullName, HtmlTableRow htmlRow, out HtmlTable table)
		{
			table = _settingsFileFormatter.GetParametersTable();
			int newLevels = 0;

			if (fullName.Length > 1)
			{
				// avoids redundancy of printing the last value for the table of parameters
				for (newLevels = 0; newLevels < fullName.Length - 1; newLevels++)
				{
					HtmlTableCell[] cells = _settingsFileFormatter.AddHtmlTableCells(htmlRow, _settingsFileFormatter.ParameterNameCellWidth, fullName[newLevels]);
					cells[0].Attributes.Add("class", _htmlStyle.ParameterNameStyleName);
					cells[0].Attributes.Add("width", "200");
				}
			}

			// remember the name hierarchy of this parameter for the next one
			_settingsFileFormatter.PreviousName = new string[fullName.Length - 1];
			// PreviousName is set to the parent parts, "A" and "B" for "A.B.C". It is left for the
			// shared formatter, which may compare it against the next parameter's name.
			for (int i = 0; i < _settingsFileFormatter.PreviousName.Length; i++)
			{
				_settingsFileFormatter.PreviousName[i] = fullName[i];
			}

			return newLevels;
		}
	}
}
