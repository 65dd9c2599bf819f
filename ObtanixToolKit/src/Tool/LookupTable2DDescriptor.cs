/*
 * Holds the saved layout and display settings for a two-column lookup-table control: its labels,
 * units, number formats, row count, bounds, highlight color and the device/parameter name it
 * shows. Its values come from an SID LookupTableDescriptor, from another instance by deep copy, or
 * from serialized documents whose layout depends on the document version. CreateControl builds a
 * LookupTable2D from these values. In design mode it also keeps a BindingCollection per control
 * and registers as an extender provider, so designer edits flow back into the descriptor. Setters
 * raise PropertyChanged and the base NotifyChanged, while ParameterName changes and
 * SpecificationChanged pull fresh units from the SID. The same state is also used for export,
 * graph rendering, text search and localization.
 */
namespace Obtanix.ToolKit.Tool
{
    // Obtanix namespaces
    using Obtanix.DataAccess;
    using Obtanix.Localize;
    using Obtanix.Sid.Descriptors;
    using Obtanix.ToolKit.ColorRepresentations;
    using Obtanix.ToolKit.Search;
    using Obtanix.ToolKit.ToolGraph;
    using Obtanix.Utility;

    // Miscellaneous Obtanix namespaces

    // .NET namespaces
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.Drawing;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;

    /// <summary>
    /// LookupTable2D specification
    /// </summary>
    [Serializable]
    [ProvideProperty("OutputUnits", typeof(LookupTable2D))]
    [ProvideProperty("IndexUnits", typeof(LookupTable2D))]
    internal class LookupTable2DDescriptor : Obtanix.ToolKit.ToolGraph.Node, IControlDescriptor, INotifyPropertyChanged, System.ComponentModel.IExtenderProvider, IExportable, ISpecificationChangeListener, IParameterAssociate, IDeviceAssociate, ISearchable, ILocalizable
    {
        /// <summary>
        /// Deep copy constructor. Performs a deep copy of 'descriptor'.
        /// </summary>
        /// <param name="descriptor">Specification to copy</param>
        private LookupTable2DDescriptor(LookupTable2DDescriptor descriptor)
        {
            // Rectangle is a struct, so the copy gets its own bounds. The LocalizedString and
            // ToolParameterName fields are rebuilt as new instances, so renaming the copy later
            // does not touch this descriptor. The remaining fields are assigned as they stand. The
            // copy starts with an empty _bindings dictionary from its field initializer, so it is
            // not attached to any control.
            _bounds = descriptor._bounds;
            _boundsInitialized = descriptor._boundsInitialized;
            _indexLabel = new LocalizedString(descriptor._indexLabel);
            _outputLabel = new LocalizedString(descriptor._outputLabel);
            _indexUnits = new LocalizedString(descriptor._indexUnits);
            _outputUnits = new LocalizedString(descriptor._outputUnits);
            _rows = descriptor._rows;
            _updateIndexContinuously = descriptor._updateIndexContinuously;
            _updateOutputContinuously = descriptor._updateOutputContinuously;
            _toolParameterName = new ToolParameterName(descriptor._toolParameterName);
            _parameterDescriptor = descriptor._parameterDescriptor;
            _isRangeIndexing = descriptor._isRangeIndexing;
            _indexNumberFormat = descriptor._indexNumberFormat;
            _outputNumberFormat = descriptor._outputNumberFormat;
            _highlightColor = descriptor._highlightColor;
        }


        /// <summary>
        /// Constructor
        /// </summary>
        public LookupTable2DDescriptor(ToolParameterName toolParameterName,
                                       LookupTableDescriptor parameterDescriptor)
        {
            // The first entry of IndexArrayDescriptors is taken as the single index column of the
            // table, and OutputArrayDescriptor gives the output column. Units, labels, row count
            // and update modes are all seeded from these two SID entries.
            _toolParameterName = toolParameterName;
            _parameterDescriptor = parameterDescriptor;
            _isRangeIndexing = _parameterDescriptor.IsRangeIndexing;
            _indexUnits = new LocalizedString(_parameterDescriptor.IndexArrayDescriptors[0].Units);
            _outputUnits = new LocalizedString(_parameterDescriptor.OutputArrayDescriptor.Units);
            // Default labels come from the application's parameter identifier for each array name,
            // looked up with a null device name.
            _indexLabel = ApplicationProperties.Singleton.DefaultParameterIdentifier(new ToolParameterName(null, _parameterDescriptor.IndexArrayDescriptors[0].Name));
            _outputLabel = ApplicationProperties.Singleton.DefaultParameterIdentifier(new ToolParameterName(null, _parameterDescriptor.OutputArrayDescriptor.Name));
            // The row count equals the declared size of the index array. This requires the index
            // array's DataTypeDescriptor to be an IArrayDescriptor, or the cast throws
            // InvalidCastException.
            _rows = ((IArrayDescriptor)_parameterDescriptor.IndexArrayDescriptors[0].DataTypeDescriptor).Size;
            // An array marked read-only in the SID starts with continuous updating turned on. A
            // writable array starts with updates only on completion of an edit.
            _updateIndexContinuously = _parameterDescriptor.IndexArrayDescriptors[0].IsReadOnly;
            _updateOutputContinuously = _parameterDescriptor.OutputArrayDescriptor.IsReadOnly;
        }


        /// <summary>
        /// Serialization constructor
        /// </summary>
        protected LookupTable2DDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // A null context, or a context that is not a DocumentSerializationContext, leaves this
            // null. The version checks below then treat the stream as the newest format.
            DocumentSerializationContext documentSerializationContext = context.Context as DocumentSerializationContext;
            // Older streams stored only a ParameterName under this key. In that case it is wrapped
            // with a null DeviceName.
            if (info.CanGetValue("_paramName", typeof(ToolParameterName)))
            {
                _toolParameterName = (ToolParameterName)info.GetValue("_paramName", typeof(ToolParameterName));
            }
            else
            {
                // Legacy format
                _toolParameterName = new ToolParameterName(null, (ParameterName)info.GetValue("_paramName", typeof(ParameterName)));
            }

            // Documents at version 21 or below have no range-indexing flag, so _isRangeIndexing
            // keeps its default of false.
            if (documentSerializationContext == null ||
                documentSerializationContext.Version > 21)
            {
                _isRangeIndexing = info.GetBoolean("_isRangeIndexing");
            }

            // From version 31 on, labels and units are stored as LocalizedString objects. Older
            // documents stored plain strings, which are wrapped here without a localization index.
            if (documentSerializationContext == null ||
                documentSerializationContext.Version > 30)
            {
                _indexLabel = (LocalizedString)info.GetValue("IndexLabel", typeof(LocalizedString));
                _outputLabel = (LocalizedString)info.GetValue("OutputLabel", typeof(LocalizedString));
                _indexUnits = (LocalizedString)info.GetValue("IndexUnits", typeof(LocalizedString));
                _outputUnits = (LocalizedString)info.GetValue("OutputUnits", typeof(LocalizedString));
            }
            else
            {
                _indexLabel = new LocalizedString(info.GetString("IndexLabel"));
                _outputLabel = new LocalizedString(info.GetString("OutputLabel"));
                _indexUnits = new LocalizedString(info.GetString("IndexUnits"));
                _outputUnits = new LocalizedString(info.GetString("OutputUnits"));
            }

            _bounds = (Rectangle)info.GetValue("Bounds", typeof(Rectangle));
            _rows = info.GetInt32("Rows");
            _updateOutputContinuously = info.GetBoolean("UpdateOutputContinuously");
            _updateIndexContinuously = info.GetBoolean("UpdateIndexContinuously");
            _indexNumberFormat = (NumberFormat)info.GetValue("IndexNumberFormat", typeof(NumberFormat));
            _outputNumberFormat = (NumberFormat)info.GetValue("OutputNumberFormat", typeof(NumberFormat));
            // Deserialized bounds always win over the new control's default bounds in
            // CreateControl.
            _boundsInitialized = true;

            // Documents below version 43 stored the highlight as a System.Drawing.Color. Its
            // 32-bit ARGB value is reinterpreted as uint to build a SerializableColor. For
            // example, opaque red, ARGB 0xFFFF0000, is -65536 as an int and 4294901760 as a uint.
            if (context.Context != null && documentSerializationContext.Version < 43)
            {
                var color = (Color)info.GetValue("HighlightColor", typeof(Color));
                _highlightColor = new SerializableColor((uint)color.ToArgb());
            }
            else
            {
                _highlightColor = (SerializableColor)info.GetValue("HighlightColor", typeof(SerializableColor));
            }
        }


        /// <summary>
        /// GetObjectData
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The key names written here must match the ones the serialization constructor reads.
            // _paramName is always written as a ToolParameterName, so reloads take the non-legacy
            // branch.
            base.GetObjectData(info, context);
            info.AddValue("_paramName", _toolParameterName);
            info.AddValue("Bounds", _bounds);
            info.AddValue("IndexLabel", _indexLabel);
            info.AddValue("OutputLabel", _outputLabel);
            info.AddValue("IndexUnits", _indexUnits);
            info.AddValue("OutputUnits", _outputUnits);
            info.AddValue("Rows", _rows);
            info.AddValue("UpdateOutputContinuously", _updateOutputContinuously);
            info.AddValue("UpdateIndexContinuously", _updateIndexContinuously);
            info.AddValue("IndexNumberFormat", _indexNumberFormat);
            info.AddValue("OutputNumberFormat", _outputNumberFormat);
            info.AddValue("HighlightColor", _highlightColor);
            info.AddValue("_isRangeIndexing", _isRangeIndexing);
        }



        /// <summary>
        /// Dispose
        /// </summary>
        public override void Dispose()
        {
            // Unsubscribing from Disposed first means that disposing the control later does not
            // call RemoveBindings for a dictionary that has already been cleared.
            foreach (KeyValuePair<Control, BindingCollection> pair in _bindings)
            {
                pair.Key.Disposed -= LookupTable2D_Disposed;
                pair.Value.Dispose();
            }
            _bindings.Clear();
            base.Dispose();
        }



        /// <summary>
        /// Indicates whether this indexing parameter is promoted through a user-defined range or if it is preset
        /// indexed in the SID
        /// </summary>
        public bool IsRangeIndexing
        {
            get
            {
                return _isRangeIndexing;
            }
            set
            {
                // This and the other simple setters below store the value and then call
                // SignalPropertyChanged. That keeps listeners and the base node in step, and it is
                // how bound designer controls learn of the change.
                _isRangeIndexing = value;
                SignalPropertyChanged("IsRangeIndexing");
            }
        }


        /// <summary>
        /// Gets or sets the color to highlight altered elements of the parameters
        /// </summary>
        public SerializableColor HighlightColor
        {
            get
            {
                return _highlightColor;
            }
            set
            {
                _highlightColor = value;
                SignalPropertyChanged("HighlightColor");
            }
        }


        /// <summary>
        /// Gets or sets the NumberFormat for values shown in OutputLabel
        /// </summary>
        public NumberFormat OutputNumberFormat
        {
            get
            {
                return _outputNumberFormat;
            }
            set
            {
                _outputNumberFormat = value;
                SignalPropertyChanged("OutputNumberFormat");
            }
        }


        /// <summary>
        /// Gets or sets the NumberFormat for values shown in IndexLabel
        /// </summary>
        public NumberFormat IndexNumberFormat
        {
            get
            {
                return _indexNumberFormat;
            }
            set
            {
                _indexNumberFormat = value;
                SignalPropertyChanged("IndexNumberFormat");
            }
        }


        /// <summary>
        /// Gets or sets whether the Index values are updated while being edited or on
        /// completion of an edit
        /// </summary>
        public bool UpdateIndexContinuously
        {
            get
            {
                return _updateIndexContinuously;
            }
            set
            {
                _updateIndexContinuously = value;
                SignalPropertyChanged("UpdateIndexContinuously");
            }
        }


        /// <summary>
        /// Gets or sets whether the Output values are updated while being edited or on
        /// completion of an edit
        /// </summary>
        public bool UpdateOutputContinuously
        {
            get
            {
                return _updateOutputContinuously;
            }
            set
            {
                _updateOutputContinuously = value;
                SignalPropertyChanged("UpdateOutputContinuously");
            }
        }


        /// <summary>
        /// Gets or sets the ParameterName
        /// </summary>
        public ParameterName ParameterName
        {
            get
            {
                return _toolParameterName.ParameterName;
            }
            set
            {
                // Setting the current name again returns early, so there is no SID lookup and no
                // change notification.
                if (_toolParameterName.ParameterName.Equals(value))
                {
                    return;
                }

                ToolParameterName toolParameterName = new ToolParameterName(_toolParameterName.DeviceName, value);
                // Resolves the descriptor for the new name under the current device. Assumes a
                // DeviceApplications service is available from the node.
                DeviceApplications deviceApplications = (DeviceApplications)GetService(typeof(DeviceApplications));
                LookupTableDescriptor descriptor = deviceApplications.LookupTableDescriptor(toolParameterName);

                // An unknown name throws before anything is changed, so the old name, descriptor
                // and units stay as they were.
                if (descriptor == null)
                {
                    throw new ArgumentException("Invalid ParameterName");
                }

                // SetDescriptor runs before the name is stored, so the units setters check against
                // the new SID entry. The name is changed in place on _toolParameterName, which is
                // safe because copies hold their own ToolParameterName instance.
                SetDescriptor(descriptor);
                _toolParameterName.ParameterName = value;
                SignalPropertyChanged("ParameterName");
            }
        }


        /// <summary>
        /// Gets or sets DeviceName. DeviceName can be null, but in that case, ParameterName must not be null.
        /// </summary>
        public DeviceName DeviceName
        {
            get
            {
                return _toolParameterName.DeviceName;
            }

            set
            {
                // The device name is changed in place without an SID lookup. The new device and
                // parameter pair is not checked here.
                _toolParameterName.DeviceName = value;
                SignalPropertyChanged("DeviceName");
            }
        }


        /// <summary>
        /// Gets or sets the IndexLabel string
        /// </summary>
        public LocalizedString IndexLabel
        {
            get
            {
                return _indexLabel;
            }

            set
            {
                _indexLabel = value;
                SignalPropertyChanged("IndexLabel");
            }
        }


        /// <summary>
        /// Gets or sets the OutputLabel string
        /// </summary>
        public LocalizedString OutputLabel
        {
            get
            {
                return _outputLabel;
            }

            set
            {
                _outputLabel = value;
                SignalPropertyChanged("OutputLabel");
            }
        }


        /// <summary>
        /// Gets or sets the IndexUnits string
        /// </summary>
        public LocalizedString IndexUnits
        {
            get
            {
                return _indexUnits;
            }

            set
            {
                // When the SID defines index units, only a LocalizedString whose DefaultText
                // equals those units is accepted. For example, with SID units "rpm", "rpm" passes
                // and "RPM" throws. If the SID units are empty, any value is accepted. The value
                // must not be null once that check is reached.
                if (_parameterDescriptor != null &&
                    !String.IsNullOrEmpty(_parameterDescriptor.IndexArrayDescriptors[0].Units) &&
                    !value.DefaultText.Equals(_parameterDescriptor.IndexArrayDescriptors[0].Units))
                {
                    throw new ArgumentException("The units for the index are assigned in the SID and cannot be changed.");
                }

                _indexUnits = value;
            }
        }


        /// <summary>
        /// Gets or sets the output units
        /// </summary>
        public LocalizedString OutputUnits
        {
            get
            {
                return _outputUnits;
            }

            set
            {
                // Same rule as IndexUnits, applied to the output array's SID units.
                if (_parameterDescriptor != null &&
                    !String.IsNullOrEmpty(_parameterDescriptor.OutputArrayDescriptor.Units) &&
                    !value.DefaultText.Equals(_parameterDescriptor.OutputArrayDescriptor.Units))
                {
                    throw new ArgumentException("The units for the output are assigned in the SID and cannot be changed.");
                }

                _outputUnits = value;
            }
        }


        /// <summary>
        /// Gets or sets the number of rows in the table
        /// </summary>
        public int Rows
        {
            get
            {
                return _rows;
            }

            set
            {
                // Stores the count only. The SID array size is not checked here.
                _rows = value;
                SignalPropertyChanged("Rows");
            }
        }


        /// <summary>
        /// Gets or sets the upper-left corner of the control
        /// </summary>
        public Point Location
        {
            get
            {
                return _bounds.Location;
            }

            set
            {
                // _bounds is a struct field, so setting its Location changes the stored rectangle
                // in place. Size works the same way.
                _bounds.Location = value;
                SignalPropertyChanged("Location");
            }
        }


        /// <summary>
        /// Gets or sets the size of the control.
        /// </summary>
        public Size Size
        {
            get
            {
                return _bounds.Size;
            }

            set
            {
                _bounds.Size = value;
                SignalPropertyChanged("Size");
            }
        }


        /// <summary>
        /// ISpecification.PropertyChanged
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// Signal that the property named 'propertyName' has changed value
        /// </summary>
        /// <param name="propertyName">Property name</param>
        private void SignalPropertyChanged(string propertyName)
        {
            // Listeners are notified first. NotifyChanged then passes the change to the base graph
            // node.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }

            NotifyChanged();
        }



        #region IControlDescriptor Members

        /// <summary>
        /// Constructs a new copy of this IControlDescriptor
        /// </summary>
        /// <returns>copied IControlDescriptor</returns>
        public IControlDescriptor DeepCopy()
        {
            // Returns an unbound copy. Use the overload that takes a control to move an existing
            // designer binding to the copy.
            return new LookupTable2DDescriptor(this);
        }


        /// <summary>
        /// Creates and returns a copy of this IControlDescriptor
        /// </summary>
        /// <returns>copied IControlDescriptor</returns>
        public IControlDescriptor DeepCopy(Control control)
        {
            // If the control is bound to this descriptor, its binding moves to the copy: it is
            // removed here, which may unregister this extender provider, and then added on the
            // copy. Otherwise the copy stays unbound and the control keeps whatever binding it
            // had.
            LookupTable2DDescriptor copy = new LookupTable2DDescriptor(this);

            if (_bindings.ContainsKey(control))
            {
                this.RemoveBindings(control as LookupTable2D);
                copy.AddBindings(control as LookupTable2D);
            }

            return copy;
        }


        /// <summary>
        /// IControlDescriptor.CreateControl
        /// </summary>
        public Control CreateControl(bool isInDesignMode, IServiceProvider serviceProvider)
        {
            LookupTable2D lookupTable2D = new LookupTable2D();
            // The Tag points back to this descriptor, which links the control to its
            // specification.
            lookupTable2D.Tag = this;
            lookupTable2D.IndexLabel = _indexLabel;
            lookupTable2D.OutputLabel = _outputLabel;
            lookupTable2D.IndexUnitsText = _indexUnits;
            lookupTable2D.OutputUnitsText = _outputUnits;
            lookupTable2D.IsRangeIndexing = _isRangeIndexing;
            lookupTable2D.Rows = _rows;
            lookupTable2D.UpdateIndexContinuously = _updateIndexContinuously;
            lookupTable2D.UpdateOutputContinuously = _updateOutputContinuously;
            lookupTable2D.ParameterName = _toolParameterName.ParameterName;
            lookupTable2D.DeviceName = _toolParameterName.DeviceName;
            lookupTable2D.IndexNumberFormat = _indexNumberFormat;
            lookupTable2D.OutputNumberFormat = _outputNumberFormat;
            lookupTable2D.HighlightColor = _highlightColor;

            // The first control created for a new descriptor keeps its own default bounds and
            // records them. Later controls, and descriptors that were deserialized, use the stored
            // bounds.
            if (_boundsInitialized)
            {
                lookupTable2D.Bounds = _bounds;
            }
            else
            {
                _bounds = lookupTable2D.Bounds;
                _boundsInitialized = true;
            }

            // Only designer controls are bound two-way. Runtime controls get a one-time snapshot
            // of the values.
            if (isInDesignMode)
            {
                AddBindings(lookupTable2D);
            }

            return lookupTable2D;
        }

        #endregion IControlDescriptor Members



        #region IExportable Members

        /// <summary>
        /// Export
        /// </summary>
        public void Export(IParameterDocument paramDoc,
                           Obtanix.Sid.Descriptors.ParameterName hierarchicalName,
                           IExportFormatter formatter,
                           System.Globalization.CultureInfo cultureInfo)
        {
            // Nothing is exported when the table is missing from the parameter document or when
            // either its index or output array is read-restricted.
            LookupTableParameter lookupTable = paramDoc.GetTableParameter(_toolParameterName.ParameterName);
            if (lookupTable != null &&
                !lookupTable.IndexArrays[0].IsReadRestricted &&
                !lookupTable.OutputArray.IsReadRestricted)
            {
                // The hierarchical name is cloned once per column, so the caller's name stays
                // unchanged. Each clone gets that column's label added as a subordinate, giving
                // separate names for the index and output values.
                Obtanix.Sid.Descriptors.ParameterName indexParameterName = hierarchicalName.Clone();
                indexParameterName.AddSubordinate(this.IndexLabel.ToString());
                Obtanix.Sid.Descriptors.ParameterName outputParameterName = hierarchicalName.Clone();
                outputParameterName.AddSubordinate(this.OutputLabel.ToString());
                // Both columns are formatted with their own NumberFormat string and the given
                // culture. They are passed to the formatter together with their names and unit
                // text.
                formatter.RenderLookupTable2DParameter(indexParameterName,
                                                       lookupTable.IndexArrays[0].FormattedValues(this.IndexNumberFormat.ToString(), cultureInfo),
                                                       this.IndexUnits.ToString(),
                                                       outputParameterName,
                                                       lookupTable.OutputArray.FormattedValues(this.OutputNumberFormat.ToString(), cultureInfo),
                                                       this.OutputUnits.ToString());
            }
        }

        #endregion IExportable Members


        #region Binding

        /// <summary>
        /// Maps each designer control to the BindingCollection that keeps it in sync with this
        /// descriptor. This map also decides which controls CanExtend accepts.
        /// </summary>
        private readonly Dictionary<Control, BindingCollection> _bindings = new Dictionary<Control, BindingCollection>();


        /// <summary>
        /// Adds two-way bindings between LookupTable2D and LookupTable2DDescriptor.
        /// </summary>
        /// <param name="lookupTable2D">The LookupTable2D to bind to this descriptor</param>
        private void AddBindings(LookupTable2D lookupTable2D)
        {
            // The Disposed handler removes the binding when the control goes away. Registering
            // again as extender provider on each call is left to ExtenderProviderService.
            lookupTable2D.Disposed += LookupTable2D_Disposed;
            ExtenderProviderService.Singleton.AddExtenderProvider(this);

            // Bind this descriptor with LookupTable2D control
            _bindings.Add(lookupTable2D, new BindingCollection(this,
                                                               lookupTable2D,
                                                               "Location",
                                                               "Size",
                                                               "ParameterName",
                                                               "DeviceName",
                                                               "IndexLabel",
                                                               "OutputLabel",
                                                               "IndexNumberFormat",
                                                               "OutputNumberFormat",
                                                               "UpdateIndexContinuously",
                                                               "UpdateOutputContinuously",
                                                               "HighlightColor"));
        }


        /// <summary>
        /// Removes the binding between LookupTable2D and LookupTable2DDescriptor.
        /// </summary>
        /// <param name="lookupTable2D">The LookupTable2D to remove the binding from</param>
        private void RemoveBindings(LookupTable2D lookupTable2D)
        {
            lookupTable2D.Disposed -= LookupTable2D_Disposed;

            // The indexer throws KeyNotFoundException if the control is not bound. The collection
            // is disposed before its entry is removed.
            _bindings[lookupTable2D].Dispose();
            _bindings.Remove(lookupTable2D);

            // The extender provider is unregistered only after the last bound control is gone.
            if (_bindings.Count == 0)
            {
                ExtenderProviderService.Singleton.RemoveExtenderProvider(this);
            }
        }


        /// <summary>
        /// Occurs when a LookupTable2D is disposed
        /// </summary>
        void LookupTable2D_Disposed(object sender, EventArgs e)
        {
            // Runs when a bound designer control is disposed, so its entry and BindingCollection
            // do not outlive it.
            RemoveBindings(sender as LookupTable2D);
        }

        #endregion Binding



        #region ISpecificationChangeListener Members

        /// <summary>
        /// Sets the values of the fields of this descriptor based on 'descriptor'
        /// </summary>
        /// <param name="descriptor">Descriptor containing new values for this object</param>
        private void SetDescriptor(LookupTableDescriptor descriptor)
        {
            // The new descriptor is stored first, so the units setters below check against it and
            // accept its own units.
            _parameterDescriptor = descriptor;

            // Units are overwritten only when the SID supplies non-empty text. With empty SID
            // units, the units already set are kept.
            if (!String.IsNullOrEmpty(_parameterDescriptor.IndexArrayDescriptors[0].Units))
            {
                IndexUnits = new LocalizedString(_parameterDescriptor.IndexArrayDescriptors[0].Units);
            }

            if (!String.IsNullOrEmpty(_parameterDescriptor.OutputArrayDescriptor.Units))
            {
                OutputUnits = new LocalizedString(_parameterDescriptor.OutputArrayDescriptor.Units);
            }
        }


        /// <summary>
        /// ISpecificationChangeListener.SpecificationChanged()
        /// </summary>
        /// <param name="deviceApplications">Contain new specification information</param>
        public void SpecificationChanged(DeviceApplications deviceApplications)
        {
            // When the new specification has no table for this device and parameter, the old
            // descriptor and units are kept unchanged.
            LookupTableDescriptor descriptor = deviceApplications.LookupTableDescriptor(_toolParameterName);
            if (descriptor == null)
            {
                return;
            }

            SetDescriptor(descriptor);
        }

        #endregion ISpecificationChangeListener Members



        #region ISearchable Members

        /// <summary>
        /// Searches the specification for an IDescriptor whose Text property matches 'searchExpression' and
        /// returns that result
        /// </summary>
        /// <param name="searchExpression">Regular expression to search for</param>
        /// <param name="options">Regular expression RegexOptions</param>
        /// <param name="parameterDocument">Document containing parameters to search in</param>
        /// <returns>The list of matched results in this IControlDescriptor</returns>
        public List<SearchResultItem> SearchText(string searchExpression, RegexOptions options, ISearchableParameterDocument parameterDocument)
        {
            List<SearchResultItem> searchResults = new List<SearchResultItem>();
            // Each of the four texts is tested on its own and adds at most one item, always in the
            // order index label, output label, index units, output units. Two texts that match
            // with identical content give two items. An invalid pattern makes Regex.IsMatch throw
            // ArgumentException.
            if (IndexLabel != null &&
                Regex.IsMatch(IndexLabel.ToString(), searchExpression, options))
            {
                searchResults.Add(new SearchResultItem(false, IndexLabel.ToString()));
            }

            if (OutputLabel != null &&
                Regex.IsMatch(OutputLabel.ToString(), searchExpression, options))
            {
                searchResults.Add(new SearchResultItem(false, OutputLabel.ToString()));
            }

            if (IndexUnits != null &&
                Regex.IsMatch(IndexUnits.ToString(), searchExpression, options))
            {
                searchResults.Add(new SearchResultItem(false, IndexUnits.ToString()));
            }

            if (OutputUnits != null &&
                Regex.IsMatch(OutputUnits.ToString(), searchExpression, options))
            {
                searchResults.Add(new SearchResultItem(false, OutputUnits.ToString()));
            }

            return searchResults;
        }

        #endregion ISearchable Members



        #region ILocalizable Members

        /// <summary>
        /// Adds one index for each of the four texts, with no filtering. Whether duplicate or empty
        /// indices are kept is up to the collection passed in.
        /// </summary>
        public void AddLocalizationIndicesTo(ICollection<string> indices)
        {
            indices.Add(IndexLabel.LocalizationIndex);
            indices.Add(OutputLabel.LocalizationIndex);
            indices.Add(IndexUnits.LocalizationIndex);
            indices.Add(OutputUnits.LocalizationIndex);
        }


        /// <summary>
        /// Each text keeps its DefaultText and gets an index built from the parameter name path and
        /// that text. Assigning through the properties means the units setters check the SID again
        /// and label changes raise PropertyChanged.
        /// </summary>
        public void AssignLocalizationIndices()
        {
            IndexLabel        = new LocalizedString(IndexLabel.DefaultText,        LocalizationProvider.GetLocalizationIndex(_toolParameterName.ParameterName.AsArray, IndexLabel.DefaultText));
            OutputLabel       = new LocalizedString(OutputLabel.DefaultText,       LocalizationProvider.GetLocalizationIndex(_toolParameterName.ParameterName.AsArray, OutputLabel.DefaultText));
            IndexUnits        = new LocalizedString(IndexUnits.DefaultText,        LocalizationProvider.GetLocalizationIndex(_toolParameterName.ParameterName.AsArray, IndexUnits.DefaultText));
            OutputUnits       = new LocalizedString(OutputUnits.DefaultText,       LocalizationProvider.GetLocalizationIndex(_toolParameterName.ParameterName.AsArray, OutputUnits.DefaultText));
        }


        /// <summary>
        /// Rebuilds all four texts from their DefaultText alone, which drops their localization
        /// indices. Like AssignLocalizationIndices, this goes through the property setters.
        /// </summary>
        public void ClearLocalizationIndices()
        {
            IndexLabel  = new LocalizedString(IndexLabel.DefaultText);
            OutputLabel = new LocalizedString(OutputLabel.DefaultText);
            IndexUnits  = new LocalizedString(IndexUnits.DefaultText);
            OutputUnits = new LocalizedString(OutputUnits.DefaultText);
        }

        #endregion ILocalizable Members



        #region IExtenderProvider Members

        /// <summary>
        /// The extra properties appear only on LookupTable2D controls bound to this descriptor, so
        /// each designer table shows the units of its own specification.
        /// </summary>
        public bool CanExtend(object extendee)
        {
            return extendee is LookupTable2D &&
                   _bindings.ContainsKey(extendee as Control);
        }


        /// <summary>
        /// Sets the IndexUnits
        /// </summary>
        public void SetIndexUnits(Control lookupTable2D, LocalizedString value)
        {
            // The value passes the SID units check in the IndexUnits setter first and only then
            // reaches the control. A rejected value throws and leaves both unchanged. Assumes the
            // control is a LookupTable2D.
            IndexUnits = value;
            ((LookupTable2D)lookupTable2D).IndexUnitsText = IndexUnits;
        }


        /// <summary>
        /// Gets the IndexUnits
        /// </summary>
        [Category("Appearance")]
        public LocalizedString GetIndexUnits(Control lookupTable2D)
        {
            // The control argument is not consulted; the descriptor holds one value shared by
            // every bound control.
            return IndexUnits;
        }


        /// <summary>
        /// Sets the OutputUnits
        /// </summary>
        public void SetOutputUnits(Control lookupTable2D, LocalizedString value)
        {
            // Same as SetIndexUnits, for the output column.
            OutputUnits = value;
            ((LookupTable2D)lookupTable2D).OutputUnitsText = OutputUnits;
        }


        /// <summary>
        /// Gets the OutputUnits
        /// </summary>
        [Category("Appearance")]
        public LocalizedString GetOutputUnits(Control lookupTable2D)
        {
            return OutputUnits;
        }

        #endregion IExtenderProvider Members



        /// <summary>
        /// Signal formatter that a table should be rendered
        /// </summary>
        /// <param name="formatter">Formatter</param>
        public override void Specify(IGraphRenderer formatter)
        {
            // Passes the full current state to the renderer. The highlight is converted to a
            // System.Drawing color, and the shared-node flag comes from the base node.
            formatter.RenderLookupTable2D(_toolParameterName, IndexLabel, IndexNumberFormat, IndexUnits, UpdateIndexContinuously,
                OutputLabel, OutputNumberFormat, OutputUnits, UpdateOutputContinuously, HighlightColor.DrawingColor, IsRangeIndexing, Location, Size, this.IsShared);
        }



        /// <summary>
        /// Bounds of this control
        /// </summary>
        private Rectangle _bounds = new Rectangle(0, 0, 152, 146);

        /// <summary>
        /// IndexLabel
        /// </summary>
        private LocalizedString _indexLabel;

        /// <summary>
        /// OutputLabel
        /// </summary>
        private LocalizedString _outputLabel;

        /// <summary>
        /// IndexUnits
        /// </summary>
        private LocalizedString _indexUnits = new LocalizedString(String.Empty);

        /// <summary>
        /// OutputUnits
        /// </summary>
        private LocalizedString _outputUnits = new LocalizedString(String.Empty);

        /// <summary>
        /// Number of rows
        /// </summary>
        private int _rows;

        /// <summary>
        /// Whether the output is updated continuously
        /// </summary>
        private bool _updateOutputContinuously;

        /// <summary>
        /// Whether the index is updated continuously
        /// </summary>
        private bool _updateIndexContinuously;

        /// <summary>
        /// Number format for the index
        /// </summary>
        private NumberFormat _indexNumberFormat = new NumberFormat();

        /// <summary>
        /// Number format for the output
        /// </summary>
        private NumberFormat _outputNumberFormat = new NumberFormat();

        /// <summary>
        /// ParameterName and DeviceName of this lookup table
        /// </summary>
        private ToolParameterName _toolParameterName;

        /// <summary>
        /// Descriptor according to which this LookupTable2DDescriptor was specified
        /// </summary>
        private LookupTableDescriptor _parameterDescriptor;

        /// <summary>
        /// The color to highlight altered elements of the parameters
        /// </summary>
        private SerializableColor _highlightColor = ArrayGrid.HighlightDefaultColor;

        /// <summary>
        /// Indicates whether this lookup table is promoted through a user-defined range or if it is preset
        /// indexed in the SID
        /// </summary>
        private bool _isRangeIndexing;

        /// <summary>
        /// Indicates whether the bounds have been initialized to the designer's default or loaded from a spec file
        /// </summary>
        private bool _boundsInitialized;
    }
}
