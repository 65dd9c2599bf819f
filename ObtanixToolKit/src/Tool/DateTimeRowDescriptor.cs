/*
 * Describes a date and time row. It stores ReadOnly, DateFormat and TimeFormat among the row
 * settings, creates a DateTimeRow, and renders as a plain row.
 */
using System;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKit.WpfUtility.DateTimeSelector;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// A row that shows a date and time parameter in a date and time picker; a date and time chosen
    /// is written.
    /// </summary>
    [Serializable]
    internal class DateTimeRowDescriptor : RowDescriptor
    {
        public DateTimeRowDescriptor(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor)
            : base(toolParameterName, parameterDescriptor)
        {
            // The defaults are stored here so that every getter finds a value; ReadOnly starts
            // false.
            Set("ReadOnly", false);
            // Defaults to the first format in each supported list.
            Set("DateFormat", DateFormatConverter.SupportedDateFormats[0]);
            Set("TimeFormat", TimeFormatConverter.SupportedTimeFormats[0]);
        }

        /// <summary>
        /// Copies through the base, which is expected to carry the three stored settings.
        /// </summary>
        private DateTimeRowDescriptor(DateTimeRowDescriptor other)
            : base(other)
        {
        }

        protected DateTimeRowDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public bool ReadOnly
        {
            get { return Get<bool>("ReadOnly"); }
            set { Set("ReadOnly", value); }
        }

        /// <summary>
        /// Held as a string, one of the supported date formats when it is the default.
        /// </summary>
        public string DateFormat
        {
            get { return Get<string>("DateFormat"); }
            set { Set("DateFormat", value); }
        }

        public string TimeFormat
        {
            get { return Get<string>("TimeFormat"); }
            set { Set("TimeFormat", value); }
        }

        protected override Control CreateRow()
        {
            return new DateTimeRow();
        }

        protected override RowDescriptor Copy()
        {
            return new DateTimeRowDescriptor(this);
        }

        public override void Specify(IGraphRenderer formatter)
        {
            base.Specify(formatter);
        }
    }
}
