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
    /// A row that shows a date and time parameter in a date and time picker; a date and time chosen is written.
    /// </summary>
    [Serializable]
    internal class DateTimeRowDescriptor : RowDescriptor
    {
        private bool _readOnly;
        private string _dateFormat = DateFormatConverter.SupportedDateFormats[0];
        private string _timeFormat = TimeFormatConverter.SupportedTimeFormats[0];

        public DateTimeRowDescriptor(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor)
            : base(toolParameterName, parameterDescriptor)
        {
        }

        private DateTimeRowDescriptor(DateTimeRowDescriptor other)
            : base(other)
        {
            _readOnly = other._readOnly;
            _dateFormat = other._dateFormat;
            _timeFormat = other._timeFormat;
        }

        protected DateTimeRowDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            _readOnly = info.GetBoolean("_readOnly");
            _dateFormat = info.GetString("_dateFormat");
            _timeFormat = info.GetString("_timeFormat");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_readOnly", _readOnly);
            info.AddValue("_dateFormat", _dateFormat);
            info.AddValue("_timeFormat", _timeFormat);
        }

        public bool ReadOnly
        {
            get { return _readOnly; }
            set { _readOnly = value; SignalPropertyChanged("ReadOnly"); }
        }

        public string DateFormat
        {
            get { return _dateFormat; }
            set { _dateFormat = value; SignalPropertyChanged("DateFormat"); }
        }

        public string TimeFormat
        {
            get { return _timeFormat; }
            set { _timeFormat = value; SignalPropertyChanged("TimeFormat"); }
        }

        protected override Control CreateRow()
        {
            return new DateTimeRow
            {
                ParameterName = ParameterName,
                ReadOnly = _readOnly,
                DateFormat = _dateFormat,
                TimeFormat = _timeFormat
            };
        }

        protected override string[] RowProperties
        {
            get { return new string[] { "ReadOnly", "DateFormat", "TimeFormat" }; }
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
