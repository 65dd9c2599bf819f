/*
 * Stores the saved settings of a round gauge panel and turns them into live RoundGaugePanel
 * controls. The settings cover bounds, label, number format, parameter and device, range,
 * multiplier, units, colours, face fill, border and enumeration, and reference lines are kept as
 * child nodes. GetObjectData writes the settings, and the serialization constructor reads them
 * back, switching on the document version to read older key layouts. CreateControl copies the
 * fields onto a new panel. In design mode it also binds the panel through a BindingCollection and
 * records it in a dictionary, so enumeration and licence changes can be pushed to every bound
 * panel. Changing the parameter, or a specification change, swaps the parameter descriptor, which
 * refreshes the enumeration and may overwrite the units.
 */
#region Using Directives

using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Gradients;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;
using Obtanix.ToolKit.Licensing;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.Tool.ReferenceLine;
using Obtanix.ToolKit.Tool.Serialization;
using Obtanix.ToolKit.ToolGraph;

#endregion

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Exposes Units and Enumeration as extender properties on RoundGaugePanel controls. The
    /// matching GetUnits, SetUnits and GetEnumeration methods below serve them, and CanExtend
    /// limits them to panels bound to this descriptor.
    /// </summary>
    [ProvideProperty("Enumeration", typeof(RoundGaugePanel))]
    [ProvideProperty("Units", typeof(RoundGaugePanel))]
    [Serializable]
    internal class RoundGaugePanelDescriptor : Node, IControlDescriptor, INotifyPropertyChanged, ISpecificationChangeListener, IParameterAssociate,
        IDeviceAssociate, ISearchable, ILocalizable, IExtenderProvider
    {
        /// <summary>
        /// Default placement at the origin, 160 wide and 180 high. Location and Size read and write
        /// parts of this one rectangle.
        /// </summary>
        private Rectangle _bounds = new Rectangle(0, 0, 160, 180);
        private LocalizedString _identifier;
        private NumberFormat _numberFormat = new NumberFormat();
        private ToolParameterName _toolParameterName;
        /// <summary>
        /// Fallback range used by the public constructor when the parameter descriptor has no
        /// Minimum or Maximum.
        /// </summary>
        private const Single DefaultMinValue = 0;
        private const Single DefaultMaxValue = 100;
        private Single _minimumValue;
        private Single _maximumValue;
        /// <summary>
        /// Defaults to 1 and is passed unchanged to the renderer and to created panels.
        /// </summary>
        private Single _multiplier = 1;
        private LocalizedString _units = new LocalizedString(String.Empty);
        /// <summary>
        /// Set only through SetParameterDescriptor. While it has non-empty units, the Units setter
        /// rejects any other text.
        /// </summary>
        private ParameterDescriptor _parameterDescriptor = null;
        /// <summary>
        /// Replaced in SetEnumeration. Its Changed event is subscribed only while it is the current
        /// enumeration.
        /// </summary>
        private LocalizedEnumeration _enumeration = LocalizedEnumeration.NullLocalizedEnumeration;
        private SerializableColor _sweepColor = RoundGauge.SweepDefaultColor;
        private SerializableColor _needleColor = RoundGauge.NeedleDefaultColor;
        private SerializableColor _foregroundColor = RoundGauge.ForegroundDefaultColor;
        private SerializableGradient _faceFill = RoundGauge.GaugeFaceDefaultFill;
        private Boolean _showBorder = true;
        /// <summary>
        /// Taken from the service provider on the first CreateControl call and reused afterwards.
        /// Its authorization event stays hooked until Dispose.
        /// </summary>
        private ILicenseProvider _licenseProvider;
        /// <summary>
        /// Maps each design-mode panel to its bindings. A panel is removed when it is disposed,
        /// moved by DeepCopy(Control), or cleared by Dispose.
        /// </summary>
        private readonly Dictionary<Control, BindingCollection> _bindings = new Dictionary<Control, BindingCollection>();

        /// <summary>
        /// Copy constructor behind both DeepCopy overloads. Identifier, units and tool parameter
        /// name are rebuilt as new objects, so later in-place changes such as the ParameterName
        /// setter do not reach the source. Colours, gradient, number format, descriptor and
        /// enumeration are assigned by reference. The copy starts with no bindings and no licence
        /// provider.
        /// </summary>
        private RoundGaugePanelDescriptor(RoundGaugePanelDescriptor other)
        {
            _bounds = other._bounds;
            _identifier = new LocalizedString(other._identifier);
            _numberFormat = other._numberFormat;
            _toolParameterName = new ToolParameterName(other._toolParameterName);
            _minimumValue = other._minimumValue;
            _maximumValue = other._maximumValue;
            _multiplier = other._multiplier;
            _units = new LocalizedString(other._units);
            _sweepColor = other._sweepColor;
            _needleColor = other._needleColor;
            _foregroundColor = other._foregroundColor;
            _faceFill = other._faceFill;
            _showBorder = other._showBorder;
            _parameterDescriptor = other._parameterDescriptor;
            _enumeration = other._enumeration;

            // Each reference line is deep-copied, so editing a line in the copy leaves the
            // source's lines untouched.
            foreach (ReferenceLine.ReferenceLine line in other.ReferenceLines)
            {
                AddChild(line.DeepCopy());
            }
        }

        /// <summary>
        /// The parameter descriptor must not be null. SetParameterDescriptor and the range lines
        /// below dereference it.
        /// </summary>
        public RoundGaugePanelDescriptor(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor, IDescriptorProvider descriptorProvider)
        {
            _toolParameterName = toolParameterName;
            _identifier = ApplicationProperties.Singleton.DefaultParameterIdentifier(toolParameterName);
            // This runs before the range is read, so the descriptor is already stored. It also
            // derives the enumeration and, when the descriptor defines units, the units.
            SetParameterDescriptor(parameterDescriptor, descriptorProvider);
            // A descriptor limit wins over the default. For example, a descriptor with no Maximum
            // and a Minimum of -40 gives a range of -40 to 100.
            _maximumValue = _parameterDescriptor.Maximum == null ? DefaultMaxValue : _parameterDescriptor.Maximum.ConstantValue.AsFloat();
            _minimumValue = _parameterDescriptor.Minimum == null ? DefaultMinValue : _parameterDescriptor.Minimum.ConstantValue.AsFloat();
        }

        protected RoundGaugePanelDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // A null context, or one that is not a DocumentSerializationContext, counts as the
            // newest format in every version check below.
            DocumentSerializationContext documentSerializationContext = context.Context as DocumentSerializationContext;

            // Serialized data doesn't exist prior to v13.
            if (documentSerializationContext == null || documentSerializationContext.Version > 13)
            {
                NumberFormat = (NumberFormat) info.GetValue("_numberFormat", typeof (NumberFormat));
            }
            else
            {
                // Documents of version 13 or earlier hold a converter under "_format" instead of a
                // NumberFormat.
                Version13FormatClassConverter formatClassConverter = (Version13FormatClassConverter) info.GetValue("_format", typeof (Version13FormatClassConverter));

                // The number format must be assigned after deserialization because calculated values can't
                // be serialized.
                documentSerializationContext.DeserializationFinished += delegate { NumberFormat = formatClassConverter.NumberFormat; };
            }

            _bounds = (Rectangle) info.GetValue("Bounds", typeof (Rectangle));

            // Version 30 and earlier stored plain strings under control-style keys. They are
            // wrapped here in LocalizedString objects that carry only default text.
            if (documentSerializationContext == null || documentSerializationContext.Version > 30)
            {
                _identifier = (LocalizedString) info.GetValue("_identifier", typeof (LocalizedString));
                _units = (LocalizedString) info.GetValue("_units", typeof (LocalizedString));
            }
            else
            {
                _identifier = new LocalizedString(info.GetString("_identifierLabel.Text"));
                _units = new LocalizedString(info.GetString("_roundGauge.Units"));
            }

            // Newer data stores a ToolParameterName under this key. Otherwise the same key is read
            // as a bare ParameterName with a null device.
            if (info.CanGetValue("_roundGauge.ParameterName", typeof (ToolParameterName)))
            {
                _toolParameterName = (ToolParameterName) info.GetValue("_roundGauge.ParameterName", typeof (ToolParameterName));
            }
            else
            {
                _toolParameterName = new ToolParameterName((DeviceName) null, (ParameterName) info.GetValue("_roundGauge.ParameterName", typeof (ParameterName)));
            }
            _maximumValue = info.GetSingle("_roundGauge.MaximumValue");
            _minimumValue = info.GetSingle("_roundGauge.MinimumValue");
            _multiplier = info.GetSingle("_roundGauge.Multiplier");

            // Only documents older than version 29 store reference lines as flat indexed entries.
            // For example, a count of 2 reads "ReferenceLines[0].Type" and
            // "ReferenceLines[1].Type". For version 29 and later, and for a null context, no
            // reference-line entries are read here.
            if (documentSerializationContext != null && documentSerializationContext.Version < 29)
            {
                Int32 referenceLineCount = 0;

                // A missing count entry means zero lines are added.
                if (info.Exists("ReferenceLines.Count"))
                {
                    referenceLineCount = info.GetInt32("ReferenceLines.Count");
                }

                for (Int32 whichLine = 0; whichLine < referenceLineCount; ++whichLine)
                {
                    ReferenceLine.ReferenceLine line = new ReferenceLine.ReferenceLine();
                    line.Type = (ReferenceLine.ReferenceLine.ReferenceLineType) info.GetValue("ReferenceLines[" + whichLine + "].Type", typeof (ReferenceLine.ReferenceLine.ReferenceLineType));

                    // Constant lines keep only a value. Parameter lines keep a parameter, a device
                    // when one is known, and an update flag.
                    if (line.Type.Equals(ReferenceLine.ReferenceLine.ReferenceLineType.Constant))
                    {
                        line.ConstantValue = info.GetSingle("ReferenceLines[" + whichLine + "].Value");
                    }
                    else
                    {
                        // Before version 28 a whole ParameterDescriptor was stored, and only its
                        // Name is kept, with no device.
                        if (documentSerializationContext != null && documentSerializationContext.Version < 28)
                        {
                            ParameterDescriptor parameterDescriptor = (ParameterDescriptor) info.GetValue("ReferenceLines[" + whichLine + "].ParameterDescriptor", typeof (ParameterDescriptor));
                            line.ParameterName = parameterDescriptor.Name;
                        }
                        else
                        {
                            ToolParameterName toolParameterName = null;
                            if (info.CanGetValue("ReferenceLines[" + whichLine + "].ParameterName", typeof (ToolParameterName)))
                            {
                                toolParameterName = (ToolParameterName) info.GetValue("ReferenceLines[" + whichLine + "].ParameterName", typeof (ToolParameterName));
                            }
                            else
                            {
                                // When data is loaded from SID prior to version 28 the tool parameter name is null
                                // or when a null device is specified a ParameterName was serialized (notice
                                // the subtle difference in property name).
                                toolParameterName = new ToolParameterName((DeviceName) null,
                                    (ParameterName) info.GetValue("ReferenceLines[" + whichLine + "].ParameterName", typeof (ParameterName)));
                            }
                            // The device and parameter are copied only when a name was read.
                            if (toolParameterName != null)
                            {
                                line.ParameterName = toolParameterName.ParameterName;
                                line.DeviceName = toolParameterName.DeviceName;
                            }
                        }
                        line.UpdateContinuously = info.GetBoolean("ReferenceLines[" + whichLine + "].UpdateContinuously");
                    }
                    // The stored System.Drawing.Color is converted through its ARGB value. For
                    // example, opaque red gives ToArgb() = -65536, which becomes 0xFFFF0000 as
                    // UInt32.
                    Color referenceLineColor = (Color) info.GetValue("ReferenceLines[" + whichLine + "].ThresholdColor", typeof (Color));
                    line.ReferenceLineColor = new SerializableColor((UInt32) referenceLineColor.ToArgb());

                    AddChild(line);
                }
            }

            // LocalizedEnumeration serialized starting in v36
            if (documentSerializationContext == null || documentSerializationContext.Version >= 36)
            {
                _enumeration = (LocalizedEnumeration)info.GetValue("_enumeration", typeof(LocalizedEnumeration));
            }
            else
            {
                _enumeration = LocalizedEnumeration.NullLocalizedEnumeration;
            }

            // From version 43 the four appearance values and the border flag are stored as
            // serializable types. The foreground key is spelled "ForegrondColor", and it must stay
            // identical to the key written in GetObjectData.
            if (documentSerializationContext == null || documentSerializationContext.Version >= 43)
            {
                _faceFill = (SerializableGradient) info.GetValue("_roundGauge.FaceFill", typeof (SerializableGradient));
                _needleColor = (SerializableColor) info.GetValue("_roundGauge.NeedleColor", typeof (SerializableColor));
                _sweepColor = (SerializableColor) info.GetValue("_roundGauge.SweepColor", typeof (SerializableColor));
                _foregroundColor = (SerializableColor) info.GetValue("_roundGauge.ForegrondColor", typeof (SerializableColor));
                _showBorder = info.GetBoolean("_showBorder");
            }
            else
            {
                // Older documents hold only needle and sweep colours, as System.Drawing.Color
                // values. Foreground, face fill and border keep their field defaults.
                Color needleColor = (Color) info.GetValue("_roundGauge.NeedleColor", typeof (Color));
                _needleColor = new SerializableColor((UInt32) needleColor.ToArgb());
                Color sweepColor = (Color) info.GetValue("_roundGauge.SweepColor", typeof (Color));
                _sweepColor = new SerializableColor((UInt32) sweepColor.ToArgb());
            }
        }

        /// <summary>
        /// Always writes the newest layout, so every version branch in the deserialization
        /// constructor takes its first path when a document written here is read back with a
        /// current version. Reference lines are not written under keys here.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            info.AddValue("_identifier", _identifier);
            info.AddValue("Bounds", _bounds);
            info.AddValue("_numberFormat", _numberFormat);
            info.AddValue("_roundGauge.ParameterName", _toolParameterName);
            info.AddValue("_roundGauge.MaximumValue", _maximumValue);
            info.AddValue("_roundGauge.MinimumValue", _minimumValue);
            info.AddValue("_roundGauge.Multiplier", _multiplier);
            info.AddValue("_units", _units);

            info.AddValue("_roundGauge.SweepColor", _sweepColor);
            info.AddValue("_roundGauge.NeedleColor", _needleColor);
            info.AddValue("_roundGauge.ForegrondColor", _foregroundColor);
            info.AddValue("_roundGauge.FaceFill", _faceFill);
            info.AddValue("_showBorder", _showBorder);
            info.AddValue("_enumeration", _enumeration);
        }

        public override void Dispose()
        {
            // Each bound panel's Disposed handler is detached before its bindings are disposed, so
            // a panel disposed later does not call back into this descriptor.
            foreach (var pair in _bindings)
            {
                pair.Key.Disposed -= RoundGaugePanel_Disposed;
                pair.Value.Dispose();
            }
            _bindings.Clear();

            UnsubscribeEnumerationChanged();

            if (_licenseProvider != null)
            {
                _licenseProvider.LicenseAuthorizationChanged -= SetAdvancedProperties;
            }

            base.Dispose();
        }

        #region Base Class (Node) Overrides

        /// <summary>
        /// Passes range, format, units, needle and sweep colours, and placement to the renderer.
        /// Foreground colour, face fill, border, enumeration and reference lines are not passed.
        /// </summary>
        public override void Specify(IGraphRenderer formatter)
        {
            formatter.RenderRoundGauge(_toolParameterName, Identifier, MinimumValue, MaximumValue, Multiplier,
                                       NumberFormat, Units, NeedleColor.DrawingColor, SweepColor.DrawingColor, Location, Size, IsShared);
        }

        #endregion

        #region Properties - ParameterPlacement

        public LocalizedString Identifier
        {
            get { return _identifier; }
            set
            {
                _identifier = value;

                // SignalPropertyChanged raises PropertyChanged and also calls NotifyChanged. Most
                // setters below rely on it.
                SignalPropertyChanged("Identifier");
            }
        }

        public Point Location
        {
            get { return _bounds.Location; }
            set
            {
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

        public NumberFormat NumberFormat
        {
            get { return _numberFormat; }
            set
            {
                _numberFormat = value;
                SignalPropertyChanged("NumberFormat");
            }
        }

        /// <summary>
        /// The setter resolves the new name on the current device and throws ArgumentException if
        /// DeviceApplications has no descriptor for it.
        /// </summary>
        public ParameterName ParameterName
        {
            get { return _toolParameterName.ParameterName; }
            set
            {
                // Assigning the current name does nothing and raises no event.
                if (_toolParameterName.ParameterName.Equals(value))
                {
                    return;
                }

                ToolParameterName toolParameterName = new ToolParameterName(_toolParameterName.DeviceName, value);
                // The lookup uses the DeviceApplications service from this node's GetService.
                DeviceApplications deviceApplications = (DeviceApplications)GetService(typeof(DeviceApplications));
                ParameterDescriptor parameterDescriptor = deviceApplications.ParameterDescriptor(toolParameterName);

                if (parameterDescriptor == null)
                {
                    throw new ArgumentException("Invalid ParameterName");
                }

                // The descriptor is swapped before the name is stored. A failed lookup above
                // therefore leaves both unchanged. This call can also replace the enumeration and
                // the units.
                SetParameterDescriptor(parameterDescriptor, deviceApplications);
                // Mutates the existing ToolParameterName object in place instead of replacing it.
                _toolParameterName.ParameterName = value;
                SignalPropertyChanged("ParameterName");
            }
        }

        public DeviceName DeviceName
        {
            get { return _toolParameterName.DeviceName; }
            set
            {
                // Only the device is changed. The parameter descriptor, enumeration and units are
                // not looked up again.
                _toolParameterName.DeviceName = value;
                SignalPropertyChanged("DeviceName");
            }
        }

        public Single MinimumValue
        {
            get { return _minimumValue; }
            set
            {
                _minimumValue = value;
                SignalPropertyChanged("MinimumValue");
            }
        }

        public Single MaximumValue
        {
            get { return _maximumValue; }
            set
            {
                _maximumValue = value;
                SignalPropertyChanged("MaximumValue");
            }
        }

        public Single Multiplier
        {
            get { return _multiplier; }
            set
            {
                _multiplier = value;
                SignalPropertyChanged("Multiplier");
            }
        }

        public LocalizedString Units
        {
            get { return _units; }
            // The setter is private and is reached through SetParameterDescriptor, SetUnits and
            // the localization methods. It calls NotifyChanged but raises no PropertyChanged.
            private set
            {
                // Don't allow changing the units if they're defined in the SID.
                if (_parameterDescriptor != null && !String.IsNullOrEmpty(_parameterDescriptor.Units) &&
                    !(value.DefaultText.Equals(_parameterDescriptor.Units)))
                {
                    throw new ArgumentException(String.Format("The units for {0} are assigned in the SID and cannot be changed.", _parameterDescriptor.Name.DisplayName));
                }

                _units = value;
                NotifyChanged();
            }
        }

        public SerializableColor SweepColor
        {
            get { return _sweepColor; }
            set
            {
                _sweepColor = value;
                SignalPropertyChanged("SweepColor");
            }
        }

        public SerializableColor NeedleColor
        {
            get { return _needleColor; }
            set
            {
                _needleColor = value;
                SignalPropertyChanged("NeedleColor");
            }
        }

        public SerializableColor ForegroundColor
        {
            get { return _foregroundColor; }
            
            set
            {
                _foregroundColor = value;
                SignalPropertyChanged("ForegroundColor");
            }
        }

        public SerializableGradient FaceFill
        {
            get { return _faceFill; }

            set
            {
                _faceFill = value;
                SignalPropertyChanged("FaceFill");
            }
        }

        public bool ShowBorder
        {
            get { return _showBorder; }
            
            set
            {
                _showBorder = value;
                SignalPropertyChanged("ShowBorder");
            }
        }

        public ReferenceLineCollection ReferenceLines
        {
            // Each call builds a new collection. Its items are the same ReferenceLine objects held
            // as children. The foreach casts every child, so a child of another type throws
            // InvalidCastException.
            get
            {
                // Create a strongly typed collection with a reference (i.e. not copies)
                // to the reference lines.
                ReferenceLineCollection collection = new ReferenceLineCollection();

                foreach (ReferenceLine.ReferenceLine referenceLine in Children)
                {
                    collection.Add(referenceLine);
                }

                return collection;
            }
            set
            {
                // Replaces all children, not just reference lines, before adding the given lines.
                Children.Clear();

                foreach (ReferenceLine.ReferenceLine referenceLine in value)
                {
                    AddChild(referenceLine);
                }

                SignalPropertyChanged("ReferenceLines");
            }
        }

        #endregion

        private void SignalPropertyChanged(string propertyName)
        {
            // PropertyChanged has no subscribers until something attaches.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }

            NotifyChanged();
        }

        #region IControlDescriptor Members

        public IControlDescriptor DeepCopy()
        {
            return new RoundGaugePanelDescriptor(this);
        }

        /// <summary>
        /// Besides copying, this moves the given control's bindings from this descriptor to the
        /// copy. Afterwards, CanExtend and licence resets for that control go to the copy.
        /// </summary>
        public IControlDescriptor DeepCopy(Control control)
        {
            RoundGaugePanelDescriptor roundGaugeDescriptor = new RoundGaugePanelDescriptor(this);

            // If the control is bound to this descriptor, move its bindings
            // to the new descriptor.
            if (_bindings.ContainsKey(control))
            {
                // Removal happens first, because the control's Disposed handler must point at only
                // one descriptor.
                RemoveBindings(control as RoundGaugePanel);
                roundGaugeDescriptor.AddBindings(control as RoundGaugePanel);
            }

            return roundGaugeDescriptor;
        }

        /// <summary>
        /// Builds a panel from the current fields and sets Tag back to this descriptor.
        /// ReferenceLines hands the panel the same line objects as the children.
        /// </summary>
        public Control CreateControl(Boolean isInDesignMode, IServiceProvider serviceProvider)
        {
            RoundGaugePanel roundGaugePanel = new RoundGaugePanel();
            roundGaugePanel.Tag = this;
            roundGaugePanel.Bounds = _bounds;
            roundGaugePanel.Identifier = _identifier;
            roundGaugePanel.NumberFormat = _numberFormat;
            roundGaugePanel.ParameterName = _toolParameterName.ParameterName;
            roundGaugePanel.DeviceName = _toolParameterName.DeviceName;
            roundGaugePanel.MinimumValue = _minimumValue;
            roundGaugePanel.MaximumValue = _maximumValue;
            roundGaugePanel.Multiplier = _multiplier;
            roundGaugePanel.UnitsText = _units;
            roundGaugePanel.SweepColor = _sweepColor;
            roundGaugePanel.NeedleColor = _needleColor;
            roundGaugePanel.ForegroundColor = _foregroundColor;
            roundGaugePanel.FaceFill = _faceFill;
            roundGaugePanel.ShowBorder = _showBorder;
            roundGaugePanel.ReferenceLines = ReferenceLines;
            roundGaugePanel.SetEnumeration(_enumeration);

            // Use the very first license provider available.
            if (_licenseProvider == null)
            {
                _licenseProvider = (ILicenseProvider) serviceProvider.GetService(typeof (ILicenseProvider));
                _licenseProvider.LicenseAuthorizationChanged += SetAdvancedProperties;
            }

            // Only design-mode panels are bound. Run-time panels are not tracked, so enumeration
            // and licence updates do not reach them.
            if (isInDesignMode)
            {
                AddBindings(roundGaugePanel);
            }

            return roundGaugePanel;
        }

        /// <summary>
        /// Runs on each licence authorization change. It resets every bound panel's foreground,
        /// face fill and border to the gauge defaults. The descriptor's own fields are left
        /// unchanged, so the next CreateControl copies the stored values again.
        /// </summary>
        private void SetAdvancedProperties()
        {
            foreach (RoundGaugePanel roundGaugePanel in _bindings.Keys)
            {
                // Reset the gauge appearance to the defaults.
                roundGaugePanel.ForegroundColor = RoundGauge.ForegroundDefaultColor;
                roundGaugePanel.FaceFill = RoundGauge.GaugeFaceDefaultFill;
                roundGaugePanel.ShowBorder = true;
            }
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException if the same panel is bound twice. The extender
        /// provider is registered on every call.
        /// </summary>
        private void AddBindings(RoundGaugePanel roundGaugePanel)
        {
            // The control will disable the extender provider upon dispose.
            roundGaugePanel.Disposed  += RoundGaugePanel_Disposed;
            ExtenderProviderService.Singleton.AddExtenderProvider(this);
            // The names listed are the properties synchronized by the binding. Units and
            // Enumeration are absent, because they are served through the extender methods
            // instead.
            _bindings.Add(roundGaugePanel, new BindingCollection(this, roundGaugePanel, new string[]
                {
                    "Identifier", "Location", "Size", "NumberFormat", "ParameterName", "DeviceName", "MinimumValue",
                    "MaximumValue", "Multiplier", "SweepColor", "NeedleColor", "ForegroundColor", "FaceFill",
                    "ShowBorder", "ReferenceLines"
                }));
        }

        /// <summary>
        /// The panel must be bound, otherwise the indexer below throws KeyNotFoundException.
        /// </summary>
        private void RemoveBindings(RoundGaugePanel roundGaugePanel)
        {
            roundGaugePanel.Disposed -= RoundGaugePanel_Disposed;
            // Clean up any binding.
            _bindings[roundGaugePanel].Dispose();
            _bindings.Remove(roundGaugePanel);
        }

        /// <summary>
        /// Unregisters the extender provider only when the last bound panel goes away. For example,
        /// with two bound panels, disposing one leaves it registered.
        /// </summary>
        private void RoundGaugePanel_Disposed(object sender, EventArgs e)
        {
            RemoveBindings(sender as RoundGaugePanel);
            if (_bindings.Count == 0)
            {
                ExtenderProviderService.Singleton.RemoveExtenderProvider(this);
            }
        }

        #endregion

        /// <summary>
        /// The unsubscribe, replace and subscribe order matters. The handler moves from the old
        /// enumeration to the new one, and if the same instance comes back it is not attached
        /// twice.
        /// </summary>
        private void SetParameterDescriptor(ParameterDescriptor descriptor, IDescriptorProvider descriptorProvider)
        {
            _parameterDescriptor = descriptor;
            
            UnsubscribeEnumerationChanged();
            SetEnumeration(descriptorProvider);
            SubscribeEnumerationChanged();

            // Pushes the new enumeration to every design-mode panel bound to this descriptor.
            foreach (RoundGaugePanel roundGaugePanel in _bindings.Keys)
            {
                roundGaugePanel.SetEnumeration(_enumeration);
            }

            // The units may be unused in a display descriptor, so don't fail if we don't
            // get parameter specific units.
            if (!String.IsNullOrEmpty(_parameterDescriptor.Units))
            {
                Units = new LocalizedString(_parameterDescriptor.Units);
            }
        }

        /// <summary>
        /// Requires _parameterDescriptor to be set. An expression parameter uses the descriptor of
        /// the expression's parameter on the same device, falling back to its own descriptor when
        /// that lookup returns null.
        /// </summary>
        private void SetEnumeration(IDescriptorProvider descriptorProvider)
        {
            ParameterDescriptor parameterDescriptor = _parameterDescriptor;
            ExpressionDescriptor expression = _parameterDescriptor.ExpressionDescriptor;

            // If the parameter is an expression, use the expression based parameter descriptor.
            if (expression != null)
            {
                ToolParameterName toolParameterName = new ToolParameterName(_toolParameterName.DeviceName, expression.ParameterName);
                ParameterDescriptor descriptor = descriptorProvider.ParameterDescriptor(toolParameterName);

                if (descriptor != null)
                {
                    parameterDescriptor = descriptor;
                }
            }

            // The current enumeration is passed to LocalizedEnumeration.Get together with the
            // chosen descriptor, and the returned object becomes the new current enumeration.
            _enumeration = LocalizedEnumeration.Get(_enumeration, parameterDescriptor);
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region ISpecificationChangeListener Members

        /// <summary>
        /// When the new specification has no descriptor for this tool parameter, the existing
        /// descriptor, enumeration and units are kept.
        /// </summary>
        public void SpecificationChanged(DeviceApplications deviceApplications)
        {
            ParameterDescriptor parameterDescriptor = deviceApplications.ParameterDescriptor(_toolParameterName);

            if (parameterDescriptor != null)
            {
                SetParameterDescriptor(parameterDescriptor, deviceApplications);
            }
        }

        #endregion

        #region ISearchable Members

        /// <summary>
        /// Tests the identifier and the units text against the pattern, so at most two items are
        /// returned. An invalid pattern makes Regex.IsMatch throw ArgumentException.
        /// </summary>
        public List<SearchResultItem> SearchText(string searchExpression, RegexOptions options, ISearchableParameterDocument parameterDocument)
        {
            List<SearchResultItem> searchResults = new List<SearchResultItem>();

            if (Identifier != null && Regex.IsMatch(Identifier.ToString(), searchExpression, options))
            {
                searchResults.Add(new SearchResultItem(false, Identifier.ToString()));
            }

            if (Units != null && Regex.IsMatch(Units.ToString(), searchExpression, options))
            {
                searchResults.Add(new SearchResultItem(false, Units.ToString()));
            }

            return searchResults;
        }

        #endregion ISearchable Members

        #region ILocalizable Members

        /// <summary>
        /// Adds the identifier's index, then the units' index, then the enumeration's own indices.
        /// </summary>
        public void AddLocalizationIndicesTo(ICollection<string> indices)
        {
            indices.Add(Identifier.LocalizationIndex);
            indices.Add(Units.LocalizationIndex);
            _enumeration.AddLocalizationIndicesTo(indices);
        }

        public void AssignLocalizationIndices()
        {
            // Each index comes from the parameter name and that string's default text. Assigning
            // through the properties raises the usual change notifications.
            Identifier = new LocalizedString(Identifier.DefaultText, LocalizationProvider.GetLocalizationIndex(_toolParameterName.ParameterName.AsArray, Identifier.DefaultText));
            Units = new LocalizedString(Units.DefaultText, LocalizationProvider.GetLocalizationIndex(_toolParameterName.ParameterName.AsArray, Units.DefaultText));
            _enumeration.AssignLocalizationIndices();
        }

        public void ClearLocalizationIndices()
        {
            // Rebuilds both strings from their default text alone, then clears the enumeration's
            // indices too.
            Identifier = new LocalizedString(_identifier.DefaultText);
            Units    = new LocalizedString(Units.DefaultText);
            _enumeration.ClearLocalizationIndicies();
        }

        #endregion ILocalizable Members

        #region IExtenderProvider Members

        /// <summary>
        /// Only panels currently in _bindings are extended, so the Units and Enumeration extender
        /// properties appear for design-mode panels bound to this descriptor.
        /// </summary>
        public bool CanExtend(object extendee)
        {
            return extendee is RoundGaugePanel && _bindings.ContainsKey(extendee as Control);
        }

        /// <summary>
        /// Goes through the Units setter, which can throw when the descriptor defines other units.
        /// It then copies the accepted value to that panel. A control that is not a RoundGaugePanel
        /// causes a NullReferenceException here.
        /// </summary>
        public void SetUnits(Control roundGaugePanel, LocalizedString value)
        {
            Units = value;
            (roundGaugePanel as RoundGaugePanel).UnitsText = Units;
        }

        /// <summary>
        /// The control argument is ignored: every bound panel reports the descriptor's single Units
        /// value.
        /// </summary>
        [Category("Appearance")]
        [Description("Engineering units for the parameter.")]
        public LocalizedString GetUnits(Control roundGaugePanel)
        {
            return Units;
        }

        /// <summary>
        /// Like GetUnits, this returns the descriptor's one enumeration whichever control is asked.
        /// </summary>
        [Category("Appearance")]
        [Description("Localization indices for the enumeration.")]
        public LocalizedEnumeration GetEnumeration(Control roundGaugePanel)
        {
            return _enumeration;
        }

        /// <summary>
        /// Pushes the current _enumeration, not the sender, to each bound panel, then marks the
        /// node changed.
        /// </summary>
        private void EnumerationChanged(LocalizedEnumeration sender)
        {
            foreach (RoundGaugePanel roundGaugePanel in _bindings.Keys)
            {
                roundGaugePanel.SetEnumeration(_enumeration);
            }

            NotifyChanged();
        }

        /// <summary>
        /// The null guard covers an enumeration that was never assigned. The field normally holds
        /// the null enumeration object instead.
        /// </summary>
        private void SubscribeEnumerationChanged()
        {
            if (_enumeration != null)
            {
                _enumeration.Changed += EnumerationChanged;
            }
        }

        /// <summary>
        /// Removing a handler that was never added has no effect, so Dispose and
        /// SetParameterDescriptor can call this unconditionally.
        /// </summary>
        private void UnsubscribeEnumerationChanged()
        {
            if (_enumeration != null)
            {
                _enumeration.Changed -= EnumerationChanged;
            }
        }

        #endregion
    }
}
