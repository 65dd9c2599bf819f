/*
 * Describes an event-status grid control: the device and parameter it shows, the event status
 * descriptor for that parameter, one child column node per attribute (or per named bit of a
 * bit-vector attribute), and a label for each command the descriptor defines. CreateControl builds
 * EventStatus controls from this state and keeps a BindingCollection for each one until it is
 * disposed: every bindable property in design mode, only Columns at run time. When the descriptor
 * changes, through a new ParameterName or a specification change, SetDescriptor brings the columns
 * into line, rebuilds the command labels and pushes them to every live control. Deserialization
 * reads older document versions by their version number, then upgrades the columns once the object
 * graph is complete.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool.ListView;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool.EventStatusControl
{
    /// <summary>
    /// The EventStatusControlDescriptor is intended to specify a string of event states that transcribe the various
    /// command strings to localized strings for the command buttons in the EventStatus control and the command ids to
    /// send to the target when a button gets clicked.
    /// </summary>
    [Serializable]
    public class EventStatusControlDescriptor : Obtanix.ToolKit.ToolGraph.Node, IControlDescriptor, ISpecificationChangeListener, IParameterAssociate, Obtanix.DataAccess.IDeviceAssociate, ILocalizable, IExtenderProvider, INotifyPropertyChanged
    {
        /// <summary>
        /// Device and parameter being shown; the ParameterName and DeviceName setters change this
        /// object in place rather than replacing it.
        /// </summary>
        private Obtanix.DataAccess.ToolParameterName _toolParameterName;
        private Obtanix.Sid.Descriptors.EventStatusDescriptor _descriptor;
        /// <summary>
        /// Command button labels keyed by command; created controls and GetButtons receive this
        /// same dictionary object, not a copy.
        /// </summary>
        private Dictionary<Obtanix.Sid.Descriptors.EventStatusDescriptor.CommandDescriptor, LocalizedString> _localizedCommands;
        /// <summary>
        /// Default placement is 550 by 300 at the origin; Location and Size read and write parts of
        /// it.
        /// </summary>
        private Rectangle _bounds = new Rectangle(0, 0, 550, 300);
        /// <summary>
        /// One entry per live EventStatus control; it is used to push command changes and to answer
        /// CanExtend, and each entry is removed when its control is disposed.
        /// </summary>
        private readonly Dictionary<Control, BindingCollection> _bindings = new Dictionary<Control, BindingCollection>();

        /// <summary>
        /// Copy constructor used by DeepCopy: columns are cloned, but the descriptor and the
        /// command dictionary are the same objects as the source's, so changes to localization
        /// indices show up in both.
        /// </summary>
        private EventStatusControlDescriptor(EventStatusControlDescriptor descriptor)
        {
            _bounds = descriptor._bounds;
            // A separate name object is needed because the setters change it in place; sharing it
            // would let a rename on the copy also rename the source.
            _toolParameterName = new Obtanix.DataAccess.ToolParameterName(descriptor._toolParameterName);
            _descriptor = descriptor._descriptor;
            _localizedCommands = descriptor._localizedCommands;

            foreach (Obtanix.ToolKit.Tool.EventStatusControl.EventStatusColumn column in descriptor.Children)
            {
                this.AddChild(column.DeepClone());
            }
        }
        /// <summary>
        /// Constructs a new instance of EventStatusControlDescriptor using a parameter name and the descriptor
        /// of the event status parameter.
        /// </summary>
        /// <param name="toolParameterName">The name of the device and parameter the control displays.</param>
        /// <param name="parameterDescriptor">The descriptor of the event status parameter.</param>
        public EventStatusControlDescriptor(Obtanix.DataAccess.ToolParameterName toolParameterName, Obtanix.Sid.Descriptors.EventStatusDescriptor parameterDescriptor)
        {
            // SetDescriptor runs while there are no children yet, so it only builds the columns
            // and returns before it makes command labels; the next call fills them in.
            _toolParameterName = toolParameterName;
            this.SetDescriptor(parameterDescriptor);
            CreateLocalizedCommands();
        }

        #region Serialization

        protected EventStatusControlDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The context may be null (the version checks below allow for that); a non-null
            // context of another type would fail this cast.
            Obtanix.DataAccess.DocumentSerializationContext ctx = (Obtanix.DataAccess.DocumentSerializationContext)context.Context;
            _bounds = (Rectangle)info.GetValue("Bounds", typeof(Rectangle));
            
            // When the stored entry can't be read as a ToolParameterName, it is read as a bare
            // ParameterName and given a null DeviceName.
            if(info.CanGetValue("_parameterName", typeof(Obtanix.DataAccess.ToolParameterName)))
                _toolParameterName = (Obtanix.DataAccess.ToolParameterName)info.GetValue("_parameterName", typeof(Obtanix.DataAccess.ToolParameterName));
            else
                _toolParameterName = new ToolParameterName((Obtanix.DataAccess.DeviceName)null, (ParameterName)info.GetValue("_parameterName", typeof(ParameterName)));

            _descriptor = (Obtanix.Sid.Descriptors.EventStatusDescriptor)info.GetValue("_descriptor", typeof(Obtanix.Sid.Descriptors.EventStatusDescriptor));

            // For documents below version 15 the stored descriptor is thrown away for one with no
            // attributes, so the version-below-30 column pass in Deserialized adds no columns for
            // them.
            if (ctx != null && ctx.Version < 15)
            {
                _descriptor = new Obtanix.Sid.Descriptors.EventStatusDescriptor(new List<Obtanix.Sid.Descriptors.EventStatusDescriptor.AttributeDescriptor>());
            }

            // Command labels by version: a null context or version 48 and up reads the dictionary
            // directly; 31 to 47 reads a converter; 30 and below rebuilds default labels from the
            // descriptor.
            if (ctx == null || ctx.Version > 47)
            {
                _localizedCommands = (Dictionary<Obtanix.Sid.Descriptors.EventStatusDescriptor.CommandDescriptor, LocalizedString>)info.GetValue("_localizedCommands", typeof(Dictionary<Obtanix.Sid.Descriptors.EventStatusDescriptor.CommandDescriptor, LocalizedString>));
            }
            else if(ctx.Version > 30 && ctx.Version < 48)
            {
                Obtanix.ToolKit.Tool.Serialization.Version47FormatClassConverter converter = (Obtanix.ToolKit.Tool.Serialization.Version47FormatClassConverter)info.GetValue("_localizedCommands", typeof(Obtanix.ToolKit.Tool.Serialization.Version47FormatClassConverter));
                // The converter's Commands are taken only when the whole document has finished
                // deserializing; until that event fires, _localizedCommands stays null.
                ctx.DeserializationFinished += (Obtanix.DataAccess.DocumentSerializationContext finishedContext)
                    =>{ _localizedCommands = converter.Commands; };
            }
            else
            {
                CreateLocalizedCommands();
            }
        }

        [OnDeserialized]
        private void Deserialized(StreamingContext context)
        {
            // The descriptor is finished first because both passes below read its Attributes and
            // its nested descriptors.
            _descriptor.FinishDeserializing(context);
            Obtanix.DataAccess.DocumentSerializationContext ctx = (Obtanix.DataAccess.DocumentSerializationContext)context.Context;
            // Documents below version 30 stored no columns, so one is built per attribute, the
            // same way as in SetDescriptor.
            if (ctx != null && ctx.Version < 30)
            {
                foreach (Obtanix.Sid.Descriptors.EventStatusDescriptor.AttributeDescriptor attrib in _descriptor.Attributes)
                {
                    if (attrib.DataTypeDescriptor is Obtanix.Sid.Descriptors.BitVectorDescriptor)
                        AddBitVectorColumns(attrib);
                    else
                        AddEventStatusColumn(attrib);
                }
            }
            if (ctx != null && ctx.Version < 33)
            {
                // Children is copied into an array because the loop inserts into and removes from
                // it.
                Obtanix.ToolKit.ToolGraph.Node[] children = new Obtanix.ToolKit.ToolGraph.Node[Children.Count];
                Children.CopyTo(children, 0);
                foreach (Obtanix.ToolKit.ToolGraph.Node node in children)
                {
                    EventStatusColumn column = (EventStatusColumn)node;
                    if (column.Descriptor.DataTypeDescriptor is Obtanix.Sid.Descriptors.StringDescriptor && column.Descriptor.IsConstant)
                    {
                        EventStatusConstantStringColumn constantStringColumn = new EventStatusConstantStringColumn(column.Descriptor,
                            new LocalizedEventStatusConstantString(_descriptor, column.Descriptor));
                        SetConstantStringColumnWidth(constantStringColumn);
                        // Inserting before the old column and then removing it keeps the position:
                        // [A, B, C] with B a constant string becomes [A, B', B, C] and then [A,
                        // B', C].
                        Children.Insert(Children.IndexOf(column), constantStringColumn);
                        RemoveChild(column);
                    }
                }
            }
        }

        /// <summary>
        /// Serializes the EventStatusControlDescriptor's properties.
        /// </summary>
        /// <param name="info">Stores the serialized data.</param>
        /// <param name="context">Describes the source and destination of serialization.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Key names must match the ones the serialization constructor reads; "_parameterName"
            // is now always written as a full ToolParameterName.
            base.GetObjectData(info, context);
            info.AddValue("Bounds", _bounds);
            info.AddValue("_parameterName", _toolParameterName);
            info.AddValue("_descriptor", _descriptor);
            info.AddValue("_localizedCommands", _localizedCommands);
        }

        #endregion
        void _localizedCommands_CommandIndiciesChanged(object sender, EventArgs e)
        {
        }
        public override void Dispose()
        {
            // The Disposed handler is detached before clearing, because controls disposed later
            // would otherwise run RemoveBindings, and its indexer throws for a key that is gone.
            foreach (KeyValuePair<Control, BindingCollection> bindings in _bindings)
            {
                bindings.Key.Disposed -= new EventHandler(EventStatus_Disposed);
                bindings.Value.Dispose();
            }
            _bindings.Clear();
            base.Dispose();
        }

        /// <summary>
        /// The ParameterName of the specified EventStatusControlDescriptor.
        /// </summary>
        public ParameterName ParameterName
        {
            get { return _toolParameterName.ParameterName; }
            set
            {
                // Setting the current name returns early, with no lookup and no change
                // notification.
                if (_toolParameterName.ParameterName.Equals(value))
                    return;

                Obtanix.DataAccess.ToolParameterName parameterName = new Obtanix.DataAccess.ToolParameterName(_toolParameterName.DeviceName, value);
                // The new descriptor is looked up with the current device name; if none is found,
                // it throws before any state changes, so the old name and columns stay as they
                // were.
                DeviceApplications deviceApplications = (DeviceApplications)GetService(typeof(DeviceApplications));
                Obtanix.Sid.Descriptors.EventStatusDescriptor d = deviceApplications.EventStatusDescriptor(parameterName);
                if (d == null)
                    throw new ArgumentException("Invalid ParameterName");
                this.SetDescriptor(d);

                // The name is updated only after SetDescriptor has reconciled the columns and
                // commands for the new descriptor.
                _toolParameterName.ParameterName = value;
                SignalPropertyChanged("ParameterName");
            }
        }

        /// <summary>
        /// The DeviceName of the specified EventStatusControlDescriptor.
        /// </summary>
        public Obtanix.DataAccess.DeviceName DeviceName
        {
            get { return _toolParameterName.DeviceName; }
            set
            {
                // Only the device changes; the descriptor and the columns are not looked up again.
                _toolParameterName.DeviceName = value;
                SignalPropertyChanged("DeviceName");
            }
        }

        public ViewColumnCollection Columns
        {
            get
            {
                // Builds a new collection on every read, holding each child's ViewColumn in child
                // order.
                ViewColumnCollection columns = new ViewColumnCollection();
                foreach (Obtanix.ToolKit.Tool.EventStatusControl.EventStatusColumn column in Children)
                {
                    columns.Add(column.ViewColumn);
                }
                return columns;
            }
            set
            {
                // Replaces every child; each ViewColumn's Tag must hold its EventStatusColumn, and
                // any other Tag becomes null through the as cast.
                Children.Clear();
                foreach (ViewColumn vc in value)
                {
                    Obtanix.ToolKit.Tool.EventStatusControl.EventStatusColumn column = vc.Tag as Obtanix.ToolKit.Tool.EventStatusControl.EventStatusColumn;
                    AddChild(column);
                }
                SignalPropertyChanged("Columns");
            }
        }

        public Point Location
        {
            get { return _bounds.Location; }
            set
            {
                // Works because _bounds is a field: a Rectangle property would return a copy, and
                // setting its Location would be lost.
                _bounds.Location = value;
                SignalPropertyChanged("Location");
            }
        }

        public Size Size
        {
            get { return _bounds.Size; }
            set
            {
                _bounds.Size = value;
                SignalPropertyChanged("Size");
            }
        }

        private void SetConstantStringColumnWidth(EventStatusConstantStringColumn constantStringColumn)
        {
            // A temporary Label supplies a Graphics so the longest constant string can be measured
            // in the default system font.
            Graphics graphics = new Label().CreateGraphics();
            SizeF size = constantStringColumn.ConstantStrings.GetLongestConstantSize(graphics, SystemFonts.DefaultFont);
            // ToSize truncates, so a measured width of 87.6 gives a column 87 pixels wide.
            constantStringColumn.Width = size.ToSize().Width;
            graphics.Dispose();
        }
        private void AddEventStatusColumn(Obtanix.Sid.Descriptors.EventStatusDescriptor.AttributeDescriptor attrib)
        {
            // Constant string attributes get a column sized to their longest localized value;
            // every other attribute gets a plain column.
            if (attrib.DataTypeDescriptor is Obtanix.Sid.Descriptors.StringDescriptor && attrib.IsConstant)
            {
                EventStatusConstantStringColumn constantStringColumn = new EventStatusConstantStringColumn(attrib,
                    new LocalizedEventStatusConstantString(_descriptor, attrib));
                SetConstantStringColumnWidth(constantStringColumn);
                AddChild(constantStringColumn);
            }
            else
                AddChild(new EventStatusColumn(attrib));
        }

        private void SignalPropertyChanged(string propertyName)
        {
            // The handler is copied to a local so the null check and the call use the same
            // delegate list.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
            // Base-class change notification runs after the PropertyChanged listeners, for every
            // property change.
            NotifyChanged();
        }

        /// <summary>
        /// Adds columns for new attributes and removes columns whose attribute is gone. Example:
        /// attributes Time and Flags with bits [Run, null, Stop], children [Time, Old], adds
        /// Flags:Run and Flags:Stop and removes Old.
        /// </summary>
        private void SynchronizeColumns()
        {
            bool added = false;
            foreach (Obtanix.Sid.Descriptors.EventStatusDescriptor.AttributeDescriptor attribute in _descriptor.Attributes)
            {
                if (attribute.DataTypeDescriptor is Obtanix.Sid.Descriptors.BitVectorDescriptor)
                    added |= this.AddBitVectorColumns(attribute);

                else if (!this.ContainsChild(attribute.Name))
                {
                    this.AddEventStatusColumn(attribute);
                    added = true;
                }
            }
            // The removal pass works on a copy because RemoveChild changes Children.
            List<Obtanix.ToolKit.ToolGraph.Node> existingChildren = new List<Obtanix.ToolKit.ToolGraph.Node>(this.Children);

            foreach (EventStatusColumn column in existingChildren)
            {
                if (!this.ContainsAttribute(column))
                {
                    this.RemoveChild(column);
                    // The flag also counts removals, so one "Columns" notification covers every
                    // add and remove.
                    added = true;
                }
            }

            if (added)
                this.SignalPropertyChanged("Columns");
        }

        private bool AddBitVectorColumns(Obtanix.Sid.Descriptors.EventStatusDescriptor.AttributeDescriptor attribute)
        {
            bool result = false;
            // The index is advanced before the skip tests, so it stays the bit's position in
            // BitNames; BitNames [null, A, empty, B] makes columns for indices 1 and 3.
            int bitIndex = -1;
            foreach (Obtanix.Sid.Descriptors.ParameterName bitName in ((Obtanix.Sid.Descriptors.BitVectorDescriptor)attribute.DataTypeDescriptor).BitNames)
            {
                bitIndex++;
                if (bitName == null || bitName.EscapedName.Length < 1)
                    continue;

                // The duplicate check uses the attribute:bit display name format, which is also
                // how ContainsAttribute matches bit columns.
                string columnName = attribute.Name + ":" + bitName.DisplayName;
                if (this.ContainsChild(columnName))
                    continue;

                this.AddChild(new EventStatusBitVectorColumn(attribute, bitIndex));
                result = true;
            }
            return result;
        }

        private bool ContainsChild(String columnName)
        {
            foreach (EventStatusColumn column in this.Children)
            {
                // String.Equals here is ordinal and case-sensitive.
                if (columnName.Equals(column.Name))
                    return true;
            } // end foreach
            return false;
        }

        private bool ContainsAttribute(EventStatusColumn column)
        {
            foreach (Obtanix.Sid.Descriptors.EventStatusDescriptor.AttributeDescriptor currentAttribute in this._descriptor.Attributes)
            {
                if (currentAttribute.DataTypeDescriptor is Obtanix.Sid.Descriptors.BitVectorDescriptor)
                {
                    foreach (Obtanix.Sid.Descriptors.ParameterName bitName in ((Obtanix.Sid.Descriptors.BitVectorDescriptor)currentAttribute.DataTypeDescriptor).BitNames)
                    {
                        // Unlike AddBitVectorColumns, only null bit names are skipped here; bits
                        // with an empty escaped name are still compared.
                        if ((bitName != null) && (column.Name.Equals(currentAttribute.Name + ":" + bitName.DisplayName)))
                        {
                            return true;
                        }
                    }
                }
                else if (column.Name.Equals(currentAttribute.Name))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Creates a deep copy of the EventStatusControlDescriptor.
        /// </summary>
        /// <returns>The new instance of the EventStatusControlDescriptor.</returns>
        public IControlDescriptor DeepCopy()
        {
            return new EventStatusControlDescriptor(this);
        }

        /// <summary>
        /// Creates a deep copy of the EventStatusControlDescriptor.
        /// </summary>
        /// <returns>The new instance of the EventStatusControlDescriptor.</returns>
        public IControlDescriptor DeepCopy(Control control)
        {
            EventStatusControlDescriptor eventStatus = new EventStatusControlDescriptor(this);
            // When the given control is bound to this descriptor, its bindings move to the copy:
            // this descriptor lets go of the control, and the copy binds it with the full
            // design-mode set.
            if (_bindings.ContainsKey(control))
            {
                RemoveBindings(control as EventStatus);
                eventStatus.AddBindings(control as EventStatus, true);
            }
            return eventStatus;
        }

        /// <summary>
        /// Creates a instance of the EventStatus class.
        /// </summary>
        /// <returns>The new instance of a EventStatus typed as a control.</returns>
        public Control CreateControl(bool isInDesignMode, IServiceProvider serviceProvider)
        {
            EventStatus eventStatus = new EventStatus();
            // Tag points back to this descriptor; the control gets the same command dictionary and
            // descriptor objects, and a fresh Columns collection.
            eventStatus.Tag = this;
            eventStatus.Bounds = _bounds;
            eventStatus.ParameterName = _toolParameterName.ParameterName;
            eventStatus.DeviceName = _toolParameterName.DeviceName;
            eventStatus.Commands = _localizedCommands;
            eventStatus.Descriptor = _descriptor;
            eventStatus.Columns = Columns;
            // Width changes made in the control are written back into the matching column node.
            eventStatus.ColumnChanged += EventStatus_ColumnChanged;
            AddBindings(eventStatus, isInDesignMode);
            return eventStatus;
        }

        private void AddBindings(EventStatus eventStatus, bool isInDesignMode)
        {
            // Disposed triggers RemoveBindings, so the bindings last exactly as long as the
            // control; binding the same control twice throws on Dictionary.Add.
            eventStatus.Disposed += new EventHandler(EventStatus_Disposed);

            if (isInDesignMode)
            {
                // In design mode this descriptor also registers as an extender provider and binds
                // every property the designer can edit.
                ExtenderProviderService.Singleton.AddExtenderProvider(this);
                _bindings.Add(eventStatus, new BindingCollection(this, eventStatus, "Location",
                    "Size", "Columns", "ParameterName", "DeviceName", "Descriptor"));
                return;
            }
            _bindings.Add(eventStatus, new BindingCollection(this, eventStatus, "Columns"));
        }

        private void RemoveBindings(EventStatus eventStatus)
        {
            eventStatus.Disposed -= new EventHandler(EventStatus_Disposed);
            _bindings[eventStatus].Dispose();
            _bindings.Remove(eventStatus);
            // The last removed binding unregisters this descriptor as an extender provider.
            if (_bindings.Count == 0)
                ExtenderProviderService.Singleton.RemoveExtenderProvider(this);
        }

        private void EventStatus_ColumnChanged(ViewColumn viewColumn)
        {
            // Tag is the EventStatusColumn that made this ViewColumn, through the Columns getter.
            EventStatusColumn eventStatusColumn = viewColumn.Tag as EventStatusColumn;
            eventStatusColumn.Width = viewColumn.Width;
        }

        private void EventStatus_Disposed(object sender, EventArgs e)
        {
            RemoveBindings(sender as EventStatus);
        }

        private void SetDescriptor(Obtanix.Sid.Descriptors.EventStatusDescriptor descriptor)
        {
            // Setting an equal descriptor does nothing, so column widths, command labels and
            // localization indices are kept.
            if (_descriptor != null && _descriptor.Equals(descriptor))
                return;

            _descriptor = descriptor;

            bool added = false;
            // With no columns yet (construction), columns are built and the method returns, with
            // no notification and no command labels.
            if (this.Children.Count == 0)
            {
                foreach (Obtanix.Sid.Descriptors.EventStatusDescriptor.AttributeDescriptor attribute in _descriptor.Attributes)
                {
                    if (attribute.DataTypeDescriptor is Obtanix.Sid.Descriptors.BitVectorDescriptor)
                        added |= this.AddBitVectorColumns(attribute);

                    else if (!this.ContainsChild(attribute.Name))
                    {
                        this.AddEventStatusColumn(attribute);
                        added = true;
                    }
                }
                return;
            }
            this.SynchronizeColumns();
            // Command labels are rebuilt from the descriptor, so any assigned localization indices
            // are lost here.
            this.CreateLocalizedCommands();
            foreach (Obtanix.ToolKit.ToolGraph.Node node in this.Children)
            {
                // Constant string columns get new value sources from the new descriptor, since
                // their strings come from it.
                if (node is EventStatusConstantStringColumn)
                    ((EventStatusConstantStringColumn)node).ConstantStrings = new LocalizedEventStatusConstantString(_descriptor, ((EventStatusColumn)node).Descriptor);
            }
            // Live controls get the new dictionary object, because the one they held has been
            // replaced.
            foreach (EventStatus eventStatus in _bindings.Keys)
            {
                eventStatus.Commands = this._localizedCommands;
            }
        }

        private void CreateLocalizedCommands()
        {
            // Each label's default text is the command name, with no localization index; a null
            // Commands list leaves the dictionary empty.
            _localizedCommands = new Dictionary<Obtanix.Sid.Descriptors.EventStatusDescriptor.CommandDescriptor, LocalizedString>();
            if (_descriptor.Commands == null)
                return;
            foreach (Obtanix.Sid.Descriptors.EventStatusDescriptor.CommandDescriptor command in _descriptor.Commands)
            {
                _localizedCommands.Add(command, new LocalizedString(command.Name));
            }
        }
        #region ISpecificationChangeListener Members

        /// <summary>
        /// Updates the descriptor from the changed device specification.
        /// </summary>
        public void SpecificationChanged(DeviceApplications deviceApplications)
        {
            // The full device and parameter name is used; if the new specification has no such
            // parameter, the current descriptor and columns are kept.
            Obtanix.Sid.Descriptors.EventStatusDescriptor descriptor = deviceApplications.EventStatusDescriptor(this._toolParameterName);
            if (descriptor != null)
                this.SetDescriptor(descriptor);
        }

        #endregion

        #region IExtenderProvider Members

        public bool CanExtend(object extendee)
        {
            // Only EventStatus controls this descriptor currently has bindings for are extended.
            return (extendee is EventStatus) && _bindings.ContainsKey(extendee as Control);
        }

        #endregion
        #region ILocalizable Members

        /// <summary>
        /// Adds the control descriptors <see cref="LocalizedString"/>'s localization indices to the indices collection.
        /// </summary>
        /// <param name="indices">The indices collection.</param>
        public void AddLocalizationIndicesTo(ICollection<string> indices)
        {
            foreach (var command in _localizedCommands.Values)
            {
                // One index per command label, in the dictionary's enumeration order.
                indices.Add(command.LocalizationIndex);
            }
        }

        /// <summary>
        /// Assigns localization indices, for runtime localization, for all the localized properties in the descriptor.
        /// </summary>
        public void AssignLocalizationIndices()
        {
            //Get an collection of all the command names in the descriptor
            var keys = new Obtanix.Sid.Descriptors.EventStatusDescriptor.CommandDescriptor[_localizedCommands.Count];
            // Keys are copied first so the loop doesn't enumerate the dictionary it is rewriting.
            _localizedCommands.Keys.CopyTo(keys, 0);

            //Use the keys to acces the values and get an localization index from the default text
            foreach (var key in keys)
            {
                var oldLabel = _localizedCommands[key];
                // The index comes from the descriptor's name array and the label's default text;
                // each label is replaced rather than changed.
                _localizedCommands[key] = new LocalizedString(oldLabel.DefaultText, LocalizationProvider.GetLocalizationIndex(_descriptor.Name.AsArray, oldLabel.DefaultText));
            }
        }

        /// <summary>
        /// Clears all the localization indices from the descriptor.
        /// </summary>
        public void ClearLocalizationIndices()
        {
            //Get an collection of all the command names in the descriptor
            var keys = new Obtanix.Sid.Descriptors.EventStatusDescriptor.CommandDescriptor[_localizedCommands.Count];
            _localizedCommands.Keys.CopyTo(keys, 0);

            //Use the keys to acces the values and clear the localization index
            foreach (var key in keys)
            {
                // Keeps only the default text; AssignLocalizationIndices can add the indices again
                // from it.
                _localizedCommands[key] = new LocalizedString(_localizedCommands[key].DefaultText);
            }
        }

        #endregion ILocalizable Members
        /// <summary>
        /// Gets or sets the EventStatus command message descriptors for the control.
        /// </summary>
        /// <returns>An array of command message descriptors.</returns>
        [Category("Appearance")]
        [Description("The set of specified command buttons for the parameter.")]
        public Dictionary<Obtanix.Sid.Descriptors.EventStatusDescriptor.CommandDescriptor, LocalizedString> GetButtons(Control EventStatus)
        {
            // Returns the live dictionary itself; whatever a caller changes in it is seen by every
            // control sharing it.
            return _localizedCommands;
        }

        public override void Specify(Obtanix.ToolKit.ToolGraph.IGraphRenderer formatter)
        {
            // Only the name, the bounds and IsShared go to the renderer; columns and commands are
            // not passed.
            formatter.RenderEventStatus(this._toolParameterName, this.Location, this.Size, IsShared);
        }

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Raised only through SignalPropertyChanged, and always with the name of the changed
        /// property.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
