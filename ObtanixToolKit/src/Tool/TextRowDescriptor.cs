/*
 * Describes a text row of a tool. Its settings are stored by key through the base class's Get and
 * Set, so each property is a typed view of one stored value, and CreateRow returns a plain
 * TextRow. The public constructor sets every value, taking the units and read-only state from the
 * parameter descriptor when there is one. The copy and serialization constructors add nothing
 * here, leaving the stored values to RowDescriptor.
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
    /// A row that shows and edits a number, a boolean or an enumeration as text, with its units,
    /// number format and optional up/down buttons.
    /// </summary>
    [Serializable]
    internal class TextRowDescriptor : RowDescriptor
    {
        public TextRowDescriptor(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor)
            : base(toolParameterName, parameterDescriptor)
        {
            bool isReadOnly = parameterDescriptor != null && parameterDescriptor.IsReadOnly;
            // A missing descriptor or missing units gives an empty units text rather than null.
            Set("UnitsText", new LocalizedString(parameterDescriptor == null || parameterDescriptor.Units == null ? string.Empty : parameterDescriptor.Units));
            Set("NumberFormat", new NumberFormat());
            Set("ShowUpDownButtons", SpinEditTextBox.ShowButtons.None);
            // The default increments are 10 for the fast step and 1 for the slow step, held as
            // unsigned values.
            Set("FastIncrementPercentage", 10u);
            Set("SlowIncrementPercentage", 1u);
            Set("ReadOnly", isReadOnly);
        }

        private TextRowDescriptor(TextRowDescriptor other)
            : base(other)
        {
        }

        protected TextRowDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public LocalizedString Units
        {
            // The key is "UnitsText", not the property name, and the getter and setter must use
            // the same key the constructor sets.
            get { return Get<LocalizedString>("UnitsText"); }
            set { Set("UnitsText", value); }
        }

        public NumberFormat NumberFormat
        {
            get { return Get<NumberFormat>("NumberFormat"); }
            set { Set("NumberFormat", value); }
        }

        public SpinEditTextBox.ShowButtons ShowUpDownButtons
        {
            get { return Get<SpinEditTextBox.ShowButtons>("ShowUpDownButtons"); }
            set { Set("ShowUpDownButtons", value); }
        }

        public uint FastIncrementPercentage
        {
            get { return Get<uint>("FastIncrementPercentage"); }
            set { Set("FastIncrementPercentage", value); }
        }

        public uint SlowIncrementPercentage
        {
            get { return Get<uint>("SlowIncrementPercentage"); }
            set { Set("SlowIncrementPercentage", value); }
        }

        public bool ReadOnly
        {
            get { return Get<bool>("ReadOnly"); }
            set { Set("ReadOnly", value); }
        }

        protected override Control CreateRow()
        {
            return new TextRow();
        }

        protected override RowDescriptor Copy()
        {
            return new TextRowDescriptor(this);
        }

        public override void Specify(IGraphRenderer formatter)
        {
            // The 0 after ReadOnly is a fixed argument, not a setting of this row; every other
            // value comes from the row's stored settings or the base class.
            formatter.RenderTextRow(ToolParameterName, Identifier, NumberFormat, Units, ShowUpDownButtons, FastIncrementPercentage,
                SlowIncrementPercentage, ReadOnly, 0, UpdateContinuously, Location, Size, IsShared);
        }
    }
}
