/*
 * Holds the saved settings of one parameter group row and turns them into a row control by setting
 * the control's properties, several of them through reflection by property name. The common
 * settings are plain fields, and the extra settings of a row kind are kept in a name-to-value
 * dictionary whose keys must be public property names of the row control. In design mode each
 * created control is bound to the descriptor and tracked in a table keyed by control. The binding
 * is removed when the control is disposed, when the descriptor is disposed, or when it is moved to
 * a copy. Only the fields and the dictionary are serialized; the bindings are not.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// The saved model of a row of a parameter group: the parameter (device and name), the
    /// identifier shown, whether the value is polled, and the row's bounds. It creates the row
    /// control; in design mode the row and the descriptor are kept in step through bindings. A
    /// kind of row adds its own properties, kept by the names of the row's properties they set.
    /// </summary>
    [Serializable]
    internal abstract class RowDescriptor : Node, IControlDescriptor, INotifyPropertyChanged, IExportable, ISpecificationChangeListener,
                                            IParameterAssociate, ISearchable, ILocalizable
    {
        /// <summary>
        /// The design-mode controls created from this descriptor, each with its bindings. A control
        /// appears at most once, because Dictionary.Add throws on a duplicate.
        /// </summary>
        private readonly Dictionary<Control, BindingCollection> _bindings = new Dictionary<Control, BindingCollection>();
        private ToolParameterName _toolParameterName = new ToolParameterName(null, ParameterName.NullParameterName);
        private LocalizedString _identifier = new LocalizedString(string.Empty);
        private bool _updateContinuously;
        /// <summary>
        /// The default bounds: 460 by 27 pixels at the origin.
        /// </summary>
        private Rectangle _bounds = new Rectangle(0, 0, 460, 27);
        /// <summary>
        /// Extra settings of the row kind, keyed by the row property they set, such as "ReadOnly"
        /// for a string row.
        /// </summary>
        private Dictionary<string, object> _rowProperties = new Dictionary<string, object>();

        public event PropertyChangedEventHandler PropertyChanged;

        protected RowDescriptor(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor)
        {
            _toolParameterName = toolParameterName;
            _identifier = ApplicationProperties.Singleton.DefaultParameterIdentifier(toolParameterName);
            // A read-only parameter is polled by default. With no descriptor the row is not
            // polled.
            _updateContinuously = parameterDescriptor != null && parameterDescriptor.IsReadOnly;
        }

        protected RowDescriptor(RowDescriptor other)
        {
            // The parameter name is copied, so a setter on the copy does not change the original's
            // name. The dictionary below is a new one, but its values are the same objects.
            _toolParameterName = new ToolParameterName(other._toolParameterName);
            _identifier = other._identifier;
            _updateContinuously = other._updateContinuously;
            _bounds = other._bounds;
            _rowProperties = new Dictionary<string, object>(other._rowProperties);
        }

        /// <summary>
        /// The keys must match those written in GetObjectData. The parameter name is stored under
        /// "_parameterName".
        /// </summary>
        protected RowDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            _toolParameterName = (ToolParameterName)info.GetValue("_parameterName", typeof(ToolParameterName));
            _identifier = (LocalizedString)info.GetValue("Identifier", typeof(LocalizedString));
            _updateContinuously = info.GetBoolean("_updateContinuously");
            _bounds = (Rectangle)info.GetValue("Bounds", typeof(Rectangle));
            _rowProperties = (Dictionary<string, object>)info.GetValue("RowProperties", typeof(Dictionary<string, object>));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_parameterName", _toolParameterName);
            info.AddValue("Identifier", _identifier);
            info.AddValue("_updateContinuously", _updateContinuously);
            info.AddValue("Bounds", _bounds);
            info.AddValue("RowProperties", _rowProperties);
        }

        #region Properties

        public ToolParameterName ToolParameterName
        {
            get { return _toolParameterName; }
        }

        public ParameterName ParameterName
        {
            get { return _toolParameterName.ParameterName; }
            // The shared ToolParameterName object is changed in place, so the ToolParameterName
            // getter reflects the new name.
            set { _toolParameterName.ParameterName = value; SignalPropertyChanged("ParameterName"); }
        }

        public DeviceName DeviceName
        {
            get { return _toolParameterName.DeviceName; }
            set { _toolParameterName.DeviceName = value; SignalPropertyChanged("DeviceName"); }
        }

        public LocalizedString Identifier
        {
            get { return _identifier; }
            set { _identifier = value; SignalPropertyChanged("Identifier"); }
        }

        public bool UpdateContinuously
        {
            get { return _updateContinuously; }
            set { _updateContinuously = value; SignalPropertyChanged("UpdateContinuously"); }
        }

        public Point Location
        {
            get { return _bounds.Location; }
            // _bounds is a struct field, so setting Location changes the stored bounds directly.
            set { _bounds.Location = value; SignalPropertyChanged("Location"); }
        }

        public Size Size
        {
            get { return _bounds.Size; }
            set { _bounds.Size = value; SignalPropertyChanged("Size"); }
        }

        #endregion

        /// <summary>
        /// A new row control of this kind.
        /// </summary>
        protected abstract Control CreateRow();

        protected abstract RowDescriptor Copy();

        /// <summary>
        /// A property of this kind of row, by the name of the row's property it sets.
        /// </summary>
        protected T Get<T>(string name)
        {
            // An unset name throws KeyNotFoundException. A boxed value of a different type throws
            // InvalidCastException, for example an int read as long.
            return (T)_rowProperties[name];
        }

        protected void Set(string name, object value)
        {
            // Adds the name or replaces its value.
            _rowProperties[name] = value;
            SignalPropertyChanged(name);
        }

        protected void SignalPropertyChanged(string propertyName)
        {
            // The node is notified before the PropertyChanged handlers run.
            NotifyChanged();
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region IControlDescriptor

        /// <summary>
        /// The control must have a public ParameterName property, must have a public property for
        /// each dictionary key, and must implement IParameterGroupRow and IDeviceAssociate;
        /// otherwise the reflection calls or the casts throw.
        /// </summary>
        public Control CreateControl(bool isInDesignMode, IServiceProvider serviceProvider)
        {
            Control row = CreateRow();
            row.Tag = this;
            row.GetType().GetProperty("ParameterName").SetValue(row, _toolParameterName.ParameterName, null);
            foreach (KeyValuePair<string, object> property in _rowProperties)
            {
                row.GetType().GetProperty(property.Key).SetValue(row, property.Value, null);
            }
            IParameterGroupRow groupRow = (IParameterGroupRow)row;
            groupRow.Identifier = _identifier;
            groupRow.UpdateContinuously = _updateContinuously;
            ((IDeviceAssociate)row).DeviceName = _toolParameterName.DeviceName;
            row.Bounds = _bounds;
            // Runtime rows are not bound, so only design-mode controls keep the descriptor
            // referenced through the binding table.
            if (isInDesignMode)
            {
                AddBindings(row);
            }
            return row;
        }

        public IControlDescriptor DeepCopy()
        {
            return Copy();
        }

        /// <summary>
        /// A bound control is moved to the copy: its bindings are dropped here and remade on the
        /// copy, and its Tag then points to the copy, so later edits in the designer change the
        /// copy.
        /// </summary>
        public IControlDescriptor DeepCopy(Control control)
        {
            RowDescriptor copy = Copy();
            if (control != null && _bindings.ContainsKey(control))
            {
                RemoveBindings(control);
                copy.AddBindings(control);
            }
            control.Tag = copy;
            return copy;
        }

        private void AddBindings(Control row)
        {
            row.Disposed += RowDisposed;
            string[] common = { "Location", "Size", "ParameterName", "DeviceName", "Identifier", "UpdateContinuously" };
            // Only the extra settings whose row declares an event named after them plus "Changed"
            // are bound; the rest are set once at creation. For example, "ReadOnly" is bound only
            // if the row has a ReadOnlyChanged event.
            IEnumerable<string> bound = _rowProperties.Keys.Where(name => row.GetType().GetEvent(name + "Changed") != null);
            _bindings.Add(row, new BindingCollection(this, row, common.Concat(bound).ToArray()));
        }

        private void RemoveBindings(Control row)
        {
            row.Disposed -= RowDisposed;
            // The indexer throws for a control that is not bound, so this is called only for
            // controls in the table.
            _bindings[row].Dispose();
            _bindings.Remove(row);
        }

        private void RowDisposed(object sender, EventArgs e)
        {
            RemoveBindings((Control)sender);
        }

        #endregion

        /// <summary>
        /// Writes the row under the group's hierarchical name with the identifier text as the last
        /// part. Parameters that are absent from the document or read-restricted are left out.
        /// </summary>
        public void Export(IParameterDocument paramDoc, ParameterName hierarchicalName, IExportFormatter formatter, CultureInfo cultureInfo)
        {
            IBasicParameter parameter = paramDoc.Parameter(_toolParameterName.ParameterName);
            if (parameter == null || parameter.IsReadRestricted)
            {
                return;
            }
            formatter.RenderBasicParameter(new ParameterName(hierarchicalName, _identifier.ToString()), parameter.ValueAsString(null, cultureInfo));
        }

        /// <summary>
        /// A row keeps its parameter by name whatever the SID says.
        /// </summary>
        public void SpecificationChanged(DeviceApplications deviceApplications)
        {
        }

        /// <summary>
        /// Only the identifier text is searched. An invalid pattern makes Regex.IsMatch throw
        /// ArgumentException.
        /// </summary>
        public List<SearchResultItem> SearchText(string searchExpression, RegexOptions options, ISearchableParameterDocument parameterDocument)
        {
            List<SearchResultItem> results = new List<SearchResultItem>();
            if (_identifier != null && Regex.IsMatch(_identifier.ToString(), searchExpression, options))
            {
                results.Add(new SearchResultItem(false, _identifier.ToString()));
            }
            return results;
        }

        public void AddLocalizationIndicesTo(ICollection<string> indices)
        {
            indices.Add(_identifier.LocalizationIndex);
        }

        /// <summary>
        /// The setter is used, so PropertyChanged is raised. The index is derived from the
        /// parameter name's parts and the identifier's default text.
        /// </summary>
        public void AssignLocalizationIndices()
        {
            Identifier = new LocalizedString(_identifier.DefaultText,
                LocalizationProvider.GetLocalizationIndex(_toolParameterName.ParameterName.AsArray, _identifier.DefaultText));
        }

        public void ClearLocalizationIndices()
        {
            Identifier = new LocalizedString(_identifier.DefaultText);
        }

        public override void Dispose()
        {
            // The keys are copied to a list because RemoveBindings removes entries from the
            // dictionary while the loop runs.
            foreach (Control row in _bindings.Keys.ToList())
            {
                RemoveBindings(row);
            }
            base.Dispose();
        }
    }
}
