/*
 * Exports settings as HTML in a hierarchical layout, delegating the document and table building to
 * a SettingsFileFormatter over the given stream. It supplies callbacks that shape the output.
 * AddRowAtLevel repeats a name level only when it differs from the previous parameter's name at
 * that level, so shared prefixes are printed once. AddHeaderStyle styles header cells, and
 * AddEventStatusCellAttributes right-aligns numeric or date event cells on alternating light and
 * dark rows. Basic and logic-manager parameters are assembled here, with indentation empty cells
 * sized by the hierarchy levels the shared formatter reports.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess.Formatters
{
	public class HierarchichalSettingsFormatter : IExportFormatter
	{
		private readonly SettingsFileFormatter _settingsFileFormatter;
		private readonly HtmlStyle _htmlStyle;

		/// <summary>
		/// The same HtmlStyle instance is given to the SettingsFileFormatter so class names used
		/// here and there agree.
		/// </summary>
		public HierarchichalSettingsFormatter(Stream stream)
		{
			_htmlStyle = new HtmlStyle();
			_settingsFileFormatter = new SettingsFileFormatter(stream, _htmlStyle);
		}

		public void RenderHeader(string mainHeading, string[,] headerTable, string additionalText)
		{
			_settingsFileFormatter.RenderHeader(mainHeading, headerTable, additionalText, AddHeaderStyle);
		}

		public void RenderBasicParameter(ParameterName name, string value, string units)
		{
			// The name's path goes through AddRowAtLevel. The returned count sets how many empty
			// cells indent the value row below.
			int newLevels = _settingsFileFormatter.AddNameHierarchy(name.AsArray, AddRowAtLevel);
			HtmlTable table = _settingsFileFormatter.GetParametersTable();
			var htmlRow = new HtmlTableRow();

			// Indentation cells must be added before the parameter cells so the value lands in the
			// right column.
			_settingsFileFormatter.AddHtmlEmptyCells(htmlRow, newLevels);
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
			// Each of the three rows below gets the same indentation so the delay rows align under
			// the name row.
			int newLevels = _settingsFileFormatter.AddNameHierarchy(name.AsArray, AddRowAtLevel);
			HtmlTable table = _settingsFileFormatter.GetParametersTable();
			var htmlRow = new HtmlTableRow();

			// Logic Manager Name and Value
			_settingsFileFormatter.AddHtmlEmptyCells(htmlRow, newLevels);
			_settingsFileFormatter.AddHtmlTableCells(htmlRow, 0, name.LastSubName, logicValue);
			table.Rows.Add(htmlRow);

			// Logic Manager Delay Text and Value
			htmlRow = new HtmlTableRow();
			_settingsFileFormatter.AddHtmlEmptyCells(htmlRow, newLevels);
			HtmlTableCell[] cells = _settingsFileFormatter.AddHtmlTableCells(htmlRow, 0, delayOnText, delayOnValue, delayUnits);
			// Only the value cell is widened and styled here; the text and units cells keep
			// whatever AddHtmlTableCells gave them.
			cells[1].Width = _settingsFileFormatter.ParameterNameCellWidth.ToString();
			cells[1].Attributes.Add("class", _htmlStyle.BasicParameterStyleName);
			table.Rows.Add(htmlRow);

			// Logic Manager Delay Off Text and Value
			htmlRow = new HtmlTableRow();
			_settingsFileFormatter.AddHtmlEmptyCells(htmlRow, newLevels);
			cells = _settingsFileFormatter.AddHtmlTableCells(htmlRow, 0, delayOffText, delayOffValue, delayUnits);
			cells[1].Width = _settingsFileFormatter.ParameterNameCellWidth.ToString();
			cells[1].Attributes.Add("class", _htmlStyle.BasicParameterStyleName);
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
		/// Returns true when there is no previous parameter, when the previous name has no part at
		/// this level, or when the parts at this level differ. For example, after "A.B.C", the name
		/// "A.D.E" gives false at level 0 and true at level 1.
		/// </summary>
		private bool AddRowAtLevel(int level, string[] fullName, string[] previousName)
		{
			// every first iteration
			// if creating a parameter, always see if the end value printed the last time should be printed again since it didn't have any sub parameters
			// if the hierarchies at this level are unequal, print again
			return (previousName == null || level >= previousName.Length || !fullName[level].Equals(previousName[level]));
		}

		
		/// <summary>
		/// Applies the header text class to every cell of a header row passed in by the shared
		/// formatter.
		/// </summary>
		private void AddHeaderStyle(HtmlTableRow row, HtmlStyle style)
		{
			foreach (HtmlTableCell cell in row.Cells)
			{
				cell.Attributes.Add("class", style.HeaderTextStyleName);
			}
		}

		private void AddEventStatusCellAttributes(bool lightRow, string[] eventValues, HtmlTableCell[] newCells, HtmlStyle style)
		{
			for (int i = 0; i < newCells.Length; i++)
			{
				// A cell's text is right-aligned when it parses as a float or a date under the
				// current culture, such as "12.5", and left-aligned otherwise, such as "Open".
				// eventValues must hold at least as many entries as newCells.
				float floatValue;
				DateTime dateValue;

				// if number or date, right justify
				if (Single.TryParse(eventValues[i], out floatValue) || DateTime.TryParse(eventValues[i], out dateValue))
				{
					newCells[i].Attributes.Add("class", (lightRow) ? style.EventStatusLightRAlignCellStyleName : style.EventStatusDarkRAlignCellStyleName);
				}
				else
				{
					newCells[i].Attributes.Add("class", (lightRow) ? style.EventStatusLightCellStyleName : style.EventStatusDarkCellStyleName);
				}
			}
		}
	}
}
