using System;
using System.Diagnostics;
using System.Globalization;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Tool.ListView
{
    /// <summary>
    /// Defines a column in the alarm/event log view that represents time.
    /// </summary>
    [Serializable]
    public class TimeViewColumn : ViewColumn
    {
        #region ---- Constructors ----
        /// <summary>
        /// Initializes a new instance of the <see cref="TimeViewColumn"/> class.
        /// </summary>
        /// <param name="columnName">Name of the column.</param>
        /// <param name="descriptor">The data type descriptor.</param>
        /// <param name="valueExtractor">The value extractor for this column.</param>
        public TimeViewColumn( string columnName, IEventAttributeDescriptor descriptor, IValueExtractor valueExtractor )
            : base( columnName, System.Windows.Forms.HorizontalAlignment.Right, descriptor, valueExtractor )
        {
        }
        #endregion

        #region ---- ViewColumn Implementation ----

        public override int Compare( object x, object y )
        {
            // Values that are not both strings compare as equal.
            if ( x is string && y is string )
            {
                // Both values are first read as date and time in the current culture; if either
                // fails they are tried as time spans.
                try
                {
                    // "cast" strings to datetime values
                    DateTime tstampX = DateTime.Parse( ( string )x, CultureInfo.CurrentCulture );
                    // A value that is valid for one culture may fail in another, and then the time
                    // span fallback is used.
                    DateTime tstampY = DateTime.Parse( ( string )y, CultureInfo.CurrentCulture );

                    return DateTime.Compare( tstampX, tstampY );
                }
                catch { }

                Debug.WriteLine( "Unable to 'cast' the string value to datetime values." );

                // if the "cast" failed then try to 'cast' to timespan values
                try
                {
                    // Time spans are parsed without a culture, so e.g. "01:30:00" sorts before
                    // "02:00:00".
                    TimeSpan tStampX = TimeSpan.Parse( ( string )x );
                    TimeSpan tStampY = TimeSpan.Parse( ( string )y );

                    return TimeSpan.Compare( tStampX, tStampY );
                }
                catch { }

                Debug.WriteLine( "Unable to 'cast' the string value to timepsan values." );
            }
            // Values that parse as neither type compare as equal, so their order is left as it is.
            return 0;
        }

        #endregion
    }
}
