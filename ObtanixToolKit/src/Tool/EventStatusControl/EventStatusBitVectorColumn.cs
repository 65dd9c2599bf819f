/*
 * An event-status column that shows one bit of an attribute's value as a boolean. It keeps the bit
 * position and serializes it with the base column data. Its name is the attribute name plus either
 * the bit's display name or its number. It creates a BooleanViewColumn that extracts that bit.
 * DeepClone rebuilds the column from the same descriptor and position, copying width, visibility
 * and header text.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool.ListView;

namespace Obtanix.ToolKit.Tool.EventStatusControl
{
    [Serializable]
    public class EventStatusBitVectorColumn : EventStatusColumn
    {
        /// <summary>
        /// The -1 is only an initializer, since both constructors overwrite it.
        /// </summary>
        private readonly int _bitPosition = -1;

        public EventStatusBitVectorColumn(EventStatusDescriptor.AttributeDescriptor attribute, int bitPosition) : base(attribute)
        {
            _bitPosition = bitPosition;
            // The header is taken from Name, so it shows the bit's display name when the attribute
            // has a BitVectorDescriptor.
            HeaderText = new LocalizedString(Name);
        }

        protected EventStatusBitVectorColumn(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // Reads the same key that GetObjectData writes. Renaming either one breaks
            // deserialization of saved columns.
            _bitPosition = info.GetInt32("_bitPosition");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_bitPosition", _bitPosition);
        }

        public override string Name
        {
            get
            {
                // For example, an attribute Status whose BitVectorDescriptor names bit 2 Ready
                // gives Status:Ready. With any other data type, bit 2 gives Status:2. In the
                // BitVectorDescriptor case the position must be a valid index into BitNames.
                return (Descriptor.DataTypeDescriptor is BitVectorDescriptor) ? string.Concat(base.Name, ":", (Descriptor.DataTypeDescriptor as BitVectorDescriptor).BitNames[_bitPosition].DisplayName) : 
                                                                                 string.Concat(base.Name, ":", _bitPosition);
            }
        }

        public override ViewColumn ViewColumn
        {
            get
            {
                // Each read builds a new view column, and its Tag points back to this column.
                var viewColumn = new BooleanViewColumn(Name, Descriptor, new BitValueExtractor(_bitPosition))
                {
                    HeaderText = HeaderText,
                    Width = Width,
                    Visible = Visible,
                    Tag = this
                };

                AddBindings(viewColumn);
                return viewColumn;
            }
        }

        public override EventStatusColumn DeepClone()
        {
            return new EventStatusBitVectorColumn(Descriptor, _bitPosition) {Width = Width, Visible = Visible, HeaderText = HeaderText};
        }
    }
}
