/*
 * Describes a toggle button on a tool surface that is tied to one device parameter, holding its
 * bounds, true and false texts, colors and images, font size, reverse-logic flag and
 * continuous-update flag. CreateControl builds a ToggleButton from these values; in design mode it
 * also links the control and descriptor through a BindingCollection kept per control, which is
 * dropped when the control or the descriptor is disposed. Each property setter raises
 * PropertyChanged and then the base NotifyChanged, so bound controls and the owning graph both see
 * edits. GetObjectData writes named entries that the deserialization constructor reads back,
 * accepting older stored layouts and adjusting default colors once the whole document has been
 * read. The same state also feeds parameter export, text search, localization index handling and
 * graph rendering.
 */
namespace Obtanix.ToolKit.Tool
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;
    using ToolKit.ColorRepresentations;
    using ToolKit.Search;
    using ToolKit.ToolGraph;
    using Obtanix.DataAccess;
    using Obtanix.Localize;
    using Obtanix.Sid.Descriptors;
    using Obtanix.Utility;

    /// <summary>
    /// Only the fields under the Serialized region are written by GetObjectData; the
    /// control-to-binding map is rebuilt at run time and never stored.
    /// </summary>
    [Serializable]
    internal class ToggleButtonDescriptor : Node, IControlDescriptor, INotifyPropertyChanged, IExportable, ISpecificationChangeListener, IParameterAssociate, ISearchable, ILocalizable
    {
        #region Constructors

        /// <summary>
        /// Private constructor for deep copy
        /// </summary>
        private ToggleButtonDescriptor(ToggleButtonDescriptor descriptor)
        {
            // Field initializers still run before this body, so the clone briefly holds defaults
            // and gets its own empty binding map; the assignments below then overwrite every
            // serialized field.
            _bounds = descriptor._bounds;
            // The parameter name and both texts are built as new objects from the source, while
            // the images are plain reference assignments, so the clone and the source share the
            // same Image instances.
            _toolParameterName = new ToolParameterName(descriptor._toolParameterName);
            _updateContinuously = descriptor._updateContinuously;
            _fontSize = descriptor._fontSize;
            _reverseLogic = descriptor._reverseLogic;
            _trueText = new LocalizedString(descriptor._trueText);
            _falseText = new LocalizedString(descriptor._falseText);
            _trueTextColor = descriptor._trueTextColor;
            _falseTextColor = descriptor._falseTextColor;
            _trueButtonColor = descriptor._trueButtonColor;
            _falseButtonColor = descriptor._falseButtonColor;
            _trueImage = descriptor._trueImage;
            _falseImage = descriptor._falseImage;
        }

        /// <summary>
        /// Only the parameter name and the two texts are set here; bounds, font size and colors
        /// come from the field initializers.
        /// </summary>
        public ToggleButtonDescriptor(ToolParameterName toolParameterName)
        {
            // initial values
            _toolParameterName = toolParameterName;

            // Default true text is "True"
            _trueText = new LocalizedString("True");
            _falseText = new LocalizedString("False");
        }

        //Deserialization Constructor
        protected ToggleButtonDescriptor(SerializationInfo info, StreamingContext context) 
            : base(info, context) 
        {
            // A null context is treated throughout as the newest stored format.
            DocumentSerializationContext serializationContext = context.Context as DocumentSerializationContext;

            // The "_parameterName" entry may hold either a full ToolParameterName or a bare
            // ParameterName; the second case is wrapped with a null DeviceName.
            if (info.CanGetValue("_parameterName", typeof(ToolParameterName)))
            {
                _toolParameterName = (ToolParameterName)info.GetValue("_parameterName", typeof(ToolParameterName));
            }
            else
            {
                _toolParameterName =
                    new ToolParameterName((DeviceName)null, (ParameterName)info.GetValue("_parameterName", typeof(ParameterName)));
            }

            // Entry keys must match those written in GetObjectData, for example "Bounds" and
            // "FontSize" rather than the field names.
            _updateContinuously = info.GetBoolean("_updateContinuously");
            _bounds = (Rectangle)info.GetValue("Bounds", typeof(Rectangle));
            _fontSize = info.GetSingle("FontSize");
            _reverseLogic = info.GetBoolean("_reverseLogic");

            //Changed to be localizable in version 31
            //Nulls are possible if we are opening an empty tool
            if (serializationContext == null || serializationContext.Version > 30)
            {
                // With no context or a version above 30, the texts are stored as LocalizedString
                // objects; at 30 or below they are plain strings and are wrapped here without a
                // localization index.
                _trueText = (LocalizedString)info.GetValue("_trueButtonText", typeof(LocalizedString));
                _falseText = (LocalizedString)info.GetValue("_falseButtonText", typeof(LocalizedString));
            }
            else
            {
                _trueText = new LocalizedString(info.GetString("_trueButtonText"));
                _falseText = new LocalizedString(info.GetString("_falseButtonText"));
            }

            //Changed to use SerializableColor in version 43.
            if (serializationContext == null || serializationContext.Version >= 43)
            {
                // With no context or version 43 or above, colors are stored as SerializableColor;
                // below 43 they are stored as Color and wrapped.
                _trueTextColor = (SerializableColor)info.GetValue("_trueTextColor", typeof(SerializableColor));
                _trueButtonColor = (SerializableColor)info.GetValue("_trueButtonColor", typeof(SerializableColor));
                _falseTextColor = (SerializableColor)info.GetValue("_falseTextColor", typeof(SerializableColor));
                _falseButtonColor = (SerializableColor)info.GetValue("_falseButtonColor", typeof(SerializableColor));
            }
            else
            {
                Color color;

                // Text colors are wrapped exactly as read, whereas the two button colors below
                // swap an Empty value for SystemColors.Control before wrapping.
                color = (Color)info.GetValue("_trueTextColor", typeof(Color));
                _trueTextColor = new SerializableColor(color);

                color = (Color)info.GetValue("_trueButtonColor", typeof(Color));
                if (color == Color.Empty)
                {
                    color = SystemColors.Control; // Empty is invalid.
                }

                _trueButtonColor = new SerializableColor(color);

                color = (Color)info.GetValue("_falseTextColor", typeof(Color));
                _falseTextColor = new SerializableColor(color);

                color = (Color)info.GetValue("_falseButtonColor", typeof(Color));
                if (color == Color.Empty)
                {
                    color = SystemColors.Control; // Empty is invalid.
                }

                _falseButtonColor = new SerializableColor(color);
            }

            // The handler runs only after the whole document is read, because the color fix-up in
            // DeserializationFinished compares against RunButton defaults and must not be undone
            // by later deserialization steps.
            if (serializationContext != null)
            {
                // See comment below about color new default handling.
                serializationContext.DeserializationFinished += this.DeserializationFinished;
            }

            // Images go through the shared ImageRepository under "TrueImage" and "FalseImage", the
            // same keys SerializeImage uses in GetObjectData.
            _trueImage = ImageRepository.Singleton.DeserializeImage("TrueImage", info, context);
            _falseImage = ImageRepository.Singleton.DeserializeImage("FalseImage", info, context);
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Always writes the newest layout: texts as LocalizedString and colors as
        /// SerializableColor, so a saved and reloaded descriptor takes the first branch of each
        /// version check in the constructor.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            info.AddValue("_parameterName", _toolParameterName);
            info.AddValue("_updateContinuously", _updateContinuously);
            info.AddValue("_reverseLogic", _reverseLogic);
            info.AddValue("_trueButtonText", _trueText);
            info.AddValue("_trueTextColor", _trueTextColor);
            info.AddValue("_trueButtonColor", _trueButtonColor);
            info.AddValue("_falseButtonText", _falseText);
            info.AddValue("_falseTextColor", _falseTextColor);
            info.AddValue("_falseButtonColor", _falseButtonColor);
            info.AddValue("Bounds", _bounds);
            info.AddValue("FontSize", _fontSize);

            ImageRepository.Singleton.SerializeImage(_trueImage, "TrueImage", info, context);
            ImageRepository.Singleton.SerializeImage(_falseImage, "FalseImage", info, context);
        }

        /// <summary>
        /// Runs once per document, only when a context was present at load; outside the version
        /// range 43 to 45 it leaves the colors untouched.
        /// </summary>
        private void DeserializationFinished(DocumentSerializationContext context)
        {
            // Each color whose ARGB value equals a RunButton default is replaced by the default
            // object itself, so it is treated as the default rather than as a chosen color; for
            // example a stored true text color with the same ARGB as ForeColorDefault becomes
            // ForeColorDefault. Colors that differ keep their stored value.
            if (context.Version >= 43 && context.Version < 46)
            {
                // In version 43 or later, and still in version 45 or earlier.
                // The RunButton added a feature so that SerializableColor indicated the new default color 
                // which is justified by the addition of a display style (dark to support dark mode of OS).
                // This next if statement takes care of tools saved prior to version 46.
                if (_trueTextColor.ArgbValue == RunButton.ForeColorDefault.ArgbValue)
                {
                    _trueTextColor = RunButton.ForeColorDefault;
                }

                if (_trueButtonColor.ArgbValue == RunButton.BackColorDefault.ArgbValue)
                {
                    _trueButtonColor = RunButton.BackColorDefault;
                }

                if (_falseTextColor.ArgbValue == RunButton.ForeColorDefault.ArgbValue)
                {
                    _falseTextColor = RunButton.ForeColorDefault;
                }

                if (_falseButtonColor.ArgbValue == RunButton.BackColorDefault.ArgbValue)
                {
                    _falseButtonColor = RunButton.BackColorDefault;
                }
            }
        }

        /// <summary>
        /// Each binding is unhooked and disposed inside the loop, and the map is cleared only
        /// afterwards because removing entries while enumerating a Dictionary would throw.
        /// </summary>
        public override void Dispose()
        {
            foreach (KeyValuePair<Control, BindingCollection> keyValuePair in _bindings)
            {
                Control control = keyValuePair.Key;
                BindingCollection bindingCollection = keyValuePair.Value;

                control.Disposed -= this.ToggleButton_Disposed;
                bindingCollection.Dispose();
            }

            _bindings.Clear();
            base.Dispose();
        }

        #endregion Methods

        #region Properties

        public bool UpdateContinuously
        {
            get { return _updateContinuously; }
            set 
            {
                _updateContinuously = value;
                this.SignalPropertyChanged("UpdateContinuously");
            }
        }

        public bool ReverseLogic
        {
            get { return _reverseLogic; }
            set 
            {
                _reverseLogic = value;
                this.SignalPropertyChanged("ReverseLogic");
            }
        }

        public ParameterName ParameterName
        {
            get { return _toolParameterName.ParameterName; }
            set
            {
                // Setting the same name returns before any lookup, so no PropertyChanged or
                // NotifyChanged is raised.
                if (_toolParameterName.ParameterName.Equals(value))
                {
                    return;
                }

                // The candidate keeps the current DeviceName and is resolved through the
                // DeviceApplications service before anything is changed; if it does not resolve,
                // an ArgumentException is thrown and the stored name stays as it was.
                ToolParameterName newToolParameterName = new ToolParameterName(_toolParameterName.DeviceName, value); // test new value

                DeviceApplications deviceApplications = (DeviceApplications)this.GetService(typeof(DeviceApplications));
                ParameterDescriptor paramDesc = deviceApplications.ParameterDescriptor(newToolParameterName); // does it resolve?
                
                if (paramDesc == null)
                {
                    throw new ArgumentException("Invalid ParameterName");
                }

                // new value is ok.
                _toolParameterName.ParameterName = value;
                this.SignalPropertyChanged("ParameterName");
            }
        }

        public DeviceName DeviceName
        {
            get { return _toolParameterName.DeviceName; } 
            set 
            {
#pragma warning disable 0618
                _toolParameterName.DeviceName = value;
#pragma warning restore 0618
                this.SignalPropertyChanged("DeviceName");
            }
        }

        public LocalizedString TrueText
        {
            get { return _trueText; }
            set 
            {
                _trueText = value;
                this.SignalPropertyChanged("TrueText");
            }
        }

        public LocalizedString FalseText
        {
            get { return _falseText; }
            set
            {
                _falseText = value;
                this.SignalPropertyChanged("FalseText");
            }
        }

        public SerializableColor TrueTextColor
        {
            get { return _trueTextColor; }
            set
            {
                _trueTextColor = value;
                this.SignalPropertyChanged("TrueTextColor");
            }
        }

        public SerializableColor FalseTextColor
        {
            get { return _falseTextColor; }
            set
            {
                _falseTextColor = value;
                this.SignalPropertyChanged("FalseTextColor");
            }
        }

        public SerializableColor FalseButtonColor
        {
            get { return _falseButtonColor; }
            set
            {
                _falseButtonColor = value;
                this.SignalPropertyChanged("FalseButtonColor");
            }
        }

        public SerializableColor TrueButtonColor
        {
            get { return _trueButtonColor; }
            set
            {
                _trueButtonColor = value;
                this.SignalPropertyChanged("TrueButtonColor");
            }
        }

        public float FontSize
        {
            get { return _fontSize; }
            set
            {
                _fontSize = value;
                this.SignalPropertyChanged("FontSize");
            }
        }

        public Image TrueImage
        {
            get { return _trueImage; }
            set
            {
                _trueImage = value;
                this.SignalPropertyChanged("TrueImage");
            }
        }

        public Image FalseImage
        {
            get { return _falseImage; }
            set
            {
                _falseImage = value;
                this.SignalPropertyChanged("FalseImage");
            }
        }

        /// <summary>
        /// Location and Size each change only part of _bounds and raise their own property name,
        /// which matches the names registered in AddBindings.
        /// </summary>
        public Point Location
        {
            get { return _bounds.Location; }
            set
            {
                _bounds.Location = value;
                this.SignalPropertyChanged("Location");
            }
        }

        public Size Size
        {
            get { return _bounds.Size; }
            set
            {
                _bounds.Size = value;
                this.SignalPropertyChanged("Size");
            }
        }

        /// <summary>
        /// Every setter funnels through here: PropertyChanged lets bound controls follow the
        /// change, and NotifyChanged from the Node base reports it to the graph even when no
        /// handler is attached.
        /// </summary>
        private void SignalPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }

            NotifyChanged();
        }

        #endregion Properties

        #region IControlDescriptor Members

        /// <summary>
        /// Returns an unbound copy; any controls bound to this descriptor stay bound to it.
        /// </summary>
        public IControlDescriptor DeepCopy()                
        {
            return new ToggleButtonDescriptor(this);
        }

        /// <summary>
        /// When the control is bound to this descriptor, its binding moves to the clone: removed
        /// here first, then added on the clone, so the control ends up tracking only the copy. An
        /// unbound control leaves both descriptors without new bindings.
        /// </summary>
        public IControlDescriptor DeepCopy(Control control)
        {
            ToggleButtonDescriptor clone = new ToggleButtonDescriptor(this);

            if (_bindings.ContainsKey(control) == false)
            {
                return clone;
            }

            this.RemoveBindings(control as ToggleButton);
            clone.AddBindings(control as ToggleButton);

            return clone;
        }

        /// <summary>
        /// The Tag points back to this descriptor, and every stored value is copied onto the new
        /// control so it starts in the saved state.
        /// </summary>
        public Control CreateControl(bool isInDesignMode, IServiceProvider serviceProvider)
        {
            ToggleButton toggleButton = new ToggleButton();

            toggleButton.Tag = this;
            toggleButton.Bounds = _bounds;
            toggleButton.TrueText = _trueText;
            toggleButton.FalseText = _falseText;
            toggleButton.TrueTextColor = _trueTextColor;
            toggleButton.FalseTextColor = _falseTextColor;
            toggleButton.TrueButtonColor = _trueButtonColor;
            toggleButton.FalseButtonColor = _falseButtonColor;
            toggleButton.FontSize = _fontSize;
            toggleButton.DeviceName = _toolParameterName.DeviceName;
            toggleButton.ParameterName = _toolParameterName.ParameterName;
            toggleButton.TrueImage = _trueImage;
            toggleButton.FalseImage = _falseImage;
            toggleButton.ReverseLogic = _reverseLogic;
            toggleButton.UpdateContinuously = _updateContinuously;

            // Bindings are created only in design mode, so run-time controls do not follow later
            // descriptor edits and are not held in _bindings.
            if (isInDesignMode)
            {
                this.AddBindings(toggleButton);
            }

            return toggleButton;
        }

        /// <summary>
        /// Nothing is rendered when the parameter is absent from the document or read-restricted;
        /// otherwise the parameter's display name is added as a subordinate of hierarchicalName and
        /// its value string, formatted with cultureInfo, is rendered under it.
        /// </summary>
        public void Export(IParameterDocument paramDoc, ParameterName hierarchicalName, IExportFormatter formatter, CultureInfo cultureInfo)
        {
            IBasicParameter parameter = paramDoc.Parameter(_toolParameterName.ParameterName);

            // Don't render a report formatted object, if its missing from the param doc or it is read restricted
            if (parameter == null || parameter.IsReadRestricted)
            {
                return;
            }

            // Create a DG node with paramName of object+paramName
            hierarchicalName.AddSubordinate(_toolParameterName.ParameterName.DisplayName);

            // get string value of the basic parameter
            formatter.RenderBasicParameter(hierarchicalName,
                parameter.ValueAsString(null, cultureInfo));
        }

        #endregion IControlDescriptor Members

        #region Private Methods

        /// <summary>
        /// Registering on Disposed lets a disposed control remove its own entry; Dictionary.Add
        /// throws if the same control is added twice. The listed names must match the property
        /// names this class raises in SignalPropertyChanged.
        /// </summary>
        private void AddBindings(ToggleButton toggleButton)
        {
            toggleButton.Disposed += this.ToggleButton_Disposed;
            _bindings.Add(toggleButton, 
                new BindingCollection(
                    this, 
                    toggleButton, 
                    "Location",
                    "Size",
                    "ParameterName",
                    "DeviceName",
                    "TrueText",
                    "FalseText",
                    "TrueTextColor",
                    "FalseTextColor",
                    "TrueButtonColor",
                    "FalseButtonColor",
                    "FontSize",
                    "TrueImage",
                    "FalseImage",
                    "ReverseLogic",
                    "UpdateContinuously"));
        }

        /// <summary>
        /// Assumes the control is in the map, since the dictionary indexer throws
        /// KeyNotFoundException for a missing key; the event is unhooked before the collection is
        /// disposed and removed.
        /// </summary>
        private void RemoveBindings(ToggleButton toggleButton)
        {
            toggleButton.Disposed -= this.ToggleButton_Disposed;
            _bindings[toggleButton].Dispose();
            _bindings.Remove(toggleButton);
        }

        /// <summary>
        /// Fired by the control itself, so a control disposed before the descriptor cleans up its
        /// binding and no longer keeps this descriptor subscribed.
        /// </summary>
        private void ToggleButton_Disposed(object sender, EventArgs e)
        {
            this.RemoveBindings(sender as ToggleButton);
        }

        #endregion Private Methods

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Events

        #region ISpecificationChangeListener Members

        //Unused
        public void SpecificationChanged(DeviceApplications deviceApplications){}

        #endregion

        #region ISearchable Members

        /// <summary>
        /// Each non-null text is matched with the caller's regex options against its ToString
        /// value, and every match adds one result; for example the expression "^Tr" against the
        /// default texts "True" and "False" yields a single item.
        /// </summary>
        public List<SearchResultItem> SearchText(string searchExpression, RegexOptions options, ISearchableParameterDocument parameterDocument)
        {
            //Create a list of SearchResultItems to return
            List<SearchResultItem> searchResultItems = new List<SearchResultItem>();

            //Search true button text for a match
            if (this.TrueText != null && Regex.IsMatch(this.TrueText.ToString(), searchExpression, options))
            {
                searchResultItems.Add(new SearchResultItem(false, this.TrueText.ToString()));
            }

            //Search false button text for a match
            if (this.FalseText != null && Regex.IsMatch(this.FalseText.ToString(), searchExpression, options))
            {
                searchResultItems.Add(new SearchResultItem(false, this.FalseText.ToString()));
            }

            return searchResultItems;
        }

        #endregion ISearchable Members

        #region ILocalizable Members

        /// <summary>
        /// Both indices are added unconditionally, so a duplicate-rejecting collection would see
        /// the true index first and the false index second.
        /// </summary>
        public void AddLocalizationIndicesTo(ICollection<string> indices)
        {
            indices.Add(this.TrueText.LocalizationIndex);
            indices.Add(this.FalseText.LocalizationIndex);
        }

        /// <summary>
        /// Each text is rebuilt from its default text with an index taken from the parameter name
        /// array and that default text; assigning through the properties raises PropertyChanged and
        /// NotifyChanged for each of the two texts.
        /// </summary>
        public void AssignLocalizationIndices()
        {
            this.TrueText = 
                new LocalizedString(
                    this.TrueText.DefaultText, 
                    LocalizationProvider.GetLocalizationIndex(_toolParameterName.ParameterName.AsArray, this.TrueText.DefaultText));

            this.FalseText =
                new LocalizedString(
                    this.FalseText.DefaultText,
                    LocalizationProvider.GetLocalizationIndex(_toolParameterName.ParameterName.AsArray, this.FalseText.DefaultText));
        }

        /// <summary>
        /// Rebuilds both texts from their default text alone, dropping any index, again through the
        /// properties so change notifications fire.
        /// </summary>
        public void ClearLocalizationIndices()
        {
            this.TrueText = new LocalizedString(this.TrueText.DefaultText);
            this.FalseText = new LocalizedString(this.FalseText.DefaultText);
        }

        #endregion ILocalizable Members

        /// <summary>
        /// The renderer takes the false values before the true ones for texts, colors and images,
        /// so the argument order here must follow that signature; colors are passed as their
        /// DrawingColor.
        /// </summary>
        public override void Specify(IGraphRenderer formatter)
        {
            formatter.RenderToggleButton(
                this._toolParameterName,
                this.ReverseLogic,
                this.FalseText,
                this.TrueText,
                this.FalseTextColor.DrawingColor,
                this.TrueTextColor.DrawingColor,
                this.FalseButtonColor.DrawingColor,
                this.TrueButtonColor.DrawingColor,
                this.FalseImage,
                this.TrueImage,
                this.FontSize,
                this.UpdateContinuously,
                this.Location,
                this.Size,
                this.IsShared);
        }

        #region Data

        #region Serialized

        /// <summary>
        /// A 113 by 23 rectangle at the origin is used when the constructor does not set bounds.
        /// </summary>
        private Rectangle _bounds = new Rectangle(0, 0, 113, 23); // always has a default value
        private ToolParameterName _toolParameterName;             // always has a default value
        private bool _updateContinuously;                         // false default value
        private bool _reverseLogic;                               // false default value
        private LocalizedString _trueText;                        // default value "True"
        private LocalizedString _falseText;                       // default value "False"
        /// <summary>
        /// Same default as the standard Windows Forms font size in points; it applies to both
        /// states of the button.
        /// </summary>
        private float _fontSize = 8.25f;                          // default value "8.25pt"
        /// <summary>
        /// All four colors start as the RunButton default objects, which is what
        /// DeserializationFinished compares against for older documents.
        /// </summary>
        private SerializableColor _trueTextColor = RunButton.ForeColorDefault;
        private SerializableColor _falseTextColor = RunButton.ForeColorDefault;
        private SerializableColor _trueButtonColor = RunButton.BackColorDefault;
        private SerializableColor _falseButtonColor = RunButton.BackColorDefault;
        /// <summary>
        /// Either image may stay null when none is assigned or stored.
        /// </summary>
        private Image _trueImage;
        private Image _falseImage;
        #endregion

        /// <summary>
        /// The mapping from controls to control data binders.
        /// </summary>
        private readonly Dictionary<Control, BindingCollection> _bindings = new Dictionary<Control, BindingCollection>();

        #endregion Data
    }
}
