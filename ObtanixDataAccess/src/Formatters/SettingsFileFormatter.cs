/*
 * Streams an HTML report of settings parameters to a UTF-8 stream through one HtmlTextWriter. The
 * constructor writes the doctype, the head with encoding and styles, and opens the body. Callers
 * then render a header, parameters and a footer, and Close ends the body and html elements and
 * flushes. Parameter name rows are buffered in a shared table, which is written out and emptied
 * before any table that is rendered straight to the writer, so output keeps call order.
 * PreviousName remembers the last name's parent path so a caller's callback can skip repeated
 * levels.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess.Formatters
{
	internal class SettingsFileFormatter
	{
		/// <summary>
		/// Owns the output; every render method writes here in call order.
		/// </summary>
		private readonly HtmlTextWriter _writer;
		private readonly CompositeParameterFormatter _compositeFormatter;
		private readonly HtmlStyle _htmlStyle;

		/// <summary>
		/// Buffer of name-hierarchy rows, created on first use by GetParametersTable and emptied
		/// each time it is rendered.
		/// </summary>
		private HtmlTable _parametersTable;

		public SettingsFileFormatter(Stream stream, HtmlStyle htmlStyle)
		{
			_writer = new HtmlTextWriter(new StreamWriter(stream, Encoding.UTF8), "\t");
			_htmlStyle = htmlStyle;
			_compositeFormatter = new CompositeParameterFormatter(_writer, _htmlStyle);

			_writer.WriteLine("<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">");
			_writer.AddAttribute("lang", System.Globalization.CultureInfo.CurrentCulture.ToString());
			_writer.RenderBeginTag(HtmlTextWriterTag.Html);
			AddHtmlHeader();
			_writer.RenderBeginTag(HtmlTextWriterTag.Body);
			// Flushing pushes the document start to the stream before any content is added.
			_writer.Flush();
		}

		/// <summary>
		/// Fixed width for name cells, indent cells and basic value cells.
		/// </summary>
		public int ParameterNameCellWidth
		{ get { return 100; } }

		/// <summary>
		/// Parent path of the name last passed to AddNameHierarchy; it is handed back to the row
		/// callback so levels can be compared.
		/// </summary>
		public string[] PreviousName { get; set; }


		/// <summary>
		/// Writes an optional H1, then the label/value header table, then an optional paragraph;
		/// addHeaderStyle may be null.
		/// </summary>
		public void RenderHeader(
			string mainHeading, string[,] headerTable, string additionalText, Action<HtmlTableRow, HtmlStyle> addHeaderStyle)
		{
			if (mainHeading != null)
			{
				_writer.RenderBeginTag(HtmlTextWriterTag.H1);
				_writer.WriteEncodedText(mainHeading);
				_writer.RenderEndTag();
			}
			_writer.WriteLine();

			RenderHeaderTable(headerTable, addHeaderStyle);

			if (additionalText != null)
			{
				_writer.RenderBeginTag(HtmlTextWriterTag.P);
				// Text is encoded first so the inserted br tags stay markup. The platform newline
				// is replaced before lone line feeds, so a CRLF becomes one break, not two.
				string text = HttpUtility.HtmlEncode(additionalText).Replace(Environment.NewLine, "<br>");
				_writer.Write(text.Replace("\n", "<br>"));
				_writer.RenderEndTag();
			}
			_writer.WriteLine();
		}


		/// <summary>
		/// Adds a name, value and units row to the caller's table without writing it; the value
		/// cell at index 1 gets the fixed width and the basic style.
		/// </summary>
		public void RenderBasicParameter(ParameterName name, string value, string units, HtmlTable table, HtmlTableRow htmlRow)
		{
			var cells = AddHtmlTableCells(htmlRow, 0, new object[] {name.LastSubName, value, units});
			cells[1].Width = ParameterNameCellWidth.ToString();
			cells[1].Attributes.Add("class", _htmlStyle.BasicParameterStyleName);
			table.Rows.Add(htmlRow);
		}


		/// <summary>
		/// Buffers the name path rows, writes them out, then writes the array block built from one
		/// single-value formatter per element; nameRow is the depth returned by AddNameHierarchy.
		/// </summary>
		public void RenderArrayParameter(ParameterName name, string[] values, string units, 
			Func<int, string[], string[], bool> addRowAtLevel)
		{
			int nameRow = AddNameHierarchy(name.AsArray, addRowAtLevel);

			RenderParametersTable();
			_compositeFormatter.RenderArrayParameter(
				nameRow, name, units, values.Select(value => new CompositeValueFormatter(value)).ToList()).RenderControl(_writer);
		}


		/// <summary>
		/// Follows the same order as arrays: name rows first, then the index and output values
		/// wrapped as single-value formatters.
		/// </summary>
		public void RenderLookupTable2DParameter(ParameterName indexName, string[] indexValues, string indexUnits,
			ParameterName outputName, string[] outputValues, string outputUnits, Func<int, string[], string[], bool> addRowAtLevel)
		{
			int nameRow = AddNameHierarchy(outputName.AsArray, addRowAtLevel);

			RenderParametersTable();
			_compositeFormatter.RenderLookupTable2DParameter(nameRow, indexName, indexUnits, outputName, outputUnits, 
				indexValues.Select(value => new CompositeValueFormatter(value)).ToList(),
				outputValues.Select(value => new CompositeValueFormatter(value)).ToList()).RenderControl(_writer);
		}


		public void RenderLookupTable3DParameter(ParameterName vertIndexName, string[] vertIndexValues, string vertIndexUnits, 
			ParameterName horzIndexName, string[] horzIndexValues, string horzIndexUnits, 
			ParameterName outputName, string[] outputValues, string outputUnits, Func<int, string[], string[], bool> addRowAtLevel)
		{
			int nameRow = AddNameHierarchy(outputName.AsArray, addRowAtLevel);

			RenderParametersTable();
			_compositeFormatter.RenderLookupTable3DParameter(
				nameRow, vertIndexName, vertIndexUnits, horzIndexName, horzIndexUnits, outputName, outputUnits,
				vertIndexValues.Select(value => new CompositeValueFormatter(value)).ToList(),
				horzIndexValues.Select(value => new CompositeValueFormatter(value)).ToList(),
				outputValues.Select(value => new CompositeValueFormatter(value)).ToList()).RenderControl(_writer);
		}


		/// <summary>
		/// Unlike the array and lookup methods, this passes the caller's table rather than a name
		/// depth to the composite formatter.
		/// </summary>
		public void RenderLogicManagerParameter(HtmlTable table, ParameterName name, string logicValue, string delayOnText,
			string delayOnValue, string delayOffText, string delayOffValue, string delayUnits, 
			Func<int, string[], string[], bool> addRowAtLevel)
		{
			AddNameHierarchy(name.AsArray, addRowAtLevel);

			RenderParametersTable();
			_compositeFormatter.RenderLogicManagerParameter(table, name, new CompositeValueFormatter(logicValue), 
				new CompositeValueFormatter(delayOnText), new CompositeValueFormatter(delayOnValue), 
				new CompositeValueFormatter(delayOffText), new CompositeValueFormatter(delayOffValue), delayUnits).RenderControl(_writer);
		}


		public void RenderEventStatusParameter(ParameterName name, string[] attributes, IList<string[]> events, 
			Action<bool, string[], HtmlTableCell[], HtmlStyle> addEventStatusCellAttributes)
		{
			// Rows still buffered in the shared parameters table are written before this table.
			RenderParametersTable();
			var table = new HtmlTable();
			table.Attributes.Add("class", _htmlStyle.TableStyleName);

			var row = new HtmlTableRow();

			row = new HtmlTableRow();
			var cells = AddHtmlTableCells(row, 0, attributes);
			foreach (var cell in cells)
			{
				cell.Attributes.Add("class", _htmlStyle.EventStatusHeaderStyleName);
			}
			table.Rows.Add(row);

			// Each event gets its own row. alternateStyle starts true and flips per event, so the
			// callback can stripe rows.
			row = new HtmlTableRow();
			bool alternateStyle = true;
			foreach (var eventData in events)
			{
				cells = this.AddHtmlTableCells(row, 0, eventData);
				addEventStatusCellAttributes(alternateStyle, eventData, cells, _htmlStyle);

				table.Rows.Add(row);
				row = new HtmlTableRow();
				alternateStyle = !alternateStyle;
			}

			// Written straight to the writer, not buffered.
			table.RenderControl(_writer);
		}


		/// <summary>
		/// Buffered rows are written first so they precede the footer, which gets the same encoding
		/// and line-break handling as the header text.
		/// </summary>
		public void RenderFooter(string footer)
		{
			RenderParametersTable();
			_writer.RenderBeginTag(HtmlTextWriterTag.P);
			string text = HttpUtility.HtmlEncode(footer).Replace(Environment.NewLine, "<br>");
			_writer.Write(text.Replace("\n", "<br>"));
			_writer.RenderEndTag();
			_writer.WriteLine();
		}


		/// <summary>
		/// The two end tags close the body and html elements opened in the constructor, so Close
		/// belongs last.
		/// </summary>
		public void Close()
		{
			RenderParametersTable();
			_writer.RenderEndTag();
			_writer.RenderEndTag();
			_writer.Flush();
		}


		public HtmlTable GetParametersTable()
		{
			if (_parametersTable == null)
			{
				_parametersTable = new HtmlTable();
				_parametersTable.Border = 0;
			}

			return _parametersTable;
		}


		/// <summary>
		/// Rows are cleared after rendering so the next batch starts empty while the same table
		/// object and its border setting are reused; with no table yet, nothing is written.
		/// </summary>
		public void RenderParametersTable()
		{
			if (_parametersTable != null)
			{
				_parametersTable.RenderControl(_writer);
				_parametersTable.Rows.Clear();
			}
		}


		/// <summary>
		/// Makes one cell per field, in order, appended to the row; a width above zero is applied
		/// and null fields become empty cells.
		/// </summary>
		public HtmlTableCell[] AddHtmlTableCells(HtmlTableRow row, int width, params object[] fields)
		{
			var cells = new List<HtmlTableCell>(fields.Length);

			foreach (object field in fields)
			{
				var cell = AddHtmlTableCell(row, width, field);
				cells.Add(cell);
			}

			return cells.ToArray();
		}


		/// <summary>
		/// Negative counts become zero; the array of nulls yields that many empty fixed-width
		/// cells, which indent a name by its level.
		/// </summary>
		public HtmlTableCell[] AddHtmlEmptyCells(HtmlTableRow row, int count)
		{
			if (count <= 0)
			{
				count = 0;
			}

			return AddHtmlTableCells(row, ParameterNameCellWidth, new object[count]);
		}


		/// <summary>
		/// For a path of n parts, levels 0 to n-2 are offered to addRowAtLevel, and each accepted
		/// level adds a row indented by that many empty cells and holding that part. Example: A.B.C
		/// checks levels 0 and 1, returns 2 and leaves PreviousName as [A, B]; a one-part name adds
		/// nothing and returns 0.
		/// </summary>
		public int AddNameHierarchy(string[] fullName, Func<int, string[], string[], bool> addRowAtLevel)
		{
			var table = GetParametersTable();

			int row = 0;
			if (fullName.Length > 1)
			{
				for (row = 0; row < fullName.Length - 1; row++)
				{
					if (addRowAtLevel(row, fullName, PreviousName))
					{
						var htmlRow = new HtmlTableRow();
						AddHtmlEmptyCells(htmlRow, row);
						var cells = this.AddHtmlTableCells(htmlRow, ParameterNameCellWidth, fullName[row]);
						cells[0].Attributes.Add("class", _htmlStyle.ParameterNameStyleName);
						table.Rows.Add(htmlRow);
					}
				}
			}

			// Stored after the loop so the callback compares against the previous name, not the
			// current one.
			PreviousName = new string[fullName.Length - 1];
			for (int i = 0; i < PreviousName.Length; i++)
			{
				PreviousName[i] = fullName[i];
			}
			return row;
		}


		private void RenderHeaderTable(string[,] headerText, Action<HtmlTableRow, HtmlStyle> addHeaderStyle)
		{
			var table = new HtmlTable();
			// The first dimension holds label and value; Length / 2 gives the column count, so a
			// [2,3] array yields three rows pairing headerText[0,i] with headerText[1,i].
			for (int i = 0; i < headerText.Length / 2; i++)
			{
				var row = AddHtmlTableRow(table, headerText[0, i], headerText[1, i]);
				if (addHeaderStyle != null)
				{
					addHeaderStyle(row, _htmlStyle);
				}
			}
			table.RenderControl(_writer);
		}

		private void AddHtmlHeader()
		{
			_writer.RenderBeginTag(HtmlTextWriterTag.Head);
			RenderEncodingTag();
			_htmlStyle.RenderStyles(_writer);
			_writer.RenderEndTag();
			_writer.WriteLine();
		}

		/// <summary>
		/// Declares UTF-8 in the page, matching the StreamWriter encoding.
		/// </summary>
		private void RenderEncodingTag()
		{
			_writer.AddAttribute("http-equiv", "Content-Type");
			_writer.AddAttribute(HtmlTextWriterAttribute.Content, "text/html; charset=UTF-8");
			_writer.RenderBeginTag("meta");
			_writer.RenderEndTag();
			_writer.WriteLine();
		}

		private HtmlTableRow AddHtmlTableRow(HtmlTable table, params object[] fields)
		{
			var row = new HtmlTableRow();
			AddHtmlTableCells(row, 0, fields);
			table.Rows.Add(row);
			return row;
		}

		private HtmlTableCell AddHtmlTableCell(HtmlTableRow row, int width, object obj)
		{
			var cell = new HtmlTableCell();
			if (width > 0)
			{
				cell.Width = width.ToString();
			}
			// Encoding here means field text never becomes markup.
			cell.Controls.Add(new LiteralControl(obj != null ? HttpUtility.HtmlEncode(obj.ToString()) : string.Empty));
			row.Cells.Add(cell);
			return cell;
		}
	}
}
