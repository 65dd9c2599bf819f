/*
 * Writes a parameter export as one HTML document to a stream, one parameter at a time.
 * HtmlTableFormatter opens the html, head and body tags when it is built and ends body and html in
 * Close, so the constructor, then the render calls, then Close is the order the output needs.
 * Basic and logic manager parameters are added as rows to one shared table that is held in memory,
 * and that table is written out just before anything else reaches the writer. Array, lookup and
 * event tables go straight to the shared HtmlTextWriter, either through HtmlTableParamFormatter or
 * directly. HtmlTableParamFormatter places each table inside an outer row that is shifted right by
 * one empty cell per namespace level.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess.Formatters
{
    /// <summary>
    /// Builds each array or lookup table as a fresh HtmlTable wrapped in a one-row outer table, and
    /// renders it at once to the writer it shares with HtmlTableFormatter.
    /// </summary>
    internal class HtmlTableParamFormatter
    {
        /// <summary>
        /// Width given to each indent cell, one per namespace level of the parameter name.
        /// </summary>
        private const int EmptyCellWidth = 100;
        private readonly IHtmlStyle _style;
        private readonly HtmlTextWriter _writer;

        internal HtmlTableParamFormatter(HtmlTextWriter writer, IHtmlStyle style)
        {
            _writer = writer;
            _style = style;
        }

        /// <summary>
        /// Adds the fields as unsized cells of a new row, appends the row and returns it so the
        /// caller can style its cells.
        /// </summary>
        private HtmlTableRow AddHtmlTableRow(HtmlTable table, params object[] fields)
        {
            HtmlTableRow row = new HtmlTableRow();
            AddHtmlTableCells(row, 0, fields);
            table.Rows.Add(row);
            return row;
        }

        /// <summary>
        /// A width of zero or less leaves the cell width unset, and a null value gives an empty
        /// cell. The text is added as a literal and is not encoded, so any markup in a value is
        /// written as it stands.
        /// </summary>
        private HtmlTableCell AddHtmlTableCell(HtmlTableRow row, int width, object obj)
        {
            var cell = new HtmlTableCell();
            if (width > 0)
            {
                cell.Width = width.ToString();
            }
            cell.Controls.Add(new LiteralControl(obj != null ? obj.ToString() : string.Empty)); // Allow BR and other HTML tags
            row.Cells.Add(cell);
            return cell;
        }

        /// <summary>
        /// The returned array follows the order of fields, so callers can style cells[0], cells[1]
        /// and so on by position.
        /// </summary>
        private HtmlTableCell[] AddHtmlTableCells(HtmlTableRow row, int width, params object[] fields)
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
        /// A negative count is clamped to zero, because new object[-1] would throw. This way a name
        /// deeper than the expected maximum just gets no padding. The all-null array becomes empty
        /// cells.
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
        /// Builds the outer row as `level` empty indent cells followed by one cell holding a new
        /// inner table, and returns the inner table for the caller to fill. For example, level 2
        /// gives two 100-wide blank cells, then the table.
        /// </summary>
        private HtmlTable GetLookupTableContainer(HtmlTable outerTable, int level)
        {
            var table = new HtmlTable();
            table.Attributes.Add("class", _style.TableStyleName);
            var row = new HtmlTableRow();
            AddHtmlEmptyCells(row, level, EmptyCellWidth);
            var cell = new HtmlTableCell();
            cell.Controls.Add(table);
            row.Cells.Add(cell);
            outerTable.Rows.Add(row);
            return table;
        }

        /// <summary>
        /// Puts a newline after every character and then drops the last one, so "kPa" becomes
        /// "k\nP\na". The text must be non-empty, since an empty builder would ask ToString for a
        /// length of -1.
        /// </summary>
        private string GetRotatedText(string text)
        {
            var sb = new StringBuilder();
            foreach (char c in text)
            {
                sb.Append(c);
                sb.Append("\n");
            }
            return sb.ToString(0, sb.Length - 1);
        }

        /// <summary>
        /// Lays out two rows: a header with the name and an optional " (units)" suffix, then one
        /// cell per value. A null units value leaves out the suffix entirely.
        /// </summary>
        internal void RenderArrayParameter(int level, ParameterName name, string[] values, string units)
        {
            var outerTable = new HtmlTable();
            var tableWithIndex = GetLookupTableContainer(outerTable, level);
            var row = new HtmlTableRow();
            var headerCell = new HtmlTableCell();
            headerCell.Attributes.Add("class", _style.LookupTableHeaderStyleName);
            // The header spans exactly as many columns as there are values, so it sits over the
            // whole value row.
            headerCell.ColSpan = values.Length;
            string unitsText = units == null ? String.Empty : " (" + units + ")";
            headerCell.Controls.Add(new LiteralControl(name.LastSubName + unitsText));
            row.Cells.Add(headerCell);
            tableWithIndex.Rows.Add(row);
            row = new HtmlTableRow();
            var rowCells = AddHtmlTableCells(row, 0, values);
            foreach (HtmlTableCell cell in rowCells)
            {
                cell.Attributes.Add("class", _style.LookupTableCellStyleName);
            }
            tableWithIndex.Rows.Add(row);
            outerTable.RenderControl(_writer);
        }

        /// <summary>
        /// Lays out two columns, index and output, under a header row, with one row per index
        /// value. If there are fewer outputs than indexes, the extra rows get an empty output cell.
        /// Outputs past the last index are not shown.
        /// </summary>
        internal void RenderLookupTable2DParameter(int level, ParameterName indexName, string[] indexValues, string indexUnits,
                                                   ParameterName outputName, string[] outputValues, string outputUnits)
        {
            var outerTable = new HtmlTable();
            var tableWithIndex = GetLookupTableContainer(outerTable, level);
            string indexUnitsText = indexUnits == null ? String.Empty : " (" + indexUnits + ")";
            string outputUnitsText = outputUnits == null ? String.Empty : " (" + outputUnits + ")";
            var headerRow = AddHtmlTableRow(tableWithIndex, indexName.LastSubName + indexUnitsText, outputName.LastSubName + outputUnitsText);
            foreach (HtmlTableCell cell in headerRow.Cells)
            {
                cell.Attributes.Add("class", _style.LookupTableHeaderStyleName);
            }
            for (int i = 0; i < indexValues.Length; i++)
            {
                // For example, 3 index values and 2 outputs give a third row with its output left
                // blank.
                var row = AddHtmlTableRow(tableWithIndex, indexValues[i], outputValues.Length < i + 1 ? null : outputValues[i]);
                foreach (HtmlTableCell cell in row.Cells)
                {
                    cell.Attributes.Add("class", _style.LookupTableCellStyleName);
                }
            }
            outerTable.RenderControl(_writer);
        }

        /// <summary>
        /// Builds a grid. The first row is a 2x2 corner cell plus the horizontal index header. The
        /// second row holds the horizontal index values. Then comes one row per vertical index
        /// value, and the first of these also carries the rotated vertical header that spans all of
        /// them. A last row holds the output name.
        /// </summary>
        internal void RenderLookupTable3DParameter(int level, ParameterName vertIndexName, string[] vertIndexValues, string vertIndexUnits,
                                                   ParameterName horzIndexName, string[] horzIndexValues, string horzIndexUnits,
                                                   ParameterName outputName, string[] outputValues, string outputUnits)
        {
            var outerTable = new HtmlTable();
            var tableWithIndex = GetLookupTableContainer(outerTable, level);
            var row = new HtmlTableRow();
            var headerCell = new HtmlTableCell();
            headerCell.Attributes.Add("class", _style.LookupTableHeaderStyleName);
            headerCell.ColSpan = horzIndexValues.Length;
            string horzIndexUnitsText = horzIndexUnits == null ? String.Empty : " (" + horzIndexUnits + ")";
            headerCell.Controls.Add(new LiteralControl(horzIndexName.LastSubName + horzIndexUnitsText));
            // The corner spans two columns, for the rotated header and the vertical index values,
            // and two rows, the header row and the horizontal index row. That lets the horizontal
            // index values start right under the header.
            var cells = AddHtmlEmptyCells(row, 1, 0); // Special one-cell row with RowSpan
            cells[0].ColSpan = 2;
            cells[0].RowSpan = 2;
            cells[0].Attributes.Add("class", _style.LookupTableHeaderStyleName);
            row.Cells.Add(headerCell);
            tableWithIndex.Rows.Add(row);
            row = new HtmlTableRow();
            HtmlTableCell[] horzIndexCells = AddHtmlTableCells(row, 0, horzIndexValues);
            foreach (HtmlTableCell cell in horzIndexCells)
            {
                cell.Attributes.Add("class", _style.LookupTableIndexStyleName);
            }
            tableWithIndex.Rows.Add(row);
            row = new HtmlTableRow();
            headerCell = new HtmlTableCell();
            // The cell spans every data row, so it is added only to the first one. Width "1" keeps
            // the column narrow for text stacked one character per line.
            headerCell.RowSpan = vertIndexValues.Length;
            headerCell.Width = "1";
            headerCell.Attributes.Add("class", _style.LookupTableHeaderStyleName);
            string vertIndexUnitsText = vertIndexUnits == null ? String.Empty : " (" + vertIndexUnits + ")";
            string rotatedText = GetRotatedText(vertIndexName.LastSubName + vertIndexUnitsText);
            headerCell.Controls.Add(new LiteralControl("<div>" + rotatedText + "</div>"));
            row.Cells.Add(headerCell);
            for (int vertIndex = 0; vertIndex < vertIndexValues.Length; vertIndex++)
            {
                var vertIndexCell = AddHtmlTableCell(row, 0, vertIndexValues[vertIndex]);
                vertIndexCell.Attributes.Add("class", _style.LookupTableIndexStyleName);
                for (int horzIndex = 0; horzIndex < horzIndexValues.Length; horzIndex++)
                {
                    object output;
                    // A full grid holds outputs row by row: 2 vertical by 3 horizontal gives 6
                    // outputs, and vertical 1, horizontal 2 reads index 1*3+2=5. Otherwise a
                    // (V-1)x(H-1) grid is assumed, with the last row and last column left blank.
                    // With V=3 and H=4, vertical 1, horizontal 2 reads 1*3+2=5.
                    if (outputValues.Length == vertIndexValues.Length * horzIndexValues.Length)
                    {
                        output = outputValues[vertIndex * horzIndexValues.Length + horzIndex];
                    }
                    else
                    {
                        output = (horzIndex == horzIndexValues.Length - 1 || vertIndex == vertIndexValues.Length - 1) ? null
                                     : outputValues[vertIndex * (horzIndexValues.Length - 1) + horzIndex];
                    }
                    var cell = AddHtmlTableCell(row, 0, output);
                    cell.Attributes.Add("class", _style.LookupTableCellStyleName);
                }
                tableWithIndex.Rows.Add(row);
                row = new HtmlTableRow();
            }
            // The footer row puts a two-column corner under the vertical header and index columns,
            // then the output name spans the value columns.
            row = new HtmlTableRow();
            headerCell = new HtmlTableCell();
            headerCell.ColSpan = horzIndexValues.Length;
            headerCell.Attributes.Add("class", _style.LookupTableHeaderStyleName);
            string outputUnitText = outputUnits == null ? String.Empty : " (" + outputUnits + ")";
            headerCell.Controls.Add(new LiteralControl(outputName.LastSubName + outputUnitText));
            cells = AddHtmlEmptyCells(row, 1, 0); // Special one-cell row with RowSpan
            cells[0].ColSpan = 2;
            cells[0].Attributes.Add("class", _style.LookupTableHeaderStyleName);
            row.Cells.Add(headerCell);
            tableWithIndex.Rows.Add(row);
            outerTable.RenderControl(_writer);
        }
    }

    /// <summary>
    /// Writes the export document step by step, so calls must follow the document order, with Close
    /// coming last.
    /// </summary>
    public class HtmlTableFormatter : IExportFormatter
    {
        /// <summary>
        /// Width for namespace and padding cells. It also sets the width of the value cell, so
        /// values line up.
        /// </summary>
        private const int PARAMETER_NAME_CELL_WIDTH = 100;
        private readonly HtmlTextWriter _writer;
        /// <summary>
        /// Created when first needed. It collects basic and logic manager rows until
        /// RenderParametersTable writes it out, and after clearing it is used again.
        /// </summary>
        private HtmlTable _parametersTable;
        private readonly IHtmlStyle _htmlStyle;
        private readonly HtmlTableParamFormatter _tableFormatter;
        /// <summary>
        /// Replaced by each AddNameHierarchy call with all parts of the name except the last.
        /// </summary>
        private string[] _previousName = new string[0];

        /// <summary>
        /// Text is written as UTF-8 to match the charset in the meta tag. The html and body tags
        /// stay open until Close ends them. maxNamespaceCount sets how many leading cells each
        /// basic row is padded to.
        /// </summary>
        public HtmlTableFormatter(Stream stream, IHtmlStyle style, int maxNamespaceCount)
        {
            _writer = new HtmlTextWriter(new StreamWriter(stream, Encoding.UTF8), "\t");
            _htmlStyle = style;
            _tableFormatter = new HtmlTableParamFormatter(_writer, _htmlStyle);
            _maxNamespaceCount = maxNamespaceCount;
            _writer.WriteLine("<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">");
            _writer.RenderBeginTag(HtmlTextWriterTag.Html);
            AddHtmlHeader();
            _writer.RenderBeginTag(HtmlTextWriterTag.Body);
            _writer.Flush();
        }

        /// <summary>
        /// Created once and kept, so every basic row goes into the same table and its columns line
        /// up.
        /// </summary>
        private HtmlTable GetParametersTable()
        {
            if (_parametersTable == null)
            {
                _parametersTable = new HtmlTable();
                _parametersTable.Border = 0;
            }
            return _parametersTable;
        }

        /// <summary>
        /// Clearing after the render keeps the next flush from writing the same rows again. Before
        /// any row has been added this does nothing.
        /// </summary>
        private void RenderParametersTable()
        {
            if (_parametersTable != null)
            {
                _parametersTable.RenderControl(_writer);
                _parametersTable.Rows.Clear();
            }
        }

        /// <summary>
        /// The head holds the encoding meta tag and whatever styles the IHtmlStyle writes, and both
        /// must come before the body the constructor opens next.
        /// </summary>
        private void AddHtmlHeader()
        {
            _writer.RenderBeginTag(HtmlTextWriterTag.Head);
            RenderEncodingTag();
            _htmlStyle.RenderStyles(_writer);
            _writer.RenderEndTag(); // </head>
            _writer.WriteLine();
        }

        /// <summary>
        /// Attributes queued with AddAttribute are applied to the next tag begun, so they must come
        /// before RenderBeginTag.
        /// </summary>
        private void RenderEncodingTag()
        {
            _writer.AddAttribute("http-equiv", "Content-Type");
            _writer.AddAttribute(HtmlTextWriterAttribute.Content, "text/html; charset=UTF-8");
            _writer.RenderBeginTag("meta");
            _writer.RenderEndTag();
            _writer.WriteLine();
        }

        /// <summary>
        /// Works the same way as the helper of the same name in HtmlTableParamFormatter.
        /// </summary>
        private HtmlTableRow AddHtmlTableRow(HtmlTable table, params object[] fields)
        {
            HtmlTableRow row = new HtmlTableRow();
            AddHtmlTableCells(row, 0, fields);
            table.Rows.Add(row);
            return row;
        }

        /// <summary>
        /// A width of zero or less leaves the width unset. Null gives an empty cell. The text is
        /// not encoded.
        /// </summary>
        private HtmlTableCell AddHtmlTableCell(HtmlTableRow row, int width, object obj)
        {
            var cell = new HtmlTableCell();
            if (width > 0)
            {
                cell.Width = width.ToString();
            }
            cell.Controls.Add(new LiteralControl(obj != null ? obj.ToString() : string.Empty)); // Allow BR and other HTML tags
            row.Cells.Add(cell);
            return cell;
        }

        /// <summary>
        /// Returns one cell per field in order, for styling by position.
        /// </summary>
        private HtmlTableCell[] AddHtmlTableCells(HtmlTableRow row, int width, params object[] fields)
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
        /// Negative counts become zero, so a name deeper than _maxNamespaceCount gets no padding
        /// instead of an exception.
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
        /// Inline form: puts each namespace part as a cell at the start of the given row and
        /// returns how many there are. For example, "A.B.C" adds cells A and B and returns 2, and a
        /// one-part name adds nothing and returns 0. It also gives back the shared table that the
        /// row belongs in.
        /// </summary>
        private int AddNameHierarchy(string[] fullName, HtmlTableRow htmlRow, out HtmlTable table)
        {
            table = GetParametersTable();
            int namespaceCount = 0;
            if (fullName.Length > 1)
            {
                for (namespaceCount = 0; namespaceCount < fullName.Length - 1; namespaceCount++)
                {
                    var cells = AddHtmlTableCells(htmlRow, PARAMETER_NAME_CELL_WIDTH, fullName[namespaceCount]);
                    cells[0].Attributes.Add("class", _htmlStyle.ParameterNameStyleName);
                    cells[0].Attributes.Add("width", "200");
                }
            }
            _previousName = new string[fullName.Length - 1];
            for (int i = 0; i < _previousName.Length; i++)
            {
                _previousName[i] = fullName[i];
            }
            return namespaceCount;
        }

        /// <summary>
        /// Stacked form: adds one row per namespace part to the shared table, each indented by its
        /// depth. "A.B.C" gives the rows [A] and [blank, B] and returns 2, and callers pass that as
        /// the level so the following table starts one column past B.
        /// </summary>
        private int AddNameHierarchy(string[] fullName)
        {
            HtmlTable table = GetParametersTable();
            int namespaceCount = 0;
            if (fullName.Length > 1)
            {
                for (namespaceCount = 0; namespaceCount < fullName.Length - 1; namespaceCount++)
                {
                    HtmlTableRow row = new HtmlTableRow();
                    AddHtmlEmptyCells(row, namespaceCount, PARAMETER_NAME_CELL_WIDTH);
                    var cells = AddHtmlTableCells(row, PARAMETER_NAME_CELL_WIDTH, fullName[namespaceCount]);
                    cells[0].Attributes.Add("class", _htmlStyle.ParameterNameStyleName);
                    table.Rows.Add(row);
                }
            }
            _previousName = new string[fullName.Length - 1];
            for (int i = 0; i < _previousName.Length; i++)
            {
                _previousName[i] = fullName[i];
            }
            return namespaceCount;
        }

        /// <summary>
        /// The heading and extra text are optional. The text is written unencoded, with its line
        /// breaks turned into br tags.
        /// </summary>
        public void RenderHeader(string mainHeading, string[,] headerTable, string additionalText)
        {
            if (mainHeading != null)
            {
                _writer.RenderBeginTag(HtmlTextWriterTag.H1);
                _writer.Write(mainHeading);
                _writer.RenderEndTag();
            }
            _writer.WriteLine();
            RenderHeaderTable(headerTable);
            if (additionalText != null)
            {
                _writer.RenderBeginTag(HtmlTextWriterTag.P);
                // Replacing Environment.NewLine first turns a "\r\n" pair into a single br, and
                // the second Replace then catches bare "\n".
                string text = additionalText.Replace(Environment.NewLine, "<br>");
                _writer.Write(text.Replace("\n", "<br>"));
                _writer.RenderEndTag();
            }
            _writer.WriteLine();
        }

        /// <summary>
        /// Expects a 2 x N array, with labels in row 0 and values in row 1. Length/2 gives N: a
        /// [2,3] array has Length 6 and gives 3 rows.
        /// </summary>
        private void RenderHeaderTable(string[,] headerText)
        {
            HtmlTable headerTable = new HtmlTable();
            for (int i = 0; i < headerText.Length / 2; i++)
            {
                AddHtmlTableRow(headerTable, headerText[0, i], headerText[1, i]);
            }
            headerTable.RenderControl(_writer);
        }

        public void RenderBasicParameter(ParameterName name, string value)
        {
            RenderBasicParameter(name, value, string.Empty);
        }

        /// <summary>
        /// Adds one row to the shared table: the namespace cells, padding up to _maxNamespaceCount,
        /// then name, value and units. With a maximum of 3, "A.B.C" has 2 namespace cells and 1
        /// pad, so its value sits in the same column as every other value. Nothing is written until
        /// the table is flushed.
        /// </summary>
        public void RenderBasicParameter(ParameterName name, string value, string units)
        {
            HtmlTableRow row = new HtmlTableRow();
            HtmlTable table;
            int namespaceCount = AddNameHierarchy(name.AsArray, row, out table);

            AddHtmlEmptyCells(row, _maxNamespaceCount - namespaceCount, PARAMETER_NAME_CELL_WIDTH);
            var cells = AddHtmlTableCells(row, 0, name.LastSubName, value, units);
            cells[1].Width = PARAMETER_NAME_CELL_WIDTH.ToString();
            cells[1].Attributes.Add("class", _htmlStyle.BasicParameterStyleName);
            table.Rows.Add(row);
        }

        /// <summary>
        /// The name rows go into the shared table, and the flush writes them before the array
        /// table, which is indented by the returned depth.
        /// </summary>
        public void RenderArrayParameter(ParameterName name, string[] values, string units)
        {
            int namespaceCount = AddNameHierarchy(name.AsArray);
            RenderParametersTable();
            _tableFormatter.RenderArrayParameter(namespaceCount, name, values, units);
        }

        public void RenderLookupTable2DParameter(ParameterName indexName, string[] indexValues, string indexUnits,
                                                 ParameterName outputName, string[] outputValues, string outputUnits)
        {
            // The heading comes from the output name, and the index name appears only inside the
            // table.
            int namespaceCount = AddNameHierarchy(outputName.AsArray);
            RenderParametersTable();
            _tableFormatter.RenderLookupTable2DParameter(namespaceCount, indexName, indexValues, indexUnits, outputName, outputValues, outputUnits);
        }

        public void RenderLookupTable3DParameter(ParameterName vertIndexName, string[] vertIndexValues, string vertIndexUnits,
                                                 ParameterName horzIndexName, string[] horzIndexValues, string horzIndexUnits,
                                                 ParameterName outputName, string[] outputValues, string outputUnits)
        {
            int namespaceCount = AddNameHierarchy(outputName.AsArray);
            RenderParametersTable();
            _tableFormatter.RenderLookupTable3DParameter(namespaceCount, vertIndexName, vertIndexValues, vertIndexUnits, horzIndexName, horzIndexValues,
                                                         horzIndexUnits, outputName, outputValues, outputUnits);
        }

        /// <summary>
        /// Number of columns that precede a parameter's name in a basic or logic manager row.
        /// </summary>
        private readonly int _maxNamespaceCount;

        /// <summary>
        /// Adds three rows to the shared table. The first is like a basic row, with the logic value
        /// spanning two columns. The two delay rows are padded by _maxNamespaceCount, so their text
        /// falls in the name column. With a maximum of 3, the name and the delay text both land in
        /// the fourth column.
        /// </summary>
        public void RenderLogicManagerParameter(ParameterName name, string logicValue,
                                                string delayOnText, string delayOnValue, 
                                                string delayOffText, string delayOffValue, string delayUnits)
        {
            HtmlTableRow row = new HtmlTableRow();
            HtmlTable table;
            int namespaceCount = AddNameHierarchy(name.AsArray, row, out table);
            // CellSpacing is set on the whole shared table, so it also applies to the other
            // parameters buffered with it.
            table.CellSpacing = 0;

            // Logic manager header
            AddHtmlEmptyCells(row, _maxNamespaceCount - namespaceCount, PARAMETER_NAME_CELL_WIDTH);
            var cells = AddHtmlTableCells(row, 0, name.LastSubName, logicValue);
            cells[0].Attributes.Add("class", _htmlStyle.LogicManagerHeaderStyleName);
            cells[1].Width = PARAMETER_NAME_CELL_WIDTH.ToString();
            cells[1].Attributes.Add("class", _htmlStyle.LogicManagerCellLeftStyleName);
            cells[1].ColSpan = 2;
            table.Rows.Add(row);

            // Delay on
            row = new HtmlTableRow();
            AddHtmlEmptyCells(row, _maxNamespaceCount, PARAMETER_NAME_CELL_WIDTH);
            cells = AddHtmlTableCells(row, 0, delayOnText, delayOnValue, delayUnits);
            cells[0].Width = PARAMETER_NAME_CELL_WIDTH.ToString();
            cells[0].Attributes.Add("class", _htmlStyle.LogicManagerCellLeftStyleName);
            cells[1].Width = PARAMETER_NAME_CELL_WIDTH.ToString();
            cells[1].Attributes.Add("class", _htmlStyle.LogicManagerCellRightStyleName);
            cells[2].Attributes.Add("class", _htmlStyle.LogicManagerCellLeftStyleName);
            table.Rows.Add(row);
            // Delay off
            row = new HtmlTableRow();
            AddHtmlEmptyCells(row, _maxNamespaceCount, PARAMETER_NAME_CELL_WIDTH);
            cells = AddHtmlTableCells(row, 0, delayOffText, delayOffValue, delayUnits);
            cells[0].Width = PARAMETER_NAME_CELL_WIDTH.ToString();
            cells[0].Attributes.Add("class", _htmlStyle.LogicManagerCellLeftStyleName);
            cells[1].Width = PARAMETER_NAME_CELL_WIDTH.ToString();
            cells[1].Attributes.Add("class", _htmlStyle.LogicManagerCellRightStyleName);
            cells[2].Attributes.Add("class", _htmlStyle.LogicManagerCellLeftStyleName);
            table.Rows.Add(row);
        }

        public void RenderEventStatusParameter(ParameterName name, string[] attributes, IList<string[]> events)
        {
            // Written straight to the output, not through the shared parameters table, so any rows
            // still buffered there are written first.
            RenderParametersTable();
            var table = new HtmlTable();
            table.Attributes.Add("class", _htmlStyle.TableStyleName);
            var row = new HtmlTableRow();
            row = new HtmlTableRow();
            // The attributes become the header cells, and each event array should match them one
            // to one so the columns line up.
            var cells = AddHtmlTableCells(row, 0, attributes);
            foreach (HtmlTableCell cell in cells)
            {
                cell.Attributes.Add("class", _htmlStyle.EventStatusHeaderStyleName);
            }
            table.Rows.Add(row);
            row = new HtmlTableRow();
            HtmlTableCell[] rowCells;
            // Event rows switch between the light and dark styles, starting with light for the
            // first event.
            bool light = true;
            foreach (string[] strings in events)
            {
                rowCells = AddHtmlTableCells(row, 0, strings);
                foreach (HtmlTableCell cell in rowCells)
                {
                    cell.Attributes.Add("class", light ? _htmlStyle.EventStatusLightCellStyleName : _htmlStyle.EventStatusDarkCellStyleName);
                }
                table.Rows.Add(row);
                row = new HtmlTableRow();
                light = !light;
            }
            table.Rows.Add(row);
            table.RenderControl(_writer);
        }

        /// <summary>
        /// Writes out the buffered rows first so the footer comes after them. Unlike the header
        /// text, the footer is not checked for null before Replace is called on it.
        /// </summary>
        public void RenderFooter(string footer)
        {
            RenderParametersTable();
            _writer.RenderBeginTag(HtmlTextWriterTag.P);
            string text = footer.Replace(Environment.NewLine, "<br>");
            _writer.Write(text.Replace("\n", "<br>"));
            _writer.RenderEndTag();
            _writer.WriteLine();
        }

        /// <summary>
        /// Writes out the remaining buffered rows, then ends body and then html, the two tags the
        /// constructor left open, and flushes the writer so everything reaches the stream.
        /// </summary>
        public void Close()
        {
            RenderParametersTable();
            _writer.RenderEndTag();
            _writer.RenderEndTag();
            _writer.Flush();
        }
    }
}
