/*
 * Each test renders HTML into a MemoryStream, either by exporting real parameters of a fake-device
 * document or by calling a formatter's render methods directly. It then strips the whitespace
 * around tags and, where checking table cells, the cells' attributes. The assertions compare
 * substrings of the result, so the expected strings must match the rendered markup exactly after
 * that normalization. Formatters must be closed before the stream is read.
 */
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using NUnit.Framework;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Formatters;
using static Obtanix.Tests.DataAccess.Engine;

namespace Obtanix.Tests.DataAccess
{
    /// <summary>
    /// The HTML settings export and the settings-difference report, written from values.
    /// </summary>
    public class FormatterTests
    {
        /// <summary>
        /// Header, one scalar, one lookup table and the footer are rendered in that order; Close
        /// must come last, before the stream is read.
        /// </summary>
        private static string Export(IExportFormatter formatter, MemoryStream stream)
        {
            FakeDevice device;
            ParameterDocument document = OpenDocument(out device);
            // The 2-by-2 array's columns become rows, so File pairs with a.wset and SID with
            // Engine Test-1. The newline becomes a br tag, as the Header constant shows.
            formatter.RenderHeader("Pump settings", new[,] { { "File", "SID" }, { "a.wset", "Engine Test-1" } }, "Line 1\nLine 2");
            Read(document.Parameter(Name("Pump.Speed"))).Export(formatter, null, CultureInfo.InvariantCulture);
            LookupTableParameter table = document.GetTableParameter(Name("Pump.Curve"));
            // Both arrays of the table are read before Export, so the table has values to write.
            Read(table.OutputArray);
            Read(table.IndexArrays[0]);
            table.Export(formatter, null, CultureInfo.InvariantCulture);
            formatter.RenderFooter("End");
            formatter.Close();
            // Cells only: whitespace around tags and the cell attributes are dropped.
            return Regex.Replace(Html(stream), @"<(td|th)[^>]*>", "<$1>");
        }

        private static string Html(MemoryStream stream)
        {
            // Removes whitespace before every '<' and after every '>', which also trims text next
            // to tags. For example, "<td> 1500 </td>" becomes "<td>1500</td>".
            return Regex.Replace(Regex.Replace(Encoding.UTF8.GetString(stream.ToArray()), @"\s*<", "<"), @">\s*", ">");
        }

        private const string Header = "<h1>Pump settings</h1><table><tr><td>File</td><td>a.wset</td></tr><tr><td>SID</td><td>Engine Test-1</td></tr></table><p>Line 1<br>Line 2</p>";
        /// <summary>
        /// The axis values 0, 50 and 100 pair row by row with the curve's values in user units, 1,
        /// 6 and 11.
        /// </summary>
        private const string Table = "<tr><td>Axis</td><td>Curve (%)</td></tr><tr><td>0</td><td>1</td></tr><tr><td>50</td><td>6</td></tr><tr><td>100</td><td>11</td></tr>";

        [Test]
        public void TheHierarchicalExportWritesNamesValuesAndTables()
        {
            var stream = new MemoryStream();
            string html = Export(new HtmlFormatter(stream, new HtmlStyle()), stream);
            StringAssert.Contains(".BasicParameter {", html);
            // In the hierarchical layout the group gets its own row, and the parameter row is
            // indented by one empty cell.
            StringAssert.Contains(Header + "<table border=\"0\"><tr><td>Pump</td></tr><tr><td></td><td>Speed</td><td>1500</td><td>rpm</td></tr></table>", html);
            StringAssert.Contains(Table, html);
            // The footer is followed by an empty table before the document closes.
            StringAssert.EndsWith("<p>End</p><table border=\"0\"></table></body></html>", html);
        }

        [Test]
        public void TheTabularExportWritesNamesValuesAndTables()
        {
            var stream = new MemoryStream();
            string html = Export(new HtmlTableFormatter(stream, new HtmlStyle(), 1), stream);
            // In the tabular layout the group, name, value and unit share one row.
            StringAssert.Contains(Header + "<table border=\"0\"><tr><td>Pump</td><td>Speed</td><td>1500</td><td>rpm</td></tr>", html);
            StringAssert.Contains(Table, html);
            StringAssert.EndsWith("<p>End</p><table border=\"0\"></table></body></html>", html);
        }

        [Test]
        public void TheHierarchicalExportHeadsEveryGroupBelowTheFirstThatChanged()
        {
            var stream = new MemoryStream();
            var formatter = new HtmlFormatter(stream, new HtmlStyle());
            formatter.RenderBasicParameter(Name("Pump.Limits.Speed"), "1500");
            formatter.RenderBasicParameter(Name("Fan.Limits.Speed"), "900");
            formatter.Close();
            string html = Regex.Replace(Html(stream), @"<(td|th)[^>]*>", "<$1>");
            // Both names differ at their first segment, so Fan and Limits each get a heading row.
            // Each deeper level is indented by one more empty cell.
            StringAssert.Contains("<tr><td>Fan</td></tr><tr><td></td><td>Limits</td></tr><tr><td></td><td></td><td>Speed</td><td>900</td>", html);
        }

        [Test]
        public void ALookupTableWithAnOutputBetweenEachIndexPairShowsEveryRowsOwnOutputs()
        {
            var stream = new MemoryStream();
            var formatter = new HtmlTableFormatter(stream, new HtmlStyle(), 1);
            // Four index values and three axis values with six outputs: row i shows the outputs at
            // positions 2i and 2i+1. Row 1 gives c and d, and row 2 gives e and f, with the third
            // axis column left empty.
            formatter.RenderLookupTable3DParameter(Name("Pump.Load"), new[] { "0", "1", "2", "3" }, null, Name("Pump.Axis"), new[] { "10", "20", "30" }, null,
                                                   Name("Pump.Map"), new[] { "a", "b", "c", "d", "e", "f" }, null);
            formatter.Close();
            string html = Regex.Replace(Html(stream), @"<(td|th)[^>]*>", "<$1>");
            StringAssert.Contains("<td>1</td><td>c</td><td>d</td><td></td></tr><tr><td>2</td><td>e</td><td>f</td><td></td></tr>", html);
        }

        [Test]
        public void TheDifferenceReportShowsBothValuesOnlyWhereTheyDiffer()
        {
            var stream = new MemoryStream();
            var formatter = new SettingsFileDifferenceFormatter(stream, null, 2, "a.wset", "b.wset", 1);
            // The other file's value first, then the reference file's.
            formatter.RenderBasicParameterValueDifference("Pump.Speed", "2000", "1500");
            // Only the middle element differs, 50 against 60, so only that cell gets the two
            // stacked values.
            formatter.RenderArrayParameterValueDifference(Name("Pump.Axis"), CompositeValueFormatter.Convert(new[] { "0", "50", "100" }, new[] { "0", "60", "100" }), "mm");
            formatter.RenderNameDifference(Name("Pump.Label"), "b.wset");
            formatter.RenderValueDifferencesTable();
            formatter.RenderNameDifferencesTable();
            formatter.Close();
            string html = Html(stream);
            StringAssert.Contains(".File2DifferenceCell {background-color: #1F497D; color: white;", html);
            // Two differences were rendered, the scalar and the array.
            StringAssert.Contains("<h2>Value Differences (2)</h2>", html);
            StringAssert.Contains("<h3>a.wset</h3></td><td class=\"Name\" bgcolor=\"#1F497D\" style=\"color:White\"><h3>b.wset</h3>", html);
            // The reference value 1500 appears first although it was passed last.
            StringAssert.Contains("Pump.Speed</td><td class=\"BasicParameterDifference\"><table><tr><td>1500</td><td></td></tr></table></td>" +
                                  "<td class=\"BasicParameterDifference\"><table><tr><td>2000</td>", html);
            StringAssert.Contains("<td class=\"LookupTableCell\">0</td><td class=\"LookupTableCell\"><table><tr><td class=\"File1DifferenceCell\">50</td></tr>" +
                                  "<tr><td class=\"File2DifferenceCell\">60</td></tr></table></td><td class=\"LookupTableCell\">100</td>", html);
            StringAssert.Contains("<h2>Name Differences (1)</h2>", html);
            StringAssert.Contains("Pump.Label</td><td width=\"200\" class=\"Name\">b.wset</td>", html);
            StringAssert.EndsWith("</body></html>", html);
        }
    }
}
