using System;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// A row that shows a string parameter in a text box; the text entered is written.
    /// </summary>
    [Serializable]
    internal class StringRowDescriptor : RowDescriptor
    {
        private bool _readOnly;

        public StringRowDescriptor(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor)
            : base(toolParameterName, parameterDescriptor)
        {
        }

        private StringRowDescriptor(StringRowDescriptor other)
            : base(other)
        {
            _readOnly = other._readOnly;
        }

        protected StringRowDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            _readOnly = info.GetBoolean("_readOnly");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_readOnly", _readOnly);
        }

        public bool ReadOnly
        {
            get { return _readOnly; }
            set { _readOnly = value; SignalPropertyChanged("ReadOnly"); }
        }

        protected override Control CreateRow()
        {
            return new StringRow
            {
                ParameterName = ParameterName,
                ReadOnly = _readOnly
            };
        }

        protected override string[] RowProperties
        {
            get { return new string[] { "ReadOnly" }; }
        }

        protected override RowDescriptor Copy()
        {
            return new StringRowDescriptor(this);
        }

        public override void Specify(IGraphRenderer formatter)
        {
            formatter.RenderStringRow(ToolParameterName, Identifier, _readOnly, UpdateContinuously, Location, Size, IsShared);
        }
    }
}
