using System;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKit.ColorRepresentations;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// A row that shows a boolean parameter as a lamp lit in its true or its false colour.
    /// </summary>
    [Serializable]
    internal class LedRowDescriptor : RowDescriptor
    {
        private bool _reverseLogic;
        private SerializableColor _trueColor = new SerializableColor(System.Drawing.Color.Red);
        private SerializableColor _falseColor = new SerializableColor(System.Drawing.Color.DarkRed);

        public LedRowDescriptor(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor)
            : base(toolParameterName, parameterDescriptor)
        {
        }

        private LedRowDescriptor(LedRowDescriptor other)
            : base(other)
        {
            _reverseLogic = other._reverseLogic;
            _trueColor = other._trueColor;
            _falseColor = other._falseColor;
        }

        protected LedRowDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            _reverseLogic = info.GetBoolean("_reverseLogic");
            _trueColor = (SerializableColor)info.GetValue("_trueColor", typeof(SerializableColor));
            _falseColor = (SerializableColor)info.GetValue("_falseColor", typeof(SerializableColor));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_reverseLogic", _reverseLogic);
            info.AddValue("_trueColor", _trueColor);
            info.AddValue("_falseColor", _falseColor);
        }

        public bool ReverseLogic
        {
            get { return _reverseLogic; }
            set { _reverseLogic = value; SignalPropertyChanged("ReverseLogic"); }
        }

        public SerializableColor TrueColor
        {
            get { return _trueColor; }
            set { _trueColor = value; SignalPropertyChanged("TrueColor"); }
        }

        public SerializableColor FalseColor
        {
            get { return _falseColor; }
            set { _falseColor = value; SignalPropertyChanged("FalseColor"); }
        }

        protected override Control CreateRow()
        {
            return new LedRow
            {
                ParameterName = ParameterName,
                ReverseLogic = _reverseLogic,
                TrueColor = _trueColor,
                FalseColor = _falseColor
            };
        }

        protected override string[] RowProperties
        {
            get { return new string[] { "ReverseLogic", "TrueColor", "FalseColor" }; }
        }

        protected override RowDescriptor Copy()
        {
            return new LedRowDescriptor(this);
        }

        public override void Specify(IGraphRenderer formatter)
        {
            formatter.RenderLedRow(ToolParameterName, Identifier, _reverseLogic, _trueColor.DrawingColor, _falseColor.DrawingColor, UpdateContinuously, Location, Size, IsShared);
        }
    }
}
