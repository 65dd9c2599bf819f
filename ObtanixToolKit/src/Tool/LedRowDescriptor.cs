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
        public LedRowDescriptor(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor)
            : base(toolParameterName, parameterDescriptor)
        {
            Set("ReverseLogic", false);
            Set("TrueColor", new SerializableColor(System.Drawing.Color.Red));
            Set("FalseColor", new SerializableColor(System.Drawing.Color.DarkRed));
        }

        private LedRowDescriptor(LedRowDescriptor other)
            : base(other)
        {
        }

        protected LedRowDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public bool ReverseLogic
        {
            get { return Get<bool>("ReverseLogic"); }
            set { Set("ReverseLogic", value); }
        }

        public SerializableColor TrueColor
        {
            get { return Get<SerializableColor>("TrueColor"); }
            set { Set("TrueColor", value); }
        }

        public SerializableColor FalseColor
        {
            get { return Get<SerializableColor>("FalseColor"); }
            set { Set("FalseColor", value); }
        }

        protected override Control CreateRow()
        {
            return new LedRow();
        }

        protected override RowDescriptor Copy()
        {
            return new LedRowDescriptor(this);
        }

        public override void Specify(IGraphRenderer formatter)
        {
            formatter.RenderLedRow(ToolParameterName, Identifier, ReverseLogic, TrueColor.DrawingColor, FalseColor.DrawingColor, UpdateContinuously, Location, Size, IsShared);
        }
    }
}
