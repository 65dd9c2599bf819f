using System;
using System.Runtime.Serialization;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool.ListView;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool.EventStatusControl
{
    /// <summary>
    /// The saved model of one column of an event status list: the attribute it shows, its header,
    /// width and visibility. ViewColumn gives a list column of the kind the attribute's type sorts
    /// by, whose edits (header, width, visibility) come back to the model.
    /// </summary>
    [Serializable]
    public class EventStatusColumn : Node, ISerializable
    {
        /// <summary>
        /// A list column's width to fit its header.
        /// </summary>
        private const int AutoSizeToHeader = -2;

        private readonly EventStatusDescriptor.AttributeDescriptor _descriptor;
        private LocalizedString _headerText;
        private int _width = AutoSizeToHeader;
        private bool _visible = true;

        public EventStatusColumn(EventStatusDescriptor.AttributeDescriptor attribute)
        {
            _descriptor = attribute;
            _headerText = new LocalizedString(attribute.Name);
        }

        protected EventStatusColumn(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            _descriptor = (EventStatusDescriptor.AttributeDescriptor)info.GetValue("_descriptor", typeof(EventStatusDescriptor.AttributeDescriptor));
            _headerText = (LocalizedString)info.GetValue("_headerText", typeof(LocalizedString));
            _width = info.GetInt32("_width");
            _visible = info.GetBoolean("_visible");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_descriptor", _descriptor);
            info.AddValue("_headerText", _headerText);
            info.AddValue("_width", _width);
            info.AddValue("_visible", _visible);
        }

        public EventStatusDescriptor.AttributeDescriptor Descriptor
        {
            get { return _descriptor; }
        }

        public virtual string Name
        {
            get { return _descriptor.Name; }
        }

        public LocalizedString HeaderText
        {
            get { return _headerText; }
            set
            {
                _headerText = value;
                NotifyChanged();
            }
        }

        public int Width
        {
            get { return _width; }
            set
            {
                _width = value;
                NotifyChanged();
            }
        }

        public bool Visible
        {
            get { return _visible; }
            set
            {
                _visible = value;
                NotifyChanged();
            }
        }

        /// <summary>
        /// A new list column for the attribute: integers sort as numbers, booleans as true or
        /// false, device times as dates or times of day, anything else as text.
        /// </summary>
        public virtual ViewColumn ViewColumn
        {
            get
            {
                ViewColumn viewColumn;
                var valueExtractor = new ValueExtractor();
                IDataTypeDescriptor dataType = _descriptor.DataTypeDescriptor;
                WgTimeDescriptor time = dataType as WgTimeDescriptor;
                if (dataType is BooleanDescriptor)
                    viewColumn = new BooleanViewColumn(Name, _descriptor, valueExtractor);
                else if (time != null)
                    viewColumn = time.Type == WgTimeDescriptor.WgTimeType.TimeOfDay
                        ? (ViewColumn)new TimeViewColumn(Name, _descriptor, valueExtractor)
                        : new DateViewColumn(Name, _descriptor, valueExtractor);
                else if (dataType is IntegerDescriptor && !(dataType is EnumeratedIntegerDescriptor))
                    viewColumn = new IntegerViewColumn(Name, _descriptor, valueExtractor);
                else
                    viewColumn = new StringViewColumn(Name, _descriptor, valueExtractor);
                return Initialize(viewColumn);
            }
        }

        public virtual EventStatusColumn DeepClone()
        {
            return new EventStatusColumn(_descriptor) { _headerText = _headerText, _width = _width, _visible = _visible };
        }

        /// <summary>
        /// Gives the list column this column's header, width and visibility, and its Tag.
        /// </summary>
        protected ViewColumn Initialize(ViewColumn viewColumn)
        {
            viewColumn.HeaderText = _headerText;
            viewColumn.Width = _width;
            viewColumn.Visible = _visible;
            viewColumn.Tag = this;
            AddBindings(viewColumn);
            return viewColumn;
        }

        /// <summary>
        /// The list column's edits are kept in this column.
        /// </summary>
        protected void AddBindings(ViewColumn viewColumn)
        {
            viewColumn.HeaderTextChanged += (sender, e) => HeaderText = viewColumn.HeaderText;
            viewColumn.WidthChanged += (sender, e) => Width = viewColumn.Width;
            viewColumn.VisibleChanged += (sender, e) => Visible = viewColumn.Visible;
        }

        public override string ToString()
        {
            return _headerText.ToString();
        }

        public override void Specify(IGraphRenderer formatter)
        {
            formatter.RenderEventStatusColumn(Name, _headerText, _width, _visible);
        }
    }
}
