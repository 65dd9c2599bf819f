/*
 * Describes a check box row for a boolean parameter. It adds a ReverseLogic setting to the row
 * properties, creates a CheckBoxRow, and renders itself as a check box.
 */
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
        public CheckBoxRowDescriptor(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor)
            : base(toolParameterName, parameterDescriptor)
        {
            // Stores the default so that the ReverseLogic getter finds a value.
            Set("ReverseLogic", false);
        }

        /// <summary>
        /// Copies through the base, which is expected to carry the stored settings such as
        /// ReverseLogic.
        /// </summary>
        private CheckBoxRowDescriptor(CheckBoxRowDescriptor other)
            : base(other)
        {
        }

        protected CheckBoxRowDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public bool ReverseLogic
        {
            get { return Get<bool>("ReverseLogic"); }
            set { Set("ReverseLogic", value); }
        }

        protected override Control CreateRow()
        {
            return new CheckBoxRow();
        }

        protected override RowDescriptor Copy()
        {
            return new CheckBoxRowDescriptor(this);
        }

        /// <summary>
        /// Passes ReverseLogic to the renderer along with the row's name, identifier, update mode,
        /// bounds and sharing.
        /// </summary>
        public override void Specify(IGraphRenderer formatter)
        {
            formatter.RenderCheckBox(ToolParameterName, Identifier, ReverseLogic, UpdateContinuously, Location, Size, IsShared);
        }
    }
}
