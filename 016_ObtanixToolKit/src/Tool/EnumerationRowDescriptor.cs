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
    /// A row that shows an enumerated parameter by its element names, in a drop-down list or as radio buttons.
    /// </summary>
    [Serializable]
    internal class EnumerationRowDescriptor : RowDescriptor
    {
        private LocalizedString _units = new LocalizedString(string.Empty);
        private EnumerationRow.ControlType _visibleControlType = EnumerationRow.ControlType.ComboBox;

        public EnumerationRowDescriptor(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor)
            : base(toolParameterName, parameterDescriptor)
        {
        }

        private EnumerationRowDescriptor(EnumerationRowDescriptor other)
            : base(other)
        {
            _units = other._units;
            _visibleControlType = other._visibleControlType;
        }

        protected EnumerationRowDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            _units = (LocalizedString)info.GetValue("Units", typeof(LocalizedString));
            _visibleControlType = (EnumerationRow.ControlType)info.GetValue("_visibleControlType", typeof(EnumerationRow.ControlType));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Units", _units);
            info.AddValue("_visibleControlType", _visibleControlType);
        }

        public LocalizedString Units
        {
            get { return _units; }
            set { _units = value; SignalPropertyChanged("Units"); }
        }

        public EnumerationRow.ControlType VisibleControlType
        {
            get { return _visibleControlType; }
            set { _visibleControlType = value; SignalPropertyChanged("VisibleControlType"); }
        }

        protected override Control CreateRow()
        {
            return new EnumerationRow
            {
                ParameterName = ParameterName,
                UnitsText = _units,
                VisibleControlType = _visibleControlType
            };
        }

        protected override string[] RowProperties
        {
            get { return new string[] { "VisibleControlType" }; }
        }

        protected override RowDescriptor Copy()
        {
            return new EnumerationRowDescriptor(this);
        }

        public override void Specify(IGraphRenderer formatter)
        {
            formatter.RenderEnumerationRow(ToolParameterName, Identifier, _units, _visibleControlType, UpdateContinuously, Location, Size, IsShared);
        }
    }
}
