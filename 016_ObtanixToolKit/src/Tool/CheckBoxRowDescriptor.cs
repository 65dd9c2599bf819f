using System;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// A row that shows a boolean parameter as a check box; a click writes it.
    /// </summary>
    [Serializable]
    internal class CheckBoxRowDescriptor : RowDescriptor
    {
        private bool _reverseLogic;

        public CheckBoxRowDescriptor(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor)
            : base(toolParameterName, parameterDescriptor)
        {
        }

        private CheckBoxRowDescriptor(CheckBoxRowDescriptor other)
            : base(other)
        {
            _reverseLogic = other._reverseLogic;
        }

        protected CheckBoxRowDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            _reverseLogic = info.GetBoolean("_reverseLogic");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_reverseLogic", _reverseLogic);
        }

        public bool ReverseLogic
        {
            get { return _reverseLogic; }
            set { _reverseLogic = value; SignalPropertyChanged("ReverseLogic"); }
        }

        protected override Control CreateRow()
        {
            return new CheckBoxRow
            {
                ParameterName = ParameterName,
                ReverseLogic = _reverseLogic
            };
        }

        protected override string[] RowProperties
        {
            get { return new string[] { "ReverseLogic" }; }
        }

        protected override RowDescriptor Copy()
        {
            return new CheckBoxRowDescriptor(this);
        }

        public override void Specify(IGraphRenderer formatter)
        {
            formatter.RenderCheckBox(ToolParameterName, Identifier, _reverseLogic, UpdateContinuously, Location, Size, IsShared);
        }
    }
}
