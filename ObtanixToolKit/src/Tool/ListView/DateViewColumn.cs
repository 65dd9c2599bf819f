using System;
using System.Windows.Forms;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Tool.ListView
{
    [Serializable]
    public class DateViewColumn : ViewColumn
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DateViewColumn" /> class.
        /// </summary>
        public DateViewColumn(string columnName, IEventAttributeDescriptor descriptor, IValueExtractor valueExtractor) : base(columnName, HorizontalAlignment.Right, descriptor, valueExtractor)
        {
        }

        /// <summary>
        /// Performs a date sort on the given values.
        /// </summary>
        /// <param name="x">Value 1</param>
        /// <param name="y">Value 2</param>
        /// <returns>Less than 0 if Value 1 is before Value 2, Greater than 0 if Value 1 is after Value 2, Equal to 0 otherwise.</returns>
        public override int Compare(object x, object y)
        {
            // Only a pair of strings is compared as dates; if either value is another type, the
            // pair counts as equal.
            if (x is string && y is string)
            {
                try
                {
                    // Both sides parse with the current culture, so the displayed text must be in
                    // that culture's date format or the parse throws.
                    DateTime date1 = DateTime.Parse((string)x, System.Globalization.CultureInfo.CurrentCulture);
                    DateTime date2 = DateTime.Parse((string)y, System.Globalization.CultureInfo.CurrentCulture);

                    return DateTime.Compare(date1, date2);
                }
                catch
                {
                }
            }

            // Reached when a value is not a string or either text fails to parse, so unparseable
            // entries keep their relative order as equal.
            return 0;
        }
    }
}
