/*
 * Builds HTML table cells that show one setting value, or two differing values stacked for
 * comparison. Each formatter holds a reference value and an optional second value. BuildValueCell
 * picks the single-value or two-row rendering, then applies the width and the caller's class to
 * the outer cell. Convert pairs two value lists by position into formatters.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace Obtanix.DataAccess.Formatters
{
	public class CompositeValueFormatter
	{
		private readonly string _referenceValue;
		private readonly string _otherValue;
		/// <summary>
		/// Supplies the class names for the two rows of a difference cell.
		/// </summary>
		private readonly SettingsDifferencesHtmlStyle _style;

		public CompositeValueFormatter(string referenceValue)
		{
			_referenceValue = referenceValue;
			_style = new SettingsDifferencesHtmlStyle();
		}

		public CompositeValueFormatter(string referenceValue, string otherValue) :
			this(referenceValue)
		{
			_otherValue = otherValue;
		}


		/// <summary>
		/// The className always goes on the outer cell, after either helper has built it.
		/// </summary>
		public HtmlTableCell BuildValueCell(int width, string className)
		{
			HtmlTableCell cell;

			// With no second value, or an exact ordinal match, only the reference value is shown.
			// A null reference value with a non-null second value is shown as a difference.
			if (_otherValue == null || string.Equals(_referenceValue, _otherValue))
			{
				cell = RenderSingleValueCell(width, _referenceValue);
			}
			else
			{
				cell = RenderValueDifferenceCell(width, _referenceValue, _otherValue);
			}

			if (width > 0)
			{
				cell.Width = width.ToString();
			}
			cell.Attributes.Add("class", className);
			return cell;
		}


		/// <summary>
		/// Values are paired by index, so otherValues must hold at least as many items as
		/// referenceValues, and any extra items are ignored. A null entry in otherValues yields a
		/// single-value cell at that position.
		/// </summary>
		public static IList<CompositeValueFormatter> Convert(IList<string> referenceValues, IList<string> otherValues)
		{
			var formatters = new List<CompositeValueFormatter>();
			for (int i = 0; i < referenceValues.Count; i++)
			{
				formatters.Add(new CompositeValueFormatter(referenceValues[i], otherValues[i]));
			}
			return formatters;
		}


		private HtmlTableCell RenderSingleValueCell(int width, object value)
		{
			var cell = new HtmlTableCell();
			if (width > 0)
			{
				cell.Width = width.ToString();
			}
			// A null value renders as an empty cell; any other value is HTML-encoded before it
			// becomes literal markup.
			cell.Controls.Add(new LiteralControl(value == null ? string.Empty : HttpUtility.HtmlEncode(value.ToString())));
			return cell;
		}

		private HtmlTableCell RenderValueDifferenceCell(int width, object value1, object value2)
		{
			var cell = new HtmlTableCell();
			if (width > 0)
			{
				cell.Width = width.ToString();
			}

			// The nested table puts the first value in the upper row and the second below it, each
			// with its own class. InnerText encodes the text, so no explicit encoding is needed
			// here.
			var table = new HtmlTable();

			var row1 = new HtmlTableRow();
			var cell1 = new HtmlTableCell();
			cell1.Attributes.Add("class", _style.File1DifferenceCell);
			cell1.InnerText = value1 == null ? string.Empty : value1.ToString();
			row1.Cells.Add(cell1);

			var row2 = new HtmlTableRow();
			var cell2 = new HtmlTableCell();
			cell2.Attributes.Add("class", _style.File2DifferenceCell);
			cell2.InnerText = value2 == null ? string.Empty : value2.ToString();
			row2.Cells.Add(cell2);

			table.Rows.Add(row1);
			table.Rows.Add(row2);

			cell.Controls.Add(table);

			return cell;
		}
	}
}
