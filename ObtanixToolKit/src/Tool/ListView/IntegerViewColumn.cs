/*
 * Sorts integer columns of a ListView by parsing the cell text as numbers, with the values shown
 * right-aligned.
 */
using System;
using System.Globalization;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Tool.ListView
{
    /// <summary>
    /// Encapsulates column header and data display characteristics for integer values in a ListView.
    /// </summary>
    [Serializable]
    public sealed class IntegerViewColumn : ViewColumn
    {
        public IntegerViewColumn(string columnName, IEventAttributeDescriptor descriptor, IValueExtractor valueExtractor)
            : base( columnName, System.Windows.Forms.HorizontalAlignment.Right, descriptor, valueExtractor )
        { }

        /// <summary>
        /// Two strings are parsed with the current culture and compared numerically, an empty
        /// string counting as 0, so "" against "5" gives a negative result. If either parse fails,
        /// or either value is not a string, the method returns 0 and the rows are treated as equal.
        /// </summary>
        public override int Compare( object x, object y )
        {
            if ( ( x is string ) && ( y is string ) )
            {
                try
                {
                    int valX = 0;
                    int valY = 0;

                    if ( !(((string)x).Equals(string.Empty)) )
                    {
                        valX = int.Parse((string)x, CultureInfo.CurrentCulture);
                    }

                    if ( !(((string)y).Equals(string.Empty)) )
                    {
                        valY = int.Parse((string)y, CultureInfo.CurrentCulture);
                    }

                    return valX.CompareTo(valY);
                }
                catch
                {
                    //  If not a number fall through to default processing.
                }
            }

            return 0;
        }
    }
}
