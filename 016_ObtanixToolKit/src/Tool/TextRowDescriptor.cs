using System;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Localize;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// A row that shows and edits a number, a boolean or an enumeration as text, with its units,
    /// number format and optional up/down buttons.
    /// </summary>
    [Serializable]
    internal class TextRowDescriptor : RowDescriptor
    {
        private LocalizedString _units = new LocalizedString(string.Empty);
        private NumberFormat _numberFormat = new NumberFormat();
        private SpinEditTextBox.ShowButtons _showUpDownButtons = SpinEditTextBox.ShowButtons.None;
        private uint _fastIncrementPercentage = 10;
        private uint _slowIncrementPercentage = 1;
        private bool _readOnly;

        public TextRowDescriptor(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor)
            : base(toolParameterName, parameterDescriptor)
        {
            _readOnly = parameterDescriptor != null && parameterDescriptor.IsReadOnly;
            if (parameterDescriptor != null && !string.IsNullOrEmpty(parameterDescriptor.Units))
            {
                _units = new LocalizedString(parameterDescriptor.Units);
            }
        }

        private TextRowDescriptor(TextRowDescriptor other)
            : base(other)
        {
            _units = other._units;
            _numberFormat = other._numberFormat;
            _showUpDownButtons = other._showUpDownButtons;
            _fastIncrementPercentage = other._fastIncrementPercentage;
            _slowIncrementPercentage = other._slowIncrementPercentage;
            _readOnly = other._readOnly;
        }

        protected TextRowDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            _units = (LocalizedString)info.GetValue("Units", typeof(LocalizedString));
            _numberFormat = (NumberFormat)info.GetValue("_numberFormat", typeof(NumberFormat));
            _showUpDownButtons = (SpinEditTextBox.ShowButtons)info.GetValue("_showUpDownButtons", typeof(SpinEditTextBox.ShowButtons));
            _fastIncrementPercentage = info.GetUInt32("_fastIncrementPercentage");
            _slowIncrementPercentage = info.GetUInt32("_slowIncrementPercentage");
            _readOnly = info.GetBoolean("_readOnly");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Units", _units);
            info.AddValue("_numberFormat", _numberFormat);
            info.AddValue("_showUpDownButtons", _showUpDownButtons);
            info.AddValue("_fastIncrementPercentage", _fastIncrementPercentage);
            info.AddValue("_slowIncrementPercentage", _slowIncrementPercentage);
            info.AddValue("_readOnly", _readOnly);
        }

        public LocalizedString Units
        {
            get { return _units; }
            set { _units = value; SignalPropertyChanged("Units"); }
        }

        public NumberFormat NumberFormat
        {
            get { return _numberFormat; }
            set { _numberFormat = value; SignalPropertyChanged("NumberFormat"); }
        }

        public SpinEditTextBox.ShowButtons ShowUpDownButtons
        {
            get { return _showUpDownButtons; }
            set { _showUpDownButtons = value; SignalPropertyChanged("ShowUpDownButtons"); }
        }

        public uint FastIncrementPercentage
        {
            get { return _fastIncrementPercentage; }
            set { _fastIncrementPercentage = value; SignalPropertyChanged("FastIncrementPercentage"); }
        }

        public uint SlowIncrementPercentage
        {
            get { return _slowIncrementPercentage; }
            set { _slowIncrementPercentage = value; SignalPropertyChanged("SlowIncrementPercentage"); }
        }

        public bool ReadOnly
        {
            get { return _readOnly; }
            set { _readOnly = value; SignalPropertyChanged("ReadOnly"); }
        }

        protected override Control CreateRow()
        {
            return new TextRow
            {
                ParameterName = ParameterName,
                UnitsText = _units,
                NumberFormat = _numberFormat,
                ShowUpDownButtons = _showUpDownButtons,
                FastIncrementPercentage = _fastIncrementPercentage,
                SlowIncrementPercentage = _slowIncrementPercentage,
                ReadOnly = _readOnly
            };
        }

        protected override string[] RowProperties
        {
            get { return new[] { "NumberFormat", "ShowUpDownButtons", "FastIncrementPercentage", "SlowIncrementPercentage", "ReadOnly" }; }
        }

        protected override RowDescriptor Copy()
        {
            return new TextRowDescriptor(this);
        }

        public override void Specify(IGraphRenderer formatter)
        {
            formatter.RenderTextRow(ToolParameterName, Identifier, _numberFormat, _units, _showUpDownButtons, _fastIncrementPercentage,
                _slowIncrementPercentage, _readOnly, 0, UpdateContinuously, Location, Size, IsShared);
        }
    }
}
