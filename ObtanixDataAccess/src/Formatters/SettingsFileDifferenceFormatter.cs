/*
 * Writes an HTML report of the differences between two settings files to a caller's stream. The
 * constructor writes the document head, the title and the date, then starts two in-memory tables:
 * one for value differences and one for name differences. Public Render* methods each append one
 * row to one of these tables. Array, lookup-table and logic-manager values are laid out by
 * CompositeParameterFormatter. The tables reach the stream only when RenderValueDifferencesTable,
 * RenderNameDifferencesTable or Close is called, and Close must come last because it ends the body
 * and html elements and flushes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess.Formatters
{
	public class SettingsFileDifferenceFormatter
	{
		#region Properties

		/// <summary>
		/// Format string passed to the parameter types' FormattedValues and delay formatting
		/// methods, so every number in the composite cells is formatted the same way.
		/// </summary>
		public string NumberFormat {get; private set;}

		#endregion

		#region Constructors

		/// <summary>
		/// The order of steps is fixed: the html and body start tags are opened here and stay open
		/// until Close ends them. The two header calls only add rows to the buffered tables, so
		/// nothing after the Flush reaches the stream until a table is rendered. _style can be used
		/// throughout because it is set by its field initializer before this body runs.
		/// </summary>
		public SettingsFileDifferenceFormatter(Stream stream, string numberFormat, int valueDifferencesCount, string referenceFileName, string otherFileName, int nameDifferencesCount)
		{
			NumberFormat = numberFormat;
			// The writer indents with tabs and encodes as UTF-8, matching the charset written by
			// RenderEncodingTag. Close only flushes it, so the stream's lifetime stays with the
			// caller.
			_writer = new HtmlTextWriter(new StreamWriter(stream, Encoding.UTF8), "\t");

			_writer.WriteLine("<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">");
			// AddAttribute applies to the next RenderBeginTag, so the current culture's name (for
			// example "en-US") becomes the lang attribute of the html element.
			_writer.AddAttribute("lang", CultureInfo.CurrentCulture.ToString());
			_writer.RenderBeginTag(HtmlTextWriterTag.Html);

			AddHtmlHeader();

			_writer.RenderBeginTag(HtmlTextWriterTag.Body);
			AddTitleHeader();
			// Pushes the head and title out to the stream now; the tables are still only in memory
			// at this point.
			_writer.Flush();

			AddValueDifferencesHeader(valueDifferencesCount, referenceFileName, otherFileName);
			AddNameDifferencesHeader(nameDifferencesCount);

			_compositeFormatter = new CompositeParameterFormatter(_writer, _style);
		}


		#endregion

		#region Methods

		/// <summary>
		/// Builds the three-column layout that every value row relies on: parameter name, then the
		/// first file, then the second file. Calling it again adds another pair of header rows to
		/// whatever rows are currently buffered.
		/// </summary>
		public void AddValueDifferencesHeader(int valueDifferenceCount, string file1Name, string file2Name)
		{
			var valueTable = GetValueDifferencesTable();

			var tableHeaderRow = new HtmlTableRow();

			var tableTitleCell = new HtmlTableCell();
			AddStyle(tableTitleCell, _style.Name);
			tableTitleCell.ColSpan = 3;
			// With Header this produces markup such as "<h2>Value Differences (4)</h2>". ColSpan 3
			// stretches the title across all three columns.
			tableTitleCell.InnerHtml = string.Format(Header, 2, "Value Differences (" + valueDifferenceCount + ")");
			tableHeaderRow.Cells.Add(tableTitleCell);
			valueTable.Rows.Add(tableHeaderRow);

			var colHeadersRow = new HtmlTableRow();

			var parameterName = new HtmlTableCell();
			AddStyle(parameterName, _style.Name);
			parameterName.Align = "center";
			parameterName.InnerHtml = string.Format(Header, 3, "Parameter Name");
			colHeadersRow.Cells.Add(parameterName);

			var parameterValue1 = new HtmlTableCell();
			AddStyle(parameterValue1, _style.Name);
			parameterValue1.BgColor = _style.File1BackgroundColor;
			parameterValue1.InnerHtml = string.Format(Header, 3, file1Name);
			colHeadersRow.Cells.Add(parameterValue1);

			var parameterValue2 = new HtmlTableCell();
			AddStyle(parameterValue2, _style.Name);
			parameterValue2.BgColor = _style.File2BackgroundColor;
			// The second file's column header is drawn in white text on File2BackgroundColor.
			parameterValue2.Attributes.Add("style", "color:White");
			parameterValue2.InnerHtml = string.Format(Header, 3, file2Name);
			colHeadersRow.Cells.Add(parameterValue2);

			valueTable.Rows.Add(colHeadersRow);
		}

		/// <summary>
		/// Two-column layout for name differences: the parameter name and the file that lacks it.
		/// RenderNameDifference fills rows in that order.
		/// </summary>
		public void AddNameDifferencesHeader(int nameDifferencesCount)
		{
			var nameTable = GetNameDifferencesTable();

			var tableHeaderRow = new HtmlTableRow();

			var tableTitleCell = new HtmlTableCell();
			tableTitleCell.ColSpan = 2;
			AddStyle(tableTitleCell, _style.Name);
			tableTitleCell.InnerHtml = string.Format(Header, 2, "Name Differences (" + nameDifferencesCount + ")");
			tableHeaderRow.Cells.Add(tableTitleCell);
			nameTable.Rows.Add(tableHeaderRow);

			var colHeadersRow = new HtmlTableRow();

			var parameterName = new HtmlTableCell();
			AddStyle(parameterName, _style.Name);
			parameterName.Align = "center";
			parameterName.InnerHtml = string.Format(Header, 3, "Parameter Name");
			colHeadersRow.Cells.Add(parameterName);

			var parameterValue1 = new HtmlTableCell();
			AddStyle(parameterValue1, _style.Name);
			parameterValue1.InnerHtml = string.Format(Header, 3, "Settings missing from:");
			colHeadersRow.Cells.Add(parameterValue1);

			nameTable.Rows.Add(colHeadersRow);
		}


		/// <summary>
		/// Column order matters: the cell added first sits in the second column, under the header
		/// built from file1Name. So value2 is shown there and value1 in the third column.
		/// </summary>
		public void RenderBasicParameterValueDifference(string name, string value1, string value2)
		{
			var valueTable = GetValueDifferencesTable();

			var tableRow = new HtmlTableRow();

			tableRow.Cells.Add(RenderParameterNameCell(name));

			tableRow.Cells.Add(RenderBasicParameterValueCell(value2));

			tableRow.Cells.Add(RenderBasicParameterValueCell(value1));

			valueTable.Rows.Add(tableRow);
		}

		/// <summary>
		/// The original parameter always takes the File1 header style and the target takes File2.
		/// If either side is a basic parameter, the two cells become columns two and three of the
		/// row. Otherwise both are stacked in a nested table whose single cell spans both value
		/// columns. In the first case differenceTable is built but never added.
		/// </summary>
		public void RenderCompositeDataTypeDifference(IParameter targetParameter, IParameter originalParameter, CultureInfo cultureInfo)
		{
			var valueTable = GetValueDifferencesTable();

			var parameterNameRow = new HtmlTableRow();

			parameterNameRow.Cells.Add(RenderParameterNameCell(targetParameter.Name.DisplayName));

			var differenceTable = new HtmlTable();

			var originalParameterCell = RenderCompositeDataTypeDifferenceCell(originalParameter, cultureInfo, _style.File1HeaderDifferenceCell);
			var targetParameterCell = RenderCompositeDataTypeDifferenceCell(targetParameter, cultureInfo, _style.File2HeaderDifferenceCell);

			if ((targetParameter is IBasicParameter) || (originalParameter is IBasicParameter))
			{
				AddStyle(originalParameterCell, _style.BasicParameterDifference);
				AddStyle(targetParameterCell, _style.BasicParameterDifference);

				parameterNameRow.Cells.Add(originalParameterCell);
				parameterNameRow.Cells.Add(targetParameterCell);
			}
			else
			{
				var originalParameterRow = new HtmlTableRow();
				originalParameterRow.Cells.Add(originalParameterCell);

				var targetParameterRow = new HtmlTableRow();
				targetParameterRow.Cells.Add(targetParameterCell);

				differenceTable.Rows.Add(originalParameterRow);
				differenceTable.Rows.Add(targetParameterRow);

				parameterNameRow.Cells.Add(RenderCompositeSettingsValueDifference(differenceTable));
			}

			valueTable.Rows.Add(parameterNameRow);
		}


		/// <summary>
		/// The type checks run in order, so ArrayParameter, LookupTableParameter and
		/// LogicManagerParameter are matched before IBasicParameter. A parameter matching none of
		/// them yields an empty, centred cell. In the basic case the cell is replaced by a fresh
		/// one, which drops the centring and ignores headerStyle.
		/// </summary>
		private HtmlTableCell RenderCompositeDataTypeDifferenceCell(IParameter parameter, CultureInfo cultureInfo, string headerStyle)
		{
			var parameterCell = new HtmlTableCell();
			parameterCell.Align = "center";

			if (parameter is ArrayParameter)
			{
				RenderArrayParameterCell(parameter, cultureInfo, headerStyle, parameterCell);
			}
			else if (parameter is LookupTableParameter)
			{
				RenderLookupTableParameterCell(parameter, cultureInfo, headerStyle, parameterCell);
			}
			else if (parameter is LogicManagerParameter)
			{
				RenderLogicManagerParameterCell(parameter, cultureInfo, headerStyle, parameterCell);
			}
			else if (parameter is IBasicParameter)
			{
				var basicParameter = (IBasicParameter)parameter;

				parameterCell = RenderBasicParameterValueCell(basicParameter.TextValue.ToString());
			}

			return parameterCell;
		}

		private void RenderArrayParameterCell(IParameter parameter, CultureInfo cultureInfo, string headerStyle, HtmlTableCell parameterCell)
		{
			var arrayParameter = (ArrayParameter)parameter;
			// Each formatted string is wrapped in a CompositeValueFormatter, the element type the
			// composite formatter renders.
			var arrayParameterValues = arrayParameter.FormattedValues(NumberFormat, cultureInfo)
				.Select(value => new CompositeValueFormatter(value)).ToList();

			parameterCell.Controls.Add(_compositeFormatter.RenderArrayParameter(0, arrayParameter.Name, arrayParameter.Units, arrayParameterValues, headerStyle));
		}

		private void RenderLookupTableParameterCell(IParameter parameter, CultureInfo cultureInfo, string headerStyle, HtmlTableCell parameterCell)
		{
			var lookupTableParameter = (LookupTableParameter)parameter;
			// Exactly one index array gives a two-dimensional table of index against output. Any
			// other count takes the else branch, which reads the first two index arrays and
			// ignores any beyond them.
			if (lookupTableParameter.IndexArrays.Count() == 1)
			{
				var indexArray = lookupTableParameter.IndexArrays[0];
				var indexArrayParameterValues = indexArray.FormattedValues(NumberFormat, cultureInfo)
					.Select(value => new CompositeValueFormatter(value)).ToList();

				var outputArray = lookupTableParameter.OutputArray;
				var outputArrayParameterValues = outputArray.FormattedValues(NumberFormat, cultureInfo)
					.Select(value => new CompositeValueFormatter(value)).ToList();
				parameterCell.Controls.Add(_compositeFormatter.RenderLookupTable2DParameter(0, indexArray.Name, indexArray.Units, outputArray.Name,
																				outputArray.Units, indexArrayParameterValues, outputArrayParameterValues, headerStyle));
			}
			else
			{
				// In the three-dimensional case the first index array is treated as the horizontal
				// axis and the second as the vertical.
				var horzIndexArray = lookupTableParameter.IndexArrays[0];
				var horzIndexArrayParameterValues = horzIndexArray.FormattedValues(NumberFormat, cultureInfo)
					.Select(value => new CompositeValueFormatter(value)).ToList();

				var vertIndexArray = lookupTableParameter.IndexArrays[1];
				var vertIndexArrayParameterValues = vertIndexArray.FormattedValues(NumberFormat, cultureInfo)
					.Select(value => new CompositeValueFormatter(value)).ToList();

				var outputArray = lookupTableParameter.OutputArray;
				var outputArrayParameterValues = outputArray.FormattedValues(NumberFormat, cultureInfo)
					.Select(value => new CompositeValueFormatter(value)).ToList();
				parameterCell.Controls.Add(_compositeFormatter.RenderLookupTable3DParameter(0, horzIndexArray.Name, horzIndexArray.Units, vertIndexArray.Name, vertIndexArray.Units,outputArray.Name,
																				outputArray.Units, horzIndexArrayParameterValues, vertIndexArrayParameterValues, outputArrayParameterValues, headerStyle));

			}
		}

		private void RenderLogicManagerParameterCell(IParameter parameter, CultureInfo cultureInfo, string headerStyle, HtmlTableCell parameterCell)
		{
			var logicManagerParameter = (LogicManagerParameter)parameter;
			// The cast throws an InvalidCastException if the parameter's value is not a
			// LogicManagerValue.
			var logicManagerValue = (LogicManagerValue)logicManagerParameter.Value;
			// The logic value, the two delay captions, their formatted values and the descriptor's
			// delay units are all passed to RenderLogicManagerParameter in one nested table.
			var logicValue = new CompositeValueFormatter(logicManagerValue.ToString());
			var delayOnText = new CompositeValueFormatter(logicManagerParameter.Descriptor.DelayOnText);
			var delayOnValue = new CompositeValueFormatter(logicManagerValue.DelayOnAsString(NumberFormat, cultureInfo));
			var delayOffText = new CompositeValueFormatter(logicManagerParameter.Descriptor.DelayOffText);
			var delayOffValue = new CompositeValueFormatter(logicManagerValue.DelayOffAsString(NumberFormat, cultureInfo));

			parameterCell.Controls.Add(_compositeFormatter.RenderLogicManagerParameter(new HtmlTable(), logicManagerParameter.Name, logicValue, delayOnText, delayOnValue, delayOffText, delayOffValue,
														   logicManagerParameter.Descriptor.DelayUnits, headerStyle));
		}

		/// <summary>
		/// Unlike the IParameter path, the values here arrive already formatted. No header style is
		/// passed, and the resulting table fills columns two and three through
		/// RenderCompositeSettingsValueDifference.
		/// </summary>
		public void RenderArrayParameterValueDifference(ParameterName name, IList<CompositeValueFormatter> parameterValues, string units)
		{
			var valueTable = GetValueDifferencesTable();

			var parameterNameRow = new HtmlTableRow();

			parameterNameRow.Cells.Add(RenderParameterNameCell(name.DisplayName));

			parameterNameRow.Cells.Add(RenderCompositeSettingsValueDifference(_compositeFormatter.RenderArrayParameter(0, name, units, parameterValues)));

			valueTable.Rows.Add(parameterNameRow);
		}

		public void Render2DLookupTableParameterValueDifference(ParameterName name, ParameterName indexName, IList<CompositeValueFormatter> indexValues, string indexUnits, ParameterName outputName,
																IList<CompositeValueFormatter> outputValues, string outputUnits)
		{
			var valueTable = GetValueDifferencesTable();

			var parameterNameRow = new HtmlTableRow();

			parameterNameRow.Cells.Add(RenderParameterNameCell(name.DisplayName));

			parameterNameRow.Cells.Add(RenderCompositeSettingsValueDifference(_compositeFormatter.RenderLookupTable2DParameter(0, indexName, indexUnits, outputName, outputUnits, indexValues,
																outputValues)));

			valueTable.Rows.Add(parameterNameRow);
		}

		public void Render3DLookupTableParameterValueDifference(ParameterName name, ParameterName vertIndexName, ParameterName horzIndexName, ParameterName outputName, IList<CompositeValueFormatter> vertIndexValues,
																string vertIndexUnits, IList<CompositeValueFormatter> horzIndexValues, string horzIndexUnits, IList<CompositeValueFormatter> outputValues, string outputUnits)
		{
			var valueTable = GetValueDifferencesTable();

			var parameterNameRow = new HtmlTableRow();

			parameterNameRow.Cells.Add(RenderParameterNameCell(name.DisplayName));

			parameterNameRow.Cells.Add(RenderCompositeSettingsValueDifference(_compositeFormatter.RenderLookupTable3DParameter(0, vertIndexName, vertIndexUnits, horzIndexName, horzIndexUnits, outputName, outputUnits,
																							 vertIndexValues, horzIndexValues, outputValues)));

			valueTable.Rows.Add(parameterNameRow);
		}

		/// <summary>
		/// differenceTable is an empty container that RenderLogicManagerParameter fills and
		/// returns.
		/// </summary>
		public void RenderLogicManagerParameterValueDifference(ParameterName name, CompositeValueFormatter logicValue, CompositeValueFormatter delayOnText, CompositeValueFormatter delayOnValue,
															   CompositeValueFormatter delayOffText, CompositeValueFormatter delayOffValue, string units)
		{
			var valueTable = GetValueDifferencesTable();

			var parameterNameRow = new HtmlTableRow();

			var differenceTable = new HtmlTable();

			parameterNameRow.Cells.Add(RenderParameterNameCell(name.DisplayName));

			parameterNameRow.Cells.Add(RenderCompositeSettingsValueDifference(_compositeFormatter.RenderLogicManagerParameter(differenceTable,
																	name, logicValue, delayOnText, delayOnValue, delayOffText, delayOffValue, units)));

			valueTable.Rows.Add(parameterNameRow);
		}

		/// <summary>
		/// The file name is drawn with RenderParameterNameCell as well, so both cells share the
		/// name style and the 200 width. Both are set through InnerText, so their text is
		/// HTML-encoded.
		/// </summary>
		public void RenderNameDifference(ParameterName name, string missingFileName)
		{
			var nameTable = GetNameDifferencesTable();

			var parameterNameRow = new HtmlTableRow();

			parameterNameRow.Cells.Add(RenderParameterNameCell(name.DisplayName));
			parameterNameRow.Cells.Add(RenderParameterNameCell(missingFileName));

			nameTable.Rows.Add(parameterNameRow);
		}

		/// <summary>
		/// Writes the buffered rows as one table and then clears them, so callers can flush in
		/// batches. Each batch becomes a separate table element, and the header rows appear only in
		/// the first one because clearing removes them too. Nothing is written if the table was
		/// never created. The table object itself is kept, so later rows keep its spacing and
		/// border settings.
		/// </summary>
		public void RenderValueDifferencesTable()
		{
			if (_valueDifferencesTable != null)
			{
				_valueDifferencesTable.RenderControl(_writer);
				_valueDifferencesTable.Rows.Clear();
			}
		}

		public void RenderNameDifferencesTable()
		{
			if (_nameDifferencesTable != null)
			{
				_nameDifferencesTable.RenderControl(_writer);
				_nameDifferencesTable.Rows.Clear();
			}
		}

		/// <summary>
		/// Writes any remaining value rows, an empty paragraph as a separator, and the remaining
		/// name rows. The two RenderEndTag calls then close body and html, the last two tags still
		/// open from the constructor.
		/// </summary>
		public void Close()
		{
			RenderValueDifferencesTable();
			new HtmlGenericControl("p").RenderControl(_writer);
			RenderNameDifferencesTable();

			_writer.RenderEndTag();
			_writer.RenderEndTag();

			_writer.Flush();
		}


		/// <summary>
		/// Width and class are set before the text. InnerText encodes the name, so characters such
		/// as "&lt;" in a parameter name appear literally.
		/// </summary>
		private HtmlTableCell RenderParameterNameCell(string name)
		{
			var parameterName = new HtmlTableCell();
			parameterName.Width = "200";
			AddStyle(parameterName, _style.Name);
			parameterName.InnerText = name;
			return parameterName;
		}

		/// <summary>
		/// Created on first use with no cell spacing, collapsed borders and 5 padding. The
		/// constructor's header call creates it, so later calls reuse the same instance.
		/// </summary>
		private HtmlTable GetValueDifferencesTable()
		{
			if (_valueDifferencesTable == null)
			{
				_valueDifferencesTable = new HtmlTable();
				_valueDifferencesTable.CellSpacing = 0;
				_valueDifferencesTable.Style.Add(HtmlTextWriterStyle.BorderCollapse, "collapse");
				_valueDifferencesTable.CellPadding = 5;
			}
			return _valueDifferencesTable;
		}

		private HtmlTable GetNameDifferencesTable()
		{
			if (_nameDifferencesTable == null)
			{
				_nameDifferencesTable = new HtmlTable();
				_nameDifferencesTable.CellSpacing = 0;
				_nameDifferencesTable.Style.Add(HtmlTextWriterStyle.BorderCollapse, "collapse");
				_nameDifferencesTable.CellPadding = 5;
			}
			return _nameDifferencesTable;
		}

		/// <summary>
		/// The head holds only the charset meta tag and the style sheet written by _style.
		/// RenderEndTag closes the head opened here.
		/// </summary>
		private void AddHtmlHeader()
		{
		   _writer.RenderBeginTag(HtmlTextWriterTag.Head);

			RenderEncodingTag();

		   _style.RenderStyles(_writer);

		   _writer.RenderEndTag();
		   _writer.WriteLine();
		}

		private void RenderEncodingTag()
		{
			_writer.AddAttribute("http-equiv", "Content-Type");
			_writer.AddAttribute(HtmlTextWriterAttribute.Content, "text/html; charset=UTF-8");
			_writer.RenderBeginTag("meta");
			_writer.RenderEndTag();
			_writer.WriteLine();
		}

		/// <summary>
		/// The date uses DateTime.Now with the current culture's default format.
		/// </summary>
		private void AddTitleHeader()
		{
			_writer.RenderBeginTag(HtmlTextWriterTag.H1);
			_writer.Write(Title);
			_writer.RenderEndTag();
			_writer.WriteLine();
			_writer.RenderBeginTag(HtmlTextWriterTag.P);
			_writer.Write("Date: " + DateTime.Now);
			_writer.RenderEndTag();
		}

		/// <summary>
		/// Every basic value is wrapped in a one-row nested table, so basic and composite cells
		/// have the same structure.
		/// </summary>
		private HtmlTableCell RenderBasicParameterValueCell(string value)
		{
			var parameterCell = new HtmlTableCell();
			AddStyle(parameterCell, _style.BasicParameterDifference);

			var differenceTable = new HtmlTable();
			var valueRow = new HtmlTableRow();

			var actualValueCell = new HtmlTableCell();
			actualValueCell.InnerText = value;
			valueRow.Cells.Add(actualValueCell);

			// add an empty cell to ensure table has full differences column so title row extends far enough
			var spacerValueCell = new HtmlTableCell();
			spacerValueCell.InnerText = string.Empty;
			valueRow.Cells.Add(spacerValueCell);

			differenceTable.Rows.Add(valueRow);

			parameterCell.Controls.Add(differenceTable);
			return parameterCell;
		}

		/// <summary>
		/// ColSpan 2 makes a composite value cover both file columns, where basic values would take
		/// one column each.
		/// </summary>
		private HtmlTableCell RenderCompositeSettingsValueDifference(HtmlTable compositeValueDifference)
		{
			var parameterNameCell = new HtmlTableCell();
			parameterNameCell.ColSpan = 2;
			AddStyle(parameterNameCell, _style.TableGridCell);
			parameterNameCell.Align = "center";
			parameterNameCell.Controls.Add(compositeValueDifference);
			return parameterNameCell;
		}

		private void AddStyle(HtmlTableCell cell, string className)
		{
			cell.Attributes.Add("class", className);
		}

		#endregion

		#region Fields

		private const string Title = "Settings File Differences";
		/// <summary>
		/// {0} is the heading level and {1} the heading text.
		/// </summary>
		private const string Header = "<h{0}>{1}</h{0}>";
		private readonly HtmlTextWriter _writer;
		private readonly CompositeParameterFormatter _compositeFormatter;
		/// <summary>
		/// Both tables stay null until their Get method first runs. The render methods check for
		/// null so that nothing is written before then.
		/// </summary>
		private HtmlTable _valueDifferencesTable;
		private HtmlTable _nameDifferencesTable;

		private readonly SettingsDifferencesHtmlStyle _style = new SettingsDifferencesHtmlStyle();

		#endregion
	}
}
