/*
 * Describes a function button placed on a tool: the tool parameter name of its function, its
 * localized text and confirmation message, colors, font size, image and bounds. It turns these
 * into a FunctionButton control. The serialization constructor and GetObjectData persist these
 * fields, reading older document versions through version checks on DocumentSerializationContext
 * plus a fix-up that runs once the document has loaded. In design mode each created control is
 * linked back to this descriptor through a BindingCollection held in _bindings. That entry is
 * dropped when the control is disposed, or moved when DeepCopy(control) hands the control to a
 * copy. Property setters raise PropertyChanged and call NotifyChanged.
 */
using System;
using System.Drawing;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing.Design;
using Obtanix.Sid.Descriptors;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Utility;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Describes a function button and its properties in a tool. 
    /// </summary>
    [Serializable]
    class FunctionButtonDescriptor : Node, IControlDescriptor, INotifyPropertyChanged, ISpecificationChangeListener, IParameterAssociate, IDeviceAssociate, ISearchable, ILocalizable
    {
        #region Field Declarations
        // for localization
        private LocalizedString _buttonText;
        private LocalizedFunctionConfirmationMessage _confirmationMessage;
        private ToolParameterName _toolFunctionName;
        private Image _image;
        /// <summary>
        /// Default size is 113x23 at the origin. Location and Size both edit parts of this one
        /// Rectangle.
        /// </summary>
        private Rectangle _bounds = new Rectangle(0, 0, 113, 23);
        /// <summary>
        /// 8.25 is also the value forced on documents older than version 22.
        /// </summary>
        private float _fontSize = 8.25f;
        /// <summary>
        /// The RunButton defaults for both colors also serve as the pre-22 fallback in the
        /// serialization constructor.
        /// </summary>
        private SerializableColor _buttonColor = RunButton.BackColorDefault;
        private SerializableColor _textColor = RunButton.ForeColorDefault;
        /// <summary>
        /// Holds one BindingCollection per design-mode control created here, keyed by that control.
        /// Adding the same control twice makes Dictionary.Add throw.
        /// </summary>
        private readonly Dictionary<Control, BindingCollection> _bindings = new Dictionary<Control, BindingCollection>();
        #endregion

        /// <summary>
        /// Copy constructor behind both DeepCopy overloads. The name, text and message get new
        /// instances through their own copy constructors. Colors, font size and bounds are
        /// assigned, and the copy shares the same Image object. _bindings starts empty, so the copy
        /// owns no controls.
        /// </summary>
        private FunctionButtonDescriptor(FunctionButtonDescriptor descriptor)
        {
            _bounds = descriptor._bounds;
            _buttonText = new LocalizedString(descriptor._buttonText);
            _confirmationMessage = new LocalizedFunctionConfirmationMessage(descriptor._confirmationMessage);
            _textColor = descriptor._textColor;
            _buttonColor = descriptor._buttonColor;
            _fontSize = descriptor._fontSize;
            _toolFunctionName = new ToolParameterName(descriptor._toolFunctionName);
            _image = descriptor._image;
        }

        #region Construction
        /// <summary>
        /// The constructor for creating a new FunctionButtonDescriptor in the designer.
        /// This must be called because it initializes the button text automatically.
        /// </summary>
        /// <param name="toolFunctionName">The tool parameter name for the function.</param>
        /// <param name="functionDescriptor">The function to be used to initialize the confirmation message.</param>
        public FunctionButtonDescriptor(ToolParameterName toolFunctionName, FunctionDescriptor functionDescriptor) 
        {
            this._toolFunctionName = toolFunctionName;
            this._buttonText = ApplicationProperties.Singleton.DefaultParameterIdentifier(toolFunctionName);
            this._confirmationMessage = new LocalizedFunctionConfirmationMessage(functionDescriptor);
        }

        /// <summary>
        /// The serialization constructor. Each version check below selects which keys and value
        /// types the stream is expected to hold.
        /// </summary>
        protected FunctionButtonDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // context.Context is null, or another type, when no document is being loaded. A null
            // context is treated as the newest format in the checks below.
            DocumentSerializationContext documentContext = context.Context as DocumentSerializationContext;

            // Older streams stored _functionName as a bare ParameterName. Those names get a
            // ToolParameterName with a null device name.
            if (info.CanGetValue("_functionName", typeof(ToolParameterName)))
            {
                this._toolFunctionName = (ToolParameterName)info.GetValue("_functionName", typeof(ToolParameterName)); 
            }
            else
            {
                this._toolFunctionName = new ToolParameterName(
                    deviceName: null, parameterName: (ParameterName)info.GetValue("_functionName", typeof(ParameterName)));
            }

            // Before version 22 the stream has no FontSize or Image entries, so the defaults are
            // set and _image stays null.
            if (documentContext != null && documentContext.Version < 22)
            {
                this._fontSize = 8.25f;
                this._textColor = RunButton.ForeColorDefault;
                this._buttonColor = RunButton.BackColorDefault;
            }
            else
            {
                this._fontSize = info.GetSingle("FontSize");
                this._image = ImageRepository.Singleton.DeserializeImage("Image", info, context);
            }

            // Version 43 and later, and streams with no document context, store SerializableColor.
            // Versions 22 to 42 stored System.Drawing.Color, which is wrapped here. Pre-22 streams
            // keep the defaults set above.
            if (documentContext == null || documentContext.Version >= 43)
            {
                this._textColor = (SerializableColor)info.GetValue("_textColor", typeof(SerializableColor));
                this._buttonColor = (SerializableColor)info.GetValue("_buttonColor", typeof(SerializableColor));
            }
            else if (documentContext != null && documentContext.Version >= 22)
            {
                var textColor = (Color)info.GetValue("_textColor", typeof(Color));
                this._textColor = new SerializableColor(textColor);

                var buttonColor = (Color)info.GetValue("_buttonColor", typeof(Color));
                // An empty stored button color becomes SystemColors.Control, so a 22–42 button
                // saved without a color gets the system control color.
                if (buttonColor == Color.Empty)
                {
                    buttonColor = SystemColors.Control;
                }

                this._buttonColor = new SerializableColor(buttonColor);
            }

            // Button text is stored three ways. Versions above 30 store a LocalizedString under
            // _buttonText. Versions below 22 store a plain string under ButtonText. Versions 22 to
            // 30 store a plain string under _buttonText. The later branches run only when the
            // context is non-null.
            if (documentContext == null || documentContext.Version > 30)
            {
                this._buttonText = (LocalizedString)info.GetValue("_buttonText", typeof(LocalizedString));
            }
            else if (documentContext.Version < 22)
            {
                this._buttonText = new LocalizedString(info.GetString("ButtonText"));
            }
            else
            {
                this._buttonText = new LocalizedString(info.GetString("_buttonText"));
            }

            // If the entry is absent, _confirmationMessage stays null.
            if (info.Exists("_confirmationMessage"))
            {
                this._confirmationMessage = (LocalizedFunctionConfirmationMessage)info.GetValue("_confirmationMessage", typeof(LocalizedFunctionConfirmationMessage));
            }

            // Subscribes to the context event so the color fix-up runs after the whole document
            // has loaded, not partway through.
            if (documentContext != null)
            {
                documentContext.DeserializationFinished += DeserializationFinished;
            }

            // Bounds are read the same way in every version.
            this._bounds = (Rectangle)info.GetValue("Bounds", typeof(Rectangle));
        }

        /// <summary>
        /// Always writes the newest layout: the ToolParameterName, the LocalizedString text and
        /// SerializableColor colors under the keys that the constructor's newest-format branches
        /// read back.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_functionName", this._toolFunctionName);
            info.AddValue("_buttonText", this._buttonText);
            info.AddValue("_confirmationMessage", this._confirmationMessage);
            info.AddValue("_textColor", this._textColor);
            info.AddValue("_buttonColor", this._buttonColor);
            info.AddValue("Bounds", this._bounds);
            info.AddValue("FontSize", this._fontSize);
            ImageRepository.Singleton.SerializeImage(this._image, "Image", info, context);
        }

        /// <summary>
        /// For documents from versions 43 to 45 only: a color whose ARGB equals a RunButton default
        /// is replaced by the default object itself. For example, a text color with
        /// ForeColorDefault's ARGB becomes ForeColorDefault.
        /// </summary>
        private void DeserializationFinished(DocumentSerializationContext context)
        {
            if (context.Version >= 43 && context.Version < 46)
            {
                if (this._textColor.ArgbValue == RunButton.ForeColorDefault.ArgbValue)
                {
                    this._textColor = RunButton.ForeColorDefault;
                }

                if (this._buttonColor.ArgbValue == RunButton.BackColorDefault.ArgbValue)
                {
                    this._buttonColor = RunButton.BackColorDefault;
                }
            }
        }
        #endregion

        #region Destruction
        /// <summary>
        /// Each Disposed handler is detached before its binding is disposed. Without this, a
        /// control disposed after Clear would reach RemoveBindings and fail on the missing key.
        /// </summary>
        public override void Dispose()
        {
            foreach (KeyValuePair<Control, BindingCollection> applicationBinding in this._bindings)
            {
                applicationBinding.Key.Disposed -= this.FunctionButton_Disposed;
                applicationBinding.Value.Dispose();
            }

            this._bindings.Clear();
            base.Dispose();   
        }
        #endregion

        #region Properties
        public ParameterName ParameterName
        {
            get
            {
                return this._toolFunctionName.ParameterName;
            }

            // An unchanged value returns before any lookup or notification. The candidate name
            // exists only for the DeviceApplications lookup: a name that doesn't resolve throws
            // ArgumentException. Otherwise the stored name is changed in place.
            set
            {
                if (this._toolFunctionName.ParameterName.Equals(value))
                {
                    return;
                }

                var newToolFunctionName = new ToolParameterName(this._toolFunctionName.DeviceName, value);
                var deviceApplications = (DeviceApplications)this.GetService(typeof(DeviceApplications));
                IFunctionDescriptor functionDescriptor = deviceApplications.FunctionDescriptor(newToolFunctionName);
                if (functionDescriptor == null)
                {
                    throw new ArgumentException("Invalid ParameterName");
                }

                this._toolFunctionName.ParameterName = value;
                this.SignalPropertyChanged("ParameterName");
            }
        }

        public DeviceName DeviceName
        {
            get
            {
                return this._toolFunctionName.DeviceName;
            }

            // Unlike ParameterName, this setter does no lookup and no equality check, so every
            // assignment raises a notification.
            set
            {
                this._toolFunctionName.DeviceName = value;
                this.SignalPropertyChanged("DeviceName");
            }
        }

        public LocalizedString ButtonText
        {
            get
            {
                return this._buttonText;
            }

            set
            {
                this._buttonText = value;
                this.SignalPropertyChanged("ButtonText");
            }
        }

        public LocalizedFunctionConfirmationMessage ConfirmationMessage
        {
            get
            {
                return this._confirmationMessage;
            }

            set
            {
                this._confirmationMessage = value;
                this.SignalPropertyChanged("ConfirmationMessage");
            }
        }

        public SerializableColor TextColor
        {
            get
            {
                return this._textColor;
            }

            set
            {
                this._textColor = value;
                this.SignalPropertyChanged("TextColor");
            }
        }

        public SerializableColor ButtonColor
        {
            get
            {
                return this._buttonColor;
            }

            set
            {
                this._buttonColor = value;
                this.SignalPropertyChanged("ButtonColor");
            }
        }

        public float FontSize
        {
            get
            {
                return this._fontSize;
            }

            set
            {
                this._fontSize = value;
                this.SignalPropertyChanged("FontSize");
            }
        }

        [Editor(typeof(ImagePropertyEditor), typeof(UITypeEditor))]
        public Image Image
        {
            get
            {
                return this._image;
            }

            set
            {
                this._image = value;
                this.SignalPropertyChanged("Image");
            }
        }

        /// <summary>
        /// Writes into the _bounds field itself, so only the location half of the rectangle
        /// changes. Size does the same for its half.
        /// </summary>
        public Point Location
        {
            get
            {
                return this._bounds.Location;
            }

            set
            {
                this._bounds.Location = value;
                this.SignalPropertyChanged("Location");
            }
        }

        public Size Size
        {
            get
            {
                return this._bounds.Size;
            }

            set
            {
                this._bounds.Size = value;
                this.SignalPropertyChanged("Size");
            }
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for listeners, then calls NotifyChanged on every change, even
        /// when no handler is attached.
        /// </summary>
        private void SignalPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }

            this.NotifyChanged();
        }

        #region IControlDescriptor Members
        public IControlDescriptor DeepCopy()
        {
            return new FunctionButtonDescriptor(this);
        }

        /// <summary>
        /// If the given control is bound to this descriptor, its binding moves: it is removed here
        /// and added on the copy, so later edits to that control reach the copy. An unbound control
        /// yields a plain copy.
        /// </summary>
        public IControlDescriptor DeepCopy(Control control)
        {
            FunctionButtonDescriptor functionButtonDescriptor = new FunctionButtonDescriptor(this);
            if (this._bindings.ContainsKey(control))
            {
                this.RemoveBindings(control as FunctionButton);
                functionButtonDescriptor.AddBindings(control as FunctionButton);
            }

            return functionButtonDescriptor;
        }

        /// <summary>
        /// Each control gets the current values, and its Tag points back to this descriptor. Only
        /// design-mode controls are added to _bindings, so a runtime control is not updated through
        /// them after creation.
        /// </summary>
        public Control CreateControl(bool isInDesignMode, IServiceProvider serviceProvider)
        {
            FunctionButton functionButton = new FunctionButton();
            functionButton.Tag = this;
            functionButton.Bounds = this._bounds;
            functionButton.ButtonText = this._buttonText;
            functionButton.TextColor = this._textColor;
            functionButton.ButtonColor = this._buttonColor;
            functionButton.FontSize = this._fontSize;
            functionButton.ParameterName = this._toolFunctionName.ParameterName;
            functionButton.DeviceName = this._toolFunctionName.DeviceName;
            functionButton.Image = this._image;
            functionButton.ConfirmationMessage = this._confirmationMessage;
            if (isInDesignMode)
            {
                this.AddBindings(functionButton);
            }

            return functionButton;
        }

        /// <summary>
        /// The listed names are the properties the BindingCollection links between this descriptor
        /// and the control. The Disposed handler removes the entry again.
        /// </summary>
        private void AddBindings(FunctionButton functionButton)
        {
            functionButton.Disposed += this.FunctionButton_Disposed;
            this._bindings.Add(functionButton, new BindingCollection(this, functionButton,
                "Location",
                "Size",
                "ParameterName",
                "DeviceName",
                "ButtonText",
                "TextColor",
                "ButtonColor",
                "FontSize",
                "Image",
                "ConfirmationMessage"));
        }

        /// <summary>
        /// The dictionary indexer throws if the control has no entry. Callers either check
        /// ContainsKey first or come from the Disposed handler that AddBindings attached.
        /// </summary>
        private void RemoveBindings(FunctionButton functionButton)
        {
            functionButton.Disposed -= this.FunctionButton_Disposed;
            this._bindings[functionButton].Dispose();
            this._bindings.Remove(functionButton);
        }

        /// <summary>
        /// Drops the entry of a disposed control, so _bindings no longer holds that control.
        /// </summary>
        private void FunctionButton_Disposed(object sender, EventArgs e)
        {
            this.RemoveBindings(sender as FunctionButton);
        }
        #endregion

        #region ISpecificationChangeListener Members
        /// <summary>
        /// Refreshes only when the stored name still resolves to a FunctionDescriptor. The updated
        /// message comes from LocalizedFunctionConfirmationMessage.Get and is pushed to every bound
        /// design-mode control.
        /// </summary>
        public void SpecificationChanged(DeviceApplications deviceApplications)
        {
            FunctionDescriptor functionDescriptor = deviceApplications.FunctionDescriptor(this._toolFunctionName) as FunctionDescriptor;
            if (functionDescriptor != null)
            {
                this._confirmationMessage = LocalizedFunctionConfirmationMessage.Get(this._confirmationMessage, functionDescriptor);
                foreach (FunctionButton functionButton in this._bindings.Keys)
                {
                    functionButton.ConfirmationMessage = _confirmationMessage;
                }
            }
        }
        #endregion

        #region Localizable Members

        /// <summary>
        /// Adds exactly two indices, one for the button text and one for the confirmation message.
        /// </summary>
        public void AddLocalizationIndicesTo(ICollection<string> indices)
        {
            indices.Add(this.ButtonText.LocalizationIndex);
            indices.Add(this.ConfirmationMessage.LocalizationIndex);
        }

        /// <summary>
        /// Replaces both values with new objects that carry indices from LocalizationProvider. The
        /// text is keyed by the parameter name array, and the message by its own Name. Assigning
        /// through the properties fires change notifications.
        /// </summary>
        public void AssignLocalizationIndices()
        {
            ButtonText = new LocalizedString(ButtonText.DefaultText, LocalizationProvider.GetLocalizationIndex(this._toolFunctionName.ParameterName.AsArray, this.ButtonText.DefaultText));
            ConfirmationMessage = new LocalizedFunctionConfirmationMessage(ConfirmationMessage, LocalizationProvider.GetLocalizationIndex(this.ConfirmationMessage.Name.AsArray, this.ConfirmationMessage.DefaultText));
        }

        /// <summary>
        /// Rebuilds both values without indices, keeping the default text. This also goes through
        /// the properties, so notifications fire.
        /// </summary>
        public void ClearLocalizationIndices()
        {
            ButtonText = new LocalizedString(ButtonText.DefaultText);
            ConfirmationMessage = new LocalizedFunctionConfirmationMessage(ConfirmationMessage);
        }

        #endregion

        #region ISearchable Members

        /// <summary>
        /// Searches only the button text; parameterDocument is not used. A match yields one item
        /// holding that text, and a null ButtonText yields an empty list. Regex.IsMatch throws
        /// ArgumentException for an invalid pattern.
        /// </summary>
        public List<SearchResultItem> SearchText(String searchExpression, RegexOptions options, ISearchableParameterDocument parameterDocument)
        {
            List<SearchResultItem> searchResults = new List<SearchResultItem>();

            if (this.ButtonText != null)
            {
                bool isMatch = Regex.IsMatch(this.ButtonText.ToString(), searchExpression, options);
                if (isMatch)
                {
                    searchResults.Add(new SearchResultItem(false, this.ButtonText.ToString()));
                }
            }

            return searchResults;
        }

        #endregion

        /// <summary>
        /// Passes all visual state, including IsShared from the base, to the renderer in a single
        /// call.
        /// </summary>
        public override void Specify(IGraphRenderer formatter)
        {
            formatter.RenderFunctionButton(_toolFunctionName, ButtonText, ButtonColor.DrawingColor, TextColor.DrawingColor, Image, FontSize, Location, Size, IsShared);
        }
    }
}
