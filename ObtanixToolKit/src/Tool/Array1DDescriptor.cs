/*
  Module Name: Array1DDescriptor.cs
 
  Provides a way to create <a href="http://msdn2.microsoft.com/en-us/library/system.windows.forms.control.aspx">Control</a> objects at 
  design time and run time.
 
  Microsoft Visual Studio has been designed as a rapid application development tool. With the appropriate Tools 
  Sets installed Studio be use to create a user interface like that seen in ServLink via by dragging 
  and dropping components on to a form and then fine tuning the properties of the components. The individual
  components so placed constitute an inventory of available components. A running application may be constituted
  from a some subset of this inventory. Controls like ServLink's ArrayGrid, Array1D, Array2D are not placed on
  a form unless the form is ServLink Application's application form. The properties of these components may
  be fine tuned after the forms are initialized. So at design time ServLink is constructed by creating instances
  of the various types of components dragging and dropping them on an application form. Visual Studio components
  like Buttons may be using feature common to rapid application development and yet configured to execute
  components that are specific to ServLink.
 
  Now let us turn our attention to constructing a toolbox where the tools are components. With such a toolbox
  tools are stored in an custom XML format, not dissimilar from the format used to specify user interfaces by
  the user interface design toolset. The difference is appreciated when we consider that the user interface
  design tool set provides constructors for the instances of its components whereas again the tools in the
  toolbox have to provide there own constructors. The constructors on the tools in the toolbox 
  specify the detail necessary to execute various components that may be required when the tools are active. 
  The components constructed for a tool are independent, but the components will necessary have context
  relating other ServLink components.
 
  Created the Tool namespace to support tools
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Obtanix.ToolKit.ToolGraph;
using System.ComponentModel;
using Obtanix.DataAccess;
using System.Windows.Forms;
using System.Runtime.Serialization;
using System.Collections;
using Obtanix.Sid.Descriptors;
using System.Diagnostics.CodeAnalysis;
using Obtanix.ToolKit.ColorRepresentations;
using System.Drawing;
using Obtanix.Localize;
using Obtanix.ToolKit.Search;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Provides a way to create <see cref="Array1D"/> objects at design time and run time.
    /// </summary>
    [ProvideProperty("Units", typeof(Array1D))]
    [Serializable]
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
    class Array1DDescriptor : Node,
                                      IControlDescriptor,
                                      IDisposable,
                                      INotifyPropertyChanged,
                                      ISerializable,
                                      IExportable,
                                      ISpecificationChangeListener,
                                      IParameterAssociate,
                                      IDeviceAssociate,
                                      ISearchable,
                                      ILocalizable,
                                      IExtenderProvider
    {
        #region Fields

        private ToolParameterName _toolParameterName;
        private ParameterDescriptor _parameterDescriptor;
        private LocalizedString _identifier;
        private int _elements;
        private bool _updateContinuously;
        /// <summary>
        /// False until bounds are loaded or taken from a first control. While false, the control's
        /// own default bounds win.
        /// </summary>
        private bool _boundsInitialized;
        private Rectangle _bounds = new Rectangle(0, 0, 415, 57);
        private LocalizedString _units = new LocalizedString(string.Empty);
        private NumberFormat _numberFormat = new NumberFormat();
        private SerializableColor _highlightColor = ArrayGrid.HighlightDefaultColor;
        /// <summary>
        /// One binding set per design-mode control created from this descriptor. Entries are
        /// removed when the control is disposed.
        /// </summary>
        private readonly Dictionary<Control, BindingCollection> _bindings = new Dictionary<Control, BindingCollection>();

        #endregion

        #region Constructor(s)

        /// <summary>
        /// Deserialization constructor
        /// </summary>
        /// <param name="info">The serialization information object</param>
        /// <param name="context">The serialization context object</param>
        protected Array1DDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            DocumentSerializationContext serializationContext = context.Context as DocumentSerializationContext;

            // Keys must match the names written in GetObjectData. Note "_paramName" differs from
            // the property name.
            _toolParameterName = (ToolParameterName)info.GetValue("_paramName", typeof(ToolParameterName));
            _identifier = (LocalizedString)info.GetValue("Identifier", typeof(LocalizedString));
            _units = (LocalizedString)info.GetValue("Units", typeof(LocalizedString));
            _bounds = (Rectangle)info.GetValue("Bounds", typeof(Rectangle));
            _elements = info.GetInt32("Elements");
            _updateContinuously = info.GetBoolean("UpdateContinuously");
            _numberFormat = (NumberFormat)info.GetValue("NumberFormat", typeof(NumberFormat));
            // Saved bounds always win over the control's default size, so CreateControl applies
            // them instead of capturing the control's own.
            _boundsInitialized = true;

            // Files from version 43 on store HighlightColor as a SerializableColor, older ones as
            // a Color. A context that is no document context short-circuits, so the cast result
            // is never read in that case.
            if (serializationContext == null || serializationContext.Version >= 43)
            {
                _highlightColor = (SerializableColor)info.GetValue("HighlightColor", typeof(SerializableColor));
            }
            else
            {
                //Dealing with file that has no serializable HighlightColor. Need to convert to serializableColor.
                Color highlightColor = (Color)info.GetValue("HighlightColor", typeof(Color));
                // The int-to-uint cast keeps the ARGB bits. For example, opaque red gives ToArgb()
                // = -65536, which becomes 0xFFFF0000.
                _highlightColor = new SerializableColor((uint)highlightColor.ToArgb());
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="toolParameterName">The tool parameter name.</param>
        /// <param name="parameterDescriptor">The parameter descriptor.</param>
        public Array1DDescriptor(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor)
        {
            _toolParameterName = toolParameterName;
            // This must run before the next lines read _parameterDescriptor. It also replaces
            // _units with the SID units when the SID defines them.
            Descriptor = parameterDescriptor;

            _identifier = ApplicationProperties.Singleton.DefaultParameterIdentifier(toolParameterName);
            // Throws InvalidCastException unless the parameter's data type is an array descriptor.
            _elements = ((IArrayDescriptor)_parameterDescriptor.DataTypeDescriptor).Size;
            // Read-only parameters default to continuous updates.
            _updateContinuously = _parameterDescriptor.IsReadOnly;
        }

        /// <summary>
        /// copy constructor.
        /// </summary>
        /// <param name="descriptor">The descriptor being copied</param>
        private Array1DDescriptor(Array1DDescriptor descriptor)
        {
            _bounds = descriptor._bounds;
            _boundsInitialized = descriptor._boundsInitialized;
            _identifier = new LocalizedString(descriptor._identifier);
            _units = new LocalizedString(descriptor._units);

            _elements = descriptor._elements;
            _updateContinuously = descriptor._updateContinuously;
            _toolParameterName = new ToolParameterName(descriptor._toolParameterName);
            // The parameter descriptor is shared with the source, while names and strings get new
            // instances. Bindings and PropertyChanged subscribers are not carried over.
            _parameterDescriptor = descriptor._parameterDescriptor;
            _numberFormat = descriptor._numberFormat; // Multi-threading issue potential
            _highlightColor = descriptor._highlightColor;
        }
        #endregion
        #region ISerializable

        /// <summary>
        /// Populates the serialization information with this object's data.
        /// </summary>
        /// <param name="info">The serialization information object.</param>
        /// <param name="context">The serializaion context, passed on to the base class.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            // Every key written here is read back by the deserialization constructor, so renaming
            // one breaks loading of saved files.
            info.AddValue("_paramName", _toolParameterName);
            info.AddValue("Bounds", _bounds);
            info.AddValue("Identifier", _identifier);
            info.AddValue("Units", _units);
            info.AddValue("Elements", _elements);
            info.AddValue("UpdateContinuously", _updateContinuously);
            info.AddValue("NumberFormat", _numberFormat);
            info.AddValue("HighlightColor", _highlightColor);
        }

		// Create a property change notifier so we will know when the
		// user changes our properties so we can rerender
		[field: NonSerialized()]
		public event PropertyChangedEventHandler PropertyChanged;

		#endregion

		#region IDisposable Members

        public override void Dispose()
        {
            // Handlers are unhooked here instead of calling RemoveBindings. RemoveBindings removes
            // entries from _bindings and would invalidate this enumeration.
            foreach (KeyValuePair<Control, BindingCollection> bindingPair in _bindings)
            {
                bindingPair.Key.Disposed -= Array1D_Disposed;
                bindingPair.Value.Dispose();
            }
            _bindings.Clear();

            base.Dispose();
        }

		#endregion

        #region Automatic Control Properties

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

        public NumberFormat NumberFormat
        {
            get
            {
                return _numberFormat;
            }
            set
            {
                _numberFormat = value;
                SignalPropertyChanged("NumberFormat");
            }
        }

        public bool UpdateContinuously
        {
            get { return _updateContinuously; }
            set
            {
                _updateContinuously = value;
                SignalPropertyChanged("UpdateContinuously");
            }
        }

        public ParameterName ParameterName
        {
            get
            {
                return _toolParameterName.ParameterName;
            }
            set
            {
                // An unchanged name skips the service lookup and raises no change notification.
                if (_toolParameterName.ParameterName.Equals(value))
                {
                    return;
                }

                ToolParameterName matchingName = new ToolParameterName(_toolParameterName.DeviceName, value);
                DeviceApplications deviceService = (DeviceApplications)GetService(typeof(DeviceApplications));
                ParameterDescriptor arrayDescriptor = deviceService.ArrayDescriptor(matchingName);

                // The throw happens before any field changes, so an invalid name leaves the
                // descriptor as it was.
                if (arrayDescriptor == null)
                {
                    throw new ArgumentException("Invalid ParameterName");
                }

                // The descriptor is replaced before the name, so units from the new SID are
                // applied before listeners hear of the change.
                Descriptor = arrayDescriptor;

                _toolParameterName.ParameterName = value;
                SignalPropertyChanged("ParameterName");
            }
        }

        public DeviceName DeviceName
        {
            get
            {
                return _toolParameterName.DeviceName;
            }
            set
            {
                // Unlike ParameterName, this neither validates the device nor looks up a new
                // descriptor.
                _toolParameterName.DeviceName = value;
                SignalPropertyChanged("DeviceName");
            }
        }

        public LocalizedString Identifier
        {
            get
            {
                return _identifier;
            }
            set
            {
                _identifier = value;
                SignalPropertyChanged("Identifier");
            }
        }

        public LocalizedString Units
        {
            get
            {
                return _units;
            }
            set
            {
                // When the SID defines units, only a value whose default text equals them is
                // accepted. Without SID units, any value is taken.
                if (_parameterDescriptor != null &&
                    !string.IsNullOrEmpty(_parameterDescriptor.Units) &&
                    !value.DefaultText.Equals(_parameterDescriptor.Units))
                {
                    throw new ArgumentException("The units are assigned in the SID and cannot be changed.");
                }

                // No PropertyChanged is raised, and Units is not in the binding list. SetUnits
                // pushes the text to the control itself.
                _units = value;
            }
        }

        public int Elements
        {
            get
            {
                return _elements;
            }
            set
            {
                _elements = value;
                SignalPropertyChanged("Elements");
            }
        }

        public Point Location
        {
            get
            {
                return _bounds.Location;
            }
            set
            {
                // _bounds is a struct field, so setting its Location changes the stored rectangle
                // in place.
                _bounds.Location = value;
                SignalPropertyChanged("Location");
            }
        }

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

        #endregion

        #region Private Properties
        private ParameterDescriptor Descriptor
        {
            set
            {
                // Assigned before calling Units, so the Units check compares against the new SID
                // units, not the old ones. Throws if value is null.
                _parameterDescriptor = value;

                // With no SID units, the current units are kept.
                if (!string.IsNullOrEmpty(_parameterDescriptor.Units))
                {
                    Units = new LocalizedString(_parameterDescriptor.Units);
                }
            }

            get
            {
                return _parameterDescriptor;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Signal the creator of changes made to the Node defintion
        /// </summary>
        /// <param name="propertyName">changed property</param>
        private void SignalPropertyChanged(string propertyName)
        {
            // The local copy keeps a handler removed on another thread from leaving a null
            // delegate between the check and the call.
            PropertyChangedEventHandler propertyChanged = PropertyChanged;

            if (propertyChanged != null)
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }

            // Node is told of the change even when no listener is attached.
            NotifyChanged();
        }
        #endregion

        #region IControlDescriptor

        public IControlDescriptor DeepCopy()
        {
            return new Array1DDescriptor(this);
        }

        public IControlDescriptor DeepCopy(Control control)
        {
            Array1DDescriptor descriptor = new Array1DDescriptor(this);

            // Moves the control's bindings from this descriptor to the copy, so further edits on
            // the control go to the copy. The unbind comes first so the control is never bound to
            // both.
            if (_bindings.ContainsKey(control))
            {
                RemoveBindings(control as Array1D);
                descriptor.AddBindings(control as Array1D);
            }

            return descriptor;
        }

        /// <summary>
        /// Create a Control object for display or editing in a design surface.
        /// </summary>
        /// <param name="isInDesignMode">If true, the created control is bound to this descriptor's properties.</param>
        /// <param name="serviceProvider">The service provider.</param>
        /// <returns>Typecast to a <see cref="Array1D"/></returns>
        public Control CreateControl(bool isInDesignMode, IServiceProvider serviceProvider)
        {
            Array1D array1D = new Array1D();

            // Tag lets code holding the control find its descriptor.
            array1D.Tag = this;

            array1D.Identifier = _identifier;
            array1D.UnitsText = _units;
            array1D.Elements = _elements;
            array1D.UpdateContinuously = _updateContinuously;
            array1D.ParameterName = _toolParameterName.ParameterName;
            array1D.DeviceName = _toolParameterName.DeviceName;
            array1D.NumberFormat = _numberFormat;
            array1D.HighlightColor = _highlightColor;

            if (_boundsInitialized)
            {
                //When Bounds is assigned, it doesn't update location and size individually.
                //Need manually assign value here
                array1D.Bounds = _bounds;
            }
            else
            {
                // The first control's default bounds become the descriptor's bounds. Until then,
                // Location and Size report the 415x57 field default.
                _bounds = array1D.Bounds;
                _boundsInitialized = true;
            }

            // Only design-mode controls follow property edits. Run-time controls keep the values
            // copied above.
            if (isInDesignMode)
            {
                AddBindings(array1D);
            }

            return array1D;
        }

        #endregion

		#region ISpecificationChangeListener Members

		public void SpecificationChanged(DeviceApplications deviceApplications)
		{
			// If the new specification no longer has this parameter, the current descriptor is
			// kept.
			ParameterDescriptor descriptor = deviceApplications.ParameterDescriptor(_toolParameterName);

			if (descriptor != null)
			{
				Descriptor = descriptor;
			}
		}

		#endregion

		#region ISearchable Members

		public List<SearchResultItem> SearchText(string searchExpression, RegexOptions options, ISearchableParameterDocument parameterDocument)
		{
            List<SearchResultItem> results = new List<SearchResultItem>();

            // An invalid searchExpression makes Regex.IsMatch throw ArgumentException.
            if (Identifier != null && Regex.IsMatch(Identifier.ToString(), searchExpression, options))
            {
                results.Add(new SearchResultItem(false, Identifier.ToString()));
            }

            if (Units != null && Regex.IsMatch(Units.ToString(), searchExpression, options))
            {
                results.Add(new SearchResultItem(false, Units.ToString()));
            }

            return results;
		}

		#endregion

        #region Export to LVF

        /// <summary>
        /// Process adding this item's values to the formatter for export
        /// </summary>
        /// <param name="paramDoc">The source of the parameter data</param>
        /// <param name="hierarchicalName">The local design name of the parameter</param>
        /// <param name="formatter">The object responsible for assembling the parameter values in its format</param>
        /// <param name="cultureInfo">Culture information controlling how the parameter values should be expressed</param>
        public void Export(IParameterDocument paramDoc, ParameterName hierarchicalName, IExportFormatter formatter, System.Globalization.CultureInfo cultureInfo)
        {
            // A parameter that is absent from the document or read-restricted is left out of the
            // export.
            IArrayParameter array = paramDoc.GetArrayParameter(_toolParameterName.ParameterName);
            if (array != null && !array.IsReadRestricted && !array.IsReadRestricted)
            {
                // The clone keeps the caller's hierarchical name from gaining this item's
                // subordinate.
                ParameterName fileParameterName = hierarchicalName.Clone();

                // The identifier text becomes the last segment of the exported name.
                fileParameterName.AddSubordinate(Identifier.ToString());

                formatter.RenderArrayParameter(fileParameterName, array.FormattedValues(this.NumberFormat.ToString(), cultureInfo), Units.ToString());
            }
        }

        #endregion

        #region Event Bindings

        private void AddBindings(Array1D array1D)
        {
            array1D.Disposed += Array1D_Disposed;

            // Registering as an extender provider makes Units appear as a property of the bound
            // control.
            ExtenderProviderService.Singleton.AddExtenderProvider(this);

            // Dictionary.Add throws if the same control is bound twice. Each listed name must be a
            // property on both Array1D and this descriptor.
            _bindings.Add
            (
							array1D,
							new BindingCollection
							(
								this,
								array1D,
								new string[] { "Location", "Size", "ParameterName", "DeviceName", "Identifier", "NumberFormat",
                                                "UpdateContinuously", "HighlightColor"}
							)
            );
        }

        private void RemoveBindings(Array1D array1D)
        {
            array1D.Disposed -= Array1D_Disposed;

            // The indexer throws KeyNotFoundException for an unbound control. Disposed is only
            // hooked while bound, so the handler path always finds an entry.
            _bindings[array1D].Dispose();
            _bindings.Remove(array1D);

            // The extender provider is withdrawn only after the last bound control is gone.
            if (_bindings.Count == 0)
            {
                ExtenderProviderService.Singleton.RemoveExtenderProvider(this);
            }
        }

        private void Array1D_Disposed(object sender, EventArgs e)
        {
            RemoveBindings(sender as Array1D);
        }
        #endregion

        #region Units Property
        /// <summary>
        /// If the Units setter rejects the value, it throws before the control is touched, so the
        /// control never shows rejected units. Throws InvalidCastException for a control that is
        /// not an Array1D.
        /// </summary>
        public void SetUnits(Control array1D, LocalizedString value)
        {
            Units = value;
            ((Array1D)array1D).UnitsText = Units;
        }

        /// <summary>
        /// The control argument is ignored, because every control created from this descriptor
        /// shares its units.
        /// </summary>
        [Category("Appearance")]
        public LocalizedString GetUnits(Control array1D)
        {
            return Units;
        }
        #endregion

        #region Specify
		
		/// <summary>
		/// Renders this array's specification through the given renderer.
		/// </summary>
		/// <param name="formatter">The renderer receiving the specification</param>
		public override void Specify(IGraphRenderer formatter)
		{
            formatter.RenderArray1D
            (
            	_toolParameterName, Identifier,
            	this.NumberFormat,
            	Units,
            	UpdateContinuously,
            	HighlightColor.DrawingColor,
            	Location,
            	Size,
            	IsShared
            );
		}

		#endregion

        #region ILocalizable Members
        /// <summary>
        /// Adds all localization indices to the collection
        /// </summary>
        /// <param name="indices">Collection to which to add localization indices</param>
        public void AddLocalizationIndicesTo(ICollection<string> indices)
        {
            // Both strings are assumed non-null here, unlike in SearchText.
            indices.Add(Identifier.LocalizationIndex);
            indices.Add(Units.LocalizationIndex);
        }

        /// <summary>
        /// Assigns localization indices
        /// </summary>
        public void AssignLocalizationIndices()
        {
            // Each string is replaced through its setter, so Identifier raises PropertyChanged.
            // Units keeps its default text, so the SID check passes.
            Identifier = new LocalizedString(Identifier.DefaultText,
                LocalizationProvider.GetLocalizationIndex(_toolParameterName.ParameterName.AsArray, Identifier.DefaultText));
            Units = new LocalizedString(Units.DefaultText,
                LocalizationProvider.GetLocalizationIndex(_toolParameterName.ParameterName.AsArray, Units.DefaultText));
        }

        /// <summary>
        /// Clears all localization indices.
        /// </summary>
        public void ClearLocalizationIndices()
        {
            // Only the indices are dropped; the default text is kept.
            Identifier = new LocalizedString(Identifier.DefaultText);
            Units = new LocalizedString(Units.DefaultText);
        }

        #endregion

        #region IExtenderProvider Members

        /// <summary>
        /// Indicates whether this instance can provide extender properties to the specified object.
        /// </summary>
        /// <param name="extendee">The object to receive the extender properties.</param>
        /// <returns></returns>
        public bool CanExtend(object extendee)
        {
            // Only controls currently bound by this descriptor get the Units extender property.
            return extendee is Array1D && _bindings.ContainsKey(extendee as Control);
        }

        #endregion
    }
}
