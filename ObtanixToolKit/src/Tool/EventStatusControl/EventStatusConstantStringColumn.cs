/*
 * Describes a column whose cells show a constant string attribute, carrying that attribute's
 * translated strings. The strings are saved with the column's other settings and are handed to
 * each list column the column builds. Edits made in the list column flow back through the
 * ConstantStrings property, which raises the change notification inherited from the column model.
 */
using System;
using System.Runtime.Serialization;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool.ListView;

namespace Obtanix.ToolKit.Tool.EventStatusControl
{
    /// <summary>
    /// A column of a constant string attribute: each event's text comes from the SID, translated
    /// through ConstantStrings.
    /// </summary>
    [Serializable]
    public class EventStatusConstantStringColumn : EventStatusColumn
    {
        /// <summary>
        /// Both serialization paths save and restore this under the key "_constantStrings".
        /// </summary>
        private LocalizedEventStatusConstantString _constantStrings;

        public EventStatusConstantStringColumn(EventStatusDescriptor.AttributeDescriptor attribute, LocalizedEventStatusConstantString constantStrings)
            : base(attribute)
        {
            _constantStrings = constantStrings;
        }

        /// <summary>
        /// The base constructor restores the descriptor, header, width and visibility first.
        /// </summary>
        protected EventStatusConstantStringColumn(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // This key must match the one written in GetObjectData.
            _constantStrings = (LocalizedEventStatusConstantString)info.GetValue("_constantStrings", typeof(LocalizedEventStatusConstantString));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_constantStrings", _constantStrings);
        }

        public LocalizedEventStatusConstantString ConstantStrings
        {
            get { return _constantStrings; }
            set
            {
                _constantStrings = value;
                NotifyChanged();
            }
        }

        /// <summary>
        /// Each read builds a new list column. Its ConstantStringsChanged handler stores edits back
        /// here, and Initialize then adds the header, width and visibility bindings.
        /// </summary>
        public override ViewColumn ViewColumn
        {
            get
            {
                var viewColumn = new ConstantStringViewColumn(Name, Descriptor, new ValueExtractor()) { ConstantStrings = _constantStrings };
                viewColumn.ConstantStringsChanged += (sender, e) => ConstantStrings = viewColumn.ConstantStrings;
                return Initialize(viewColumn);
            }
        }

        public override EventStatusColumn DeepClone()
        {
            // The clone's settings are copied through the property setters, so each one raises
            // NotifyChanged on the new column.
            return new EventStatusConstantStringColumn(Descriptor, _constantStrings) { HeaderText = HeaderText, Width = Width, Visible = Visible };
        }
    }
}
