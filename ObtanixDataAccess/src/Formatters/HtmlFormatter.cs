/*
 * Writes one HTML page to the caller's stream, piece by piece, as parameters are exported. The
 * constructor writes the doctype, opens html, writes the head, opens body and flushes. Each Render
 * call then adds content, and Close ends body and html. Basic and logic-manager parameters are
 * held as rows in one shared parameter table. That table is written out only when an array,
 * lookup, event-status, footer or Close call needs its own output to follow, which keeps the page
 * in call order. RenderHeader does not write the held rows first, so it belongs before any
 * parameter calls.
 */
#region Using Declarations
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Resources;
using Obtanix.Sid.Descriptors;
#endregion
namespace Obtanix.DataAccess.Formatters
{
    ///<summary>HTML formatter implementing IExportFormatter</summary>
    public class HtmlFormatter : IExportFormatter
    {
        #region Private Data
        /// <summary>
        /// Width used for indent cells, heading cells and value cells, written as the HTML width
        /// attribute.
        /// </summary>
        private const int PARAMETER_NAME_CELL_WIDTH = 100;

        /// <summary>
        /// All output goes through this writer; StreamWriter buffers, so text reaches the stream
        /// only when Flush is called here or in Close.
        /// </summary>
        private readonly HtmlTextWriter _writer;
        /// <summary>
        /// Holds rows not yet written. It is null until first needed, then reused: it is cleared
        /// after each write, never replaced.
        /// </summary>
        private HtmlTable _parametersTable;
        private readonly IHtmlStyle _htmlStyle;
        /// <summary>
        /// Shares this writer and style, so its direct output falls between the shared table's
        /// writes in call order.
        /// </summary>
        private readonly HtmlTableParamFormatter _tableFormatter;
        /// <summary>
        /// Leading name parts (all but the last) of the previous parameter. It starts empty, so the
        /// first parameter gets a heading row for every leading part.
        /// </summary>
        private string[] _previousName = new string[0];
        #endregion
        #region Constructor
        public HtmlFormatter(Stream stream, IHtmlStyle style)
        {
            // UTF-8 here matches the charset that RenderEncodingTag declares in the meta tag; tabs
            // are used for indentation.
            _writer = new HtmlTextWriter(new StreamWriter(stream, Encoding.UTF8), "\t");
            _htmlStyle = style;
            _tableFormatter = new HtmlTableParamFormatter(_writer, _htmlStyle);

            _writer.WriteLine("<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">");
            _writer.RenderBeginTag(HtmlTextWriterTag.Html);
            AddHtmlHeader();
            _writer.RenderBeginTag(HtmlTextWriterTag.Body);
            // Pushes the preamble through the StreamWriter buffer so it reaches the stream before
            // any parameter output.
            _writer.Flush();
        }
        #endregion
        #region Private Functions
        /// <summary>
        /// Creates the shared table on first use without writing anything; later calls return the
        /// same instance.
        /// </summary>
        private HtmlTable GetParametersTable()
        {
            if (_parametersTable is null)
            {
                _parametersTable = new HtmlTable()
                {
                    Border = 0
                };
            }
            return _parametersTable;
        }

        /// <summary>
        /// Writes the held rows, if any table exists yet, and empties the table so the next batch
        /// starts fresh.
        /// </summary>
        private void RenderParametersTable()
        {
            if (!(_parametersTable is null))
            {
                _parametersTable.RenderControl(_writer);
                // Without this the same rows would be written again at the next flush.
                _parametersTable.Rows.Clear();
            }
        }
        private void AddHtmlHeader()
        {
            _writer.RenderBeginTag(HtmlTextWriterTag.Head);
            RenderEncodingTag();
            // The style block goes inside head so the class names set on cells later resolve
            // against it.
            _htmlStyle.RenderStyles(_writer);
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
        /// Passes width 0, so the row's cells get no width attribute.
        /// </summary>
        private HtmlTableRow AddHtmlTableRow(HtmlTable table, params object[] fields)
        {
            HtmlTableRow row = new HtmlTableRow();
            AddHtmlTableCells(row, 0, fields);
            table.Rows.Add(row);
            return row;
        }

        private HtmlTableCell AddHtmlTableCell(HtmlTableRow row, int width, object obj)
        {
            HtmlTableCell cell = new HtmlTableCell();
            if (width > 0)
            {
                cell.Width = width.ToString();
            }
            // A null field gives an empty cell; other values are rendered through LiteralControl
            // as their ToString text.
            cell.Controls.Add(new LiteralControl((obj is null) ? string.Empty : obj.ToString()));
            row.Cells.Add(cell);
            return cell;
        }

        private HtmlTableCell[] AddHtmlTableCells(HtmlTableRow row, int width, params object[] fields)
        {
            List<HtmlTableCell> cells = new List<HtmlTableCell>(fields.Length);
            foreach (object obj in fields)
            {
                HtmlTableCell cell = AddHtmlTableCell(row, width, obj);
                cells.Add(cell);
            }
            return cells.ToArray();
        }

        /// <summary>
        /// A negative count is clamped to zero so the array allocation below cannot fail; the null
        /// entries become that many blank indent cells.
        /// </summary>
        private HtmlTableCell[] AddHtmlEmptyCells(HtmlTableRow row, int count, int width)
        {
            if (count <= 0)
            {
                count = 0;
            }
            return AddHtmlTableCells(row, width, new object[count]);
        }

        /// <summary>
        /// Adds a heading row for each leading name part that differs from the previous parameter's
        /// and returns the indent level for the parameter's own row. For example, with previous
        /// {"A","B"} and fullName {"A","C","X"}, "A" is skipped, "C" gets a row with one blank
        /// cell, _previousName becomes {"A","C"}, and 2 is returned.
        /// </summary>
        private int AddNameHierarchy(string[] fullName)
        {
            HtmlTable table = GetParametersTable();

            int level = 0;
            bool changed = false;
            // A one-part name adds no headings and returns level 0. fullName needs at least one
            // part, since an empty array makes the size below negative.
            if (fullName.Length > 1)
            {
                for (level = 0; (level < fullName.Length - 1); level++)
                {
                    // Once an earlier part differs, every later part gets a heading row too.
                    if (changed || (level >= _previousName.Length) || (!fullName[level].Equals(_previousName[level])))
                    {
                        changed = true;
                        HtmlTableRow row = new HtmlTableRow();
                        // level blank cells indent the heading under its parent; a heading at
                        // depth 2 gets two blank cells.
                        AddHtmlEmptyCells(row, level, PARAMETER_NAME_CELL_WIDTH);
                        HtmlTableCell[] cells = AddHtmlTableCells(row, PARAMETER_NAME_CELL_WIDTH, fullName[level]);
                        cells[0].Attributes.Add("class", _htmlStyle.ParameterNameStyleName);
                        table.Rows.Add(row);
                    }
                }
            }
            // The name is stored even when no heading was added, so the next call compares against
            // this parameter.
            _previousName = new string[fullName.Length - 1];
            for (int i = 0; i < _previousName.Length; i++)
            {
                _previousName[i] = fullName[i];
            }
            // For names of two or more parts the loop ends at fullName.Length - 1, the depth just
            // below the last heading.
            return level;
        }
        #endregion
        #region IExportFormatter Members
        /// <summary>
        /// Writes straight to the writer; it does not touch the shared parameter table.
        /// </summary>
        public void RenderHeader(string mainHeading, string[,] headerTable, string additionalText)
        {
            if (!(mainHeading is null))
            {
                _writer.RenderBeginTag(HtmlTextWriterTag.H1);
                _writer.Write(mainHeading);
                _writer.RenderEndTag();
            }
            _writer.WriteLine();
            RenderHeaderTable(headerTable);
            if (!(additionalText is null))
            {
                _writer.RenderBeginTag(HtmlTextWriterTag.P);
                // CRLF is replaced before lone LF, so a Windows line break becomes one <br> rather
                // than two.
                string replaced = additionalText.Replace(Environment.NewLine, "<br>");
                _writer.Write(replaced.Replace("\n", "<br>"));
                _writer.RenderEndTag(); //P
            }
            _writer.WriteLine();
        }

        private void RenderHeaderTable(string[,] headerText)
        {
            HtmlTable table = new HtmlTable();
            // Expects a [2, n] array: row i pairs headerText[0, i] as label with headerText[1, i]
            // as value, so a 2×3 array (Length 6) gives 3 rows.
            for (int i = 0; i < (headerText.Length / 2); i++)
            {
                HtmlTableRow row = AddHtmlTableRow(table, headerText[0, i], headerText[1, i]);
                foreach (HtmlTableCell cell in row.Cells)
                {
                    cell.Attributes.Add("class", _htmlStyle.HeaderTextStyleName);
                }
            }
            table.RenderControl(_writer);
        }

        public void RenderBasicParameter(ParameterName name, string value)
        {
            // Empty units still give the row its third cell, matching rows that have units.
            RenderBasicParameter(name, value, string.Empty);
        }

        public void RenderBasicParameter(ParameterName name, string value, string units)
        {
            // The row is level blank cells followed by name, value and units, so cells[1] below is
            // the value.
            int level = AddNameHierarchy(name.AsArray);
            HtmlTable table = GetParametersTable();

            HtmlTableRow row = new HtmlTableRow();
            AddHtmlEmptyCells(row, level, PARAMETER_NAME_CELL_WIDTH);
            HtmlTableCell[] cells = AddHtmlTableCells(row, 0, name.LastSubName, value, units);
            // Only the value cell gets a fixed width and the basic style; the name and units cells
            // have none.
            cells[1].Width = PARAMETER_NAME_CELL_WIDTH.ToString();
            cells[1].Attributes.Add("class", _htmlStyle.BasicParameterStyleName);
            table.Rows.Add(row);
        }

        public void RenderArrayParameter(ParameterName name, string[] values, string units)
        {
            int level = AddNameHierarchy(name.AsArray);
            // The headings just added to the shared table are written first, so they appear above
            // the table that _tableFormatter writes directly.
            RenderParametersTable();
            _tableFormatter.RenderArrayParameter(level, name, values, units);
        }

        public void RenderLookupTable2DParameter(ParameterName indexName, string[] indexValues, string indexUnits, ParameterName outputName, string[] outputValues, string outputUnits)
        {
            // Headings come from the output name only; the index names go only to the table
            // formatter.
            int level = AddNameHierarchy(outputName.AsArray);
            RenderParametersTable();
            _tableFormatter.RenderLookupTable2DParameter(level,
                indexName, indexValues, indexUnits,
                outputName, outputValues, outputUnits);
        }

        public void RenderLookupTable3DParameter(ParameterName vertIndexName, string[] vertIndexValues, string vertIndexUnits, ParameterName horzIndexName, string[] horzIndexValues, string horzIndexUnits, ParameterName outputName, string[] outputValues, string outputUnits)
        {
            int level = AddNameHierarchy(outputName.AsArray);
            RenderParametersTable();
            _tableFormatter.RenderLookupTable3DParameter(level,
                vertIndexName, vertIndexValues, vertIndexUnits,
                horzIndexName, horzIndexValues, horzIndexUnits,
                outputName, outputValues, outputUnits);
        }

        /// <summary>
        /// Adds three rows at the same indent: name with logic value, then the delay-on and
        /// delay-off lines, which share delayUnits. All three stay held until the next flush.
        /// </summary>
        public void RenderLogicManagerParameter(ParameterName name, string logicValue, string delayOnText, string delayOnValue, string delayOffText, string delayOffValue, string delayUnits)
        {
            int level = AddNameHierarchy(name.AsArray);
            HtmlTable table = GetParametersTable();

            HtmlTableRow row = new HtmlTableRow();
            AddHtmlEmptyCells(row, level, PARAMETER_NAME_CELL_WIDTH);
            HtmlTableCell[] cells = AddHtmlTableCells(row, 0, name.LastSubName, logicValue);
            table.Rows.Add(row);

            row = new HtmlTableRow();
            AddHtmlEmptyCells(row, level, PARAMETER_NAME_CELL_WIDTH);
            cells = AddHtmlTableCells(row, 0, delayOnText, delayOnValue, delayUnits);
            cells[1].Width = PARAMETER_NAME_CELL_WIDTH.ToString();
            cells[1].Attributes.Add("class", _htmlStyle.BasicParameterStyleName);
            table.Rows.Add(row);

            row = new HtmlTableRow();
            AddHtmlEmptyCells(row, level, PARAMETER_NAME_CELL_WIDTH);
            cells = AddHtmlTableCells(row, 0, delayOffText, delayOffValue, delayUnits);
            cells[1].Width = PARAMETER_NAME_CELL_WIDTH.ToString();
            cells[1].Attributes.Add("class", _htmlStyle.BasicParameterStyleName);
            table.Rows.Add(row);
        }

        /// <summary>
        /// Adds the headings and name row, then flushes the shared parameter table before the
        /// events table is written.
        /// </summary>
        public void RenderEventStatusParameter(ParameterName name, string[] attributes, IList<string[]> events)
        {
            int level = AddNameHierarchy(name.AsArray);
            HtmlTableRow nameRow = new HtmlTableRow();
            AddHtmlEmptyCells(nameRow, level, PARAMETER_NAME_CELL_WIDTH);
            AddHtmlTableCells(nameRow, 0, name.LastSubName);
            GetParametersTable().Rows.Add(nameRow);
            // Writes the name row now, so the events table, written directly, follows it.
            RenderParametersTable();

            HtmlTable table = new HtmlTable();
            table.Attributes.Add("class", _htmlStyle.TableStyleName);
            HtmlTableRow row = new HtmlTableRow();

            row = new HtmlTableRow();
            // The header row has one cell per attribute string.
            HtmlTableCell[] cells = AddHtmlTableCells(row, 0, attributes);
            foreach (HtmlTableCell cell in cells)
            {
                cell.Attributes.Add("class", _htmlStyle.EventStatusHeaderStyleName);
            }
            table.Rows.Add(row);

            row = new HtmlTableRow();
            bool light = true;
            foreach (string[] obj in events)
            {
                // cells has one entry per string in obj, so iCell indexes both arrays in step.
                cells = AddHtmlTableCells(row, 0, obj);
                for (int iCell = 0; iCell < cells.Length; iCell++)
                {
                    float asFloat;
                    DateTime asDate;
                    // Text that parses as a number or a date in the current culture gets the
                    // right-aligned class; "12.5" does, and so does a date string. A null entry
                    // parses as neither.
                    if (float.TryParse(obj[iCell], out asFloat) || DateTime.TryParse(obj[iCell], out asDate))
                    {
                        cells[iCell].Attributes.Add("class", light ? _htmlStyle.EventStatusLightRAlignCellStyleName : _htmlStyle.EventStatusDarkRAlignCellStyleName);
                    }
                    else
                    {
                        cells[iCell].Attributes.Add("class", light ? _htmlStyle.EventStatusLightCellStyleName : _htmlStyle.EventStatusDarkCellStyleName);
                    }
                }
                table.Rows.Add(row);

                row = new HtmlTableRow();
                // Alternates for each event, so data rows go light, dark, light…
                light = !light;
            }

            table.RenderControl(_writer);
        }
        /// <summary>
        /// Writes held rows first so the footer follows them. Unlike the header text, footer must
        /// not be null, because Replace is called on it.
        /// </summary>
        public void RenderFooter(string footer)
        {
            RenderParametersTable();
            _writer.RenderBeginTag(HtmlTextWriterTag.P);
            string replaced = footer.Replace(Environment.NewLine, "<br>");
            _writer.Write(replaced.Replace("\n", "<br>"));
            _writer.RenderEndTag(); //P
            _writer.WriteLine();
        }

        /// <summary>
        /// Must be the last call: it writes any held rows, closes the body and html tags opened by
        /// the constructor, then flushes.
        /// </summary>
        public void Close()
        {
            RenderParametersTable();
            _writer.RenderEndTag(); //Body
            _writer.RenderEndTag(); //Html
            _writer.Flush();
        }
        #endregion
    }
}
