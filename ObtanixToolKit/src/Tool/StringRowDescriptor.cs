/*
 * Describes a string row: it adds a ReadOnly setting to the common row settings, creates a
 * StringRow, and renders itself for the tool graph.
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
    /// A row that shows a string parameter in a text box; the text entered is written.
    /// </summary>
    [Serializable]
    internal class StringRowDescriptor : RowDescriptor
    {
        public StringRowDescriptor(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor)
            : base(toolParameterName, parameterDescriptor)
        {
            // The value is stored in the row properties, so Get never misses, and CreateControl
            // sets the row's ReadOnly property by reflection.
            Set("ReadOnly", false);
        }

        private StringRowDescriptor(StringRowDescriptor other)
            : base(other)
        {
        }

        /// <summary>
        /// ReadOnly comes back inside the row properties that the base restores, so nothing more is
        /// read here.
        /// </summary>
        protected StringRowDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public bool ReadOnly
        {
            get { return Get<bool>("ReadOnly"); }
            set { Set("ReadOnly", value); }
        }

        protected override Control CreateRow()
        {
            return new StringRow();
        }

        protected override RowDescriptor Copy()
        {
            // The copy constructor copies all settings, including ReadOnly, through the base.
            return new StringRowDescriptor(this);
        }

        public override void Specify(IGraphRenderer formatter)
        {
            // The renderer receives the row's own settings and whether the row is shared.
            formatter.RenderStringRow(ToolParameterName, Identifier, ReadOnly, UpdateContinuously, Location, Size, IsShared);
        }
    }
}
