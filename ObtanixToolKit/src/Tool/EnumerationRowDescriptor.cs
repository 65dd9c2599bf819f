/*
 * Describes a row that shows an enumerated parameter. Its units text and control type are kept in
 * the base class's named value store under the keys "UnitsText" and "VisibleControlType". A new
 * descriptor starts with empty units and a combo box. The renderer receives these values together
 * with the row's shared placement and update settings.
 */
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
    /// A row that shows an enumerated parameter by its element names, in a drop-down list or as
    /// radio buttons.
    /// </summary>
    [Serializable]
    internal class EnumerationRowDescriptor : RowDescriptor
    {
        public EnumerationRowDescriptor(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor)
            : base(toolParameterName, parameterDescriptor)
        {
            // Every row starts with empty units. Units reads this same key, so the key strings
            // here and in the properties must match.
            Set("UnitsText", new LocalizedString(string.Empty));
            // The drop-down list is the default until VisibleControlType is set to another
            // EnumerationRow.ControlType.
            Set("VisibleControlType", EnumerationRow.ControlType.ComboBox);
        }

        /// <summary>
        /// Used by Copy. It passes the stored values to the base copy constructor and adds no state
        /// of its own.
        /// </summary>
        private EnumerationRowDescriptor(EnumerationRowDescriptor other)
            : base(other)
        {
        }

        /// <summary>
        /// The deserialization constructor. The units and control type come back through the base
        /// class's store.
        /// </summary>
        protected EnumerationRowDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public LocalizedString Units
        {
            get { return Get<LocalizedString>("UnitsText"); }
            set { Set("UnitsText", value); }
        }

        public EnumerationRow.ControlType VisibleControlType
        {
            get { return Get<EnumerationRow.ControlType>("VisibleControlType"); }
            set { Set("VisibleControlType", value); }
        }

        /// <summary>
        /// Each call returns a new EnumerationRow.
        /// </summary>
        protected override Control CreateRow()
        {
            return new EnumerationRow();
        }

        protected override RowDescriptor Copy()
        {
            return new EnumerationRowDescriptor(this);
        }

        public override void Specify(IGraphRenderer formatter)
        {
            // Passes every property the row is described by, in the order the renderer's method
            // takes them.
            formatter.RenderEnumerationRow(ToolParameterName, Identifier, Units, VisibleControlType, UpdateContinuously, Location, Size, IsShared);
        }
    }
}
