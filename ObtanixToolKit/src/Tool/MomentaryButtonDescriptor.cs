/*
 * Describes a momentary button as stored in a tool document and creates MomentaryButton controls
 * from it. Every property setter raises PropertyChanged and then Node's NotifyChanged through
 * SignalPropertyChanged. Controls created in design mode are tied to the descriptor by a
 * BindingCollection per control, kept in _bindings and dropped when the control or the descriptor
 * is disposed. Serialization writes the current formats, while the deserialization constructor
 * also reads older document versions and registers a fixup that runs once the whole document is
 * loaded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool
{
    [Serializable]
    internal class MomentaryButtonDescriptor : Node, IControlDescriptor, INotifyPropertyChanged, ISpecificationChangeListener, IParameterAssociate, ISearchable, ILocalizable
    {
        private Rectangle _bounds;
        private LocalizedString _buttonText;
        /// <summary>
        /// These defaults apply only to instances made by the public constructor; the copy and
        /// deserialization constructors overwrite both.
        /// </summary>
        private SerializableColor _textColor = RunButton.ForeColorDefault;
        private SerializableColor _buttonColor = RunButton.BackColorDefault;
        private float _fontSize = 8.25F;
        private ToolParameterName _toolFunctionName;
        private Image _image;

        [field:NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Maps each control bound in design mode to its binding collection. GetObjectData does not
        /// write it, so a deserialized descriptor starts with no bindings.
        /// </summary>
        private readonly Dictionary<Control, BindingCollection> _bindings =
            new Dictionary<Control, BindingCollection>();

        /// <summary>
        /// The tool function name and button text are copied into new objects. ParameterName and
        /// DeviceName change _toolFunctionName in place, so setting them on the copy leaves the
        /// original unaffected. The image and colours are assigned as they are, and no bindings are
        /// carried over.
        /// </summary>
        private MomentaryButtonDescriptor(MomentaryButtonDescriptor descriptor)
        {
            _bounds = descriptor._bounds;
            _buttonText = new LocalizedString(descriptor._buttonText);
            _textColor = descriptor._textColor;
            _buttonColor = descriptor._buttonColor;
            _fontSize = descriptor._fontSize;
            _toolFunctionName = new ToolParameterName(descriptor._toolFunctionName);
            _image = descriptor._image;
        }

        public MomentaryButtonDescriptor(ToolParameterName toolFunctionName)
        {
            _toolFunctionName = toolFunctionName;
            _buttonText = ApplicationProperties.Singleton.DefaultParameterIdentifier(toolFunctionName);
        }

        protected MomentaryButtonDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            DocumentSerializationContext toolSerializationContext = context.Context as DocumentSerializationContext;
            // If the value under this key can be read as a ToolParameterName, it is used directly;
            // otherwise the key is read as a bare ParameterName and given a null device name.
            if (info.CanGetValue("_functionName", typeof(ToolParameterName)))
            {
                _toolFunctionName = (ToolParameterName)info.GetValue("_functionName", typeof (ToolParameterName));
            }
            else
            {
                _toolFunctionName = new ToolParameterName(null,
                    (ParameterName)info.GetValue("_functionName", typeof (ParameterName)));
            }
            _bounds = (Rectangle)info.GetValue("Bounds", typeof(Rectangle));
            _fontSize = info.GetSingle("FontSize");
            // A null document context is treated as the current format. Versions up to 30 stored
            // the button text as a plain string, which is wrapped in a LocalizedString.
            if (toolSerializationContext == null ||
                toolSerializationContext.Version > 30)
            {
                _buttonText = (LocalizedString)info.GetValue("_buttonText", typeof(LocalizedString));
            }
            else
            {
                _buttonText = new LocalizedString(info.GetString("_buttonText"));
            }
            // Before version 43 the colours were stored as Color values; an empty button colour
            // then falls back to SystemColors.Control.
            if (toolSerializationContext == null ||
                toolSerializationContext.Version >= 43)
            {
                _textColor = (SerializableColor)info.GetValue("_textColor", typeof (SerializableColor));
                _buttonColor = (SerializableColor)info.GetValue("_buttonColor", typeof(SerializableColor));
            }
            else
            {
                Color temporaryColor = (Color)info.GetValue("_textColor", typeof (Color));
                _textColor = new SerializableColor(temporaryColor);
                temporaryColor = (Color)info.GetValue("_buttonColor", typeof(Color));
                if (temporaryColor == Color.Empty)
                {
                    temporaryColor = SystemColors.Control;
                }
                _buttonColor = new SerializableColor(temporaryColor);
            }

            if (toolSerializationContext != null)
            {
                // The fixup in DeserializationFinished can only run when a document context raises
                // this event.
                toolSerializationContext.DeserializationFinished += DeserializationFinished;
            }

            _image = ImageRepository.Singleton.DeserializeImage("Image", info, context);
        }

        /// <summary>
        /// Key names must match those read by the deserialization constructor. Values are written
        /// in the newest form, which that constructor reads when there is no context or the version
        /// is high enough.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_functionName", _toolFunctionName);
            info.AddValue("_buttonText", _buttonText);
            info.AddValue("_textColor", _textColor);
            info.AddValue("_buttonColor", _buttonColor);
            info.AddValue("Bounds", _bounds);
            info.AddValue("FontSize", _fontSize);
            ImageRepository.Singleton.SerializeImage(_image, "Image", info, context);
        }

        void DeserializationFinished(DocumentSerializationContext context)
        {
            // Only documents of versions 43 to 45 take this step. A colour whose ARGB value equals
            // the RunButton default is replaced by that default object. For example, a version 44
            // text colour with the default ARGB becomes RunButton.ForeColorDefault, while version
            // 46 data is left as read.
            if (context.Version >= 43 && context.Version < 46)
            {
                if (_textColor.ArgbValue == RunButton.ForeColorDefault.ArgbValue)
                {
                    _textColor = RunButton.ForeColorDefault;
                }

                if (_buttonColor.ArgbValue == RunButton.BackColorDefault.ArgbValue)
                {
                    _buttonColor = RunButton.BackColorDefault;
                }
            }
        }

        public override void Dispose()
        {
            // Each bound control loses its Disposed handler before its bindings are disposed, so a
            // control that outlives the descriptor no longer calls back into it.
            foreach (KeyValuePair<Control, BindingCollection> pair in _bindings)
            {
                pair.Key.Disposed -= MomentaryButton_Disposed;
                pair.Value.Dispose();
            }
            _bindings.Clear();
            base.Dispose();
        }

        public ParameterName ParameterName
        {
            get { return _toolFunctionName.ParameterName; }
            set
            {
                // Setting the current name again returns without an event. A new name is checked
                // through the DeviceApplications service for the current device; if no function
                // descriptor exists, ArgumentException is thrown and nothing changes.
                if(_toolFunctionName.ParameterName.Equals(value))
                {
                    return;
                }
                var toolParameterName = new ToolParameterName(_toolFunctionName.DeviceName, value);
                DeviceApplications deviceApplication =
                    (DeviceApplications)GetService(typeof(DeviceApplications));
                IFunctionDescriptor functionDescriptor = deviceApplication.FunctionDescriptor(toolParameterName);
                if (functionDescriptor == null)
                {
                    throw new ArgumentException("Invalid ParameterName");
                }
                _toolFunctionName.ParameterName = value;
                SignalPropertyChanged("ParameterName");
            }
        }

        public DeviceName DeviceName
        {
            get
            {
                return _toolFunctionName.DeviceName;
            }
            set
            {
                // Unlike ParameterName, the device name is not checked, and the event is raised
                // even when the value is the same.
                _toolFunctionName.DeviceName = value;
                SignalPropertyChanged("DeviceName");
            }
        }

        public LocalizedString ButtonText
        {
            get { return _buttonText; }
            set
            {
                _buttonText = value;
                SignalPropertyChanged("ButtonText");
            }
        }

        public SerializableColor TextColor
        {
            get { return _textColor; }
            set
            {
                _textColor = value;
                SignalPropertyChanged("TextColor");
            }
        }

        public SerializableColor ButtonColor
        {
            get { return _buttonColor; }
            set
            {
                _buttonColor = value;
                SignalPropertyChanged("ButtonColor");
            }
        }

        public float FontSize
        {
            get { return _fontSize; }
            set
            {
                _fontSize = value;
                SignalPropertyChanged("FontSize");
            }
        }

        [Editor(typeof (ImagePropertyEditor), typeof (UITypeEditor))]
        public Image Image
        {
            get { return _image; }
            set
            {
                _image = value;
                SignalPropertyChanged("Image");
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
                // _bounds is a field, so its Location and Size can be changed in place.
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

        private void SignalPropertyChanged(string propertyName)
        {
            // Every property setter ends here: PropertyChanged listeners are told first, then
            // NotifyChanged runs on the Node side.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
            NotifyChanged();
        }

        public IControlDescriptor DeepCopy()
        {
            return new MomentaryButtonDescriptor(this);
        }

        public IControlDescriptor DeepCopy(Control control)
        {
            var newDescriptor = new MomentaryButtonDescriptor(this);
            // When the given control is bound to this descriptor, its bindings move to the copy:
            // they are removed here and created on the new descriptor, so the control then follows
            // the copy.
            if (_bindings.ContainsKey(control))
            {
                RemoveBindings(control as MomentaryButton);
                newDescriptor.AddBindings(control as MomentaryButton);
            }
            return newDescriptor;
        }

        public Control CreateControl(bool isInDesignMode, IServiceProvider serviceProvider)
        {
            var momentaryButton = new MomentaryButton();
            // The Tag points back to this descriptor. Only design-mode controls are bound; a
            // run-time control keeps the values copied here.
            momentaryButton.Tag = this;
            momentaryButton.Bounds = _bounds;
            momentaryButton.ButtonText = _buttonText;
            momentaryButton.TextColor = _textColor;
            momentaryButton.ButtonColor = _buttonColor;
            momentaryButton.FontSize = _fontSize;
            momentaryButton.ParameterName = _toolFunctionName.ParameterName;
            momentaryButton.DeviceName = _toolFunctionName.DeviceName;
            momentaryButton.Image = _image;
            if (isInDesignMode)
            {
                AddBindings(momentaryButton);
            }
            return momentaryButton;
        }

        void AddBindings(MomentaryButton momentaryButton)
        {
            momentaryButton.Disposed += MomentaryButton_Disposed;
            // The nine property names are passed to BindingCollection together with both objects.
            // Dictionary.Add throws if the same button is bound twice.
            _bindings.Add(momentaryButton,
                new BindingCollection(this, momentaryButton,
                    "Location", "Size", "ParameterName", "DeviceName", "ButtonText", "TextColor", 
                    "ButtonColor", "FontSize", "Image"));
        }

        void RemoveBindings(MomentaryButton momentaryButton)
        {
            momentaryButton.Disposed -= MomentaryButton_Disposed;
            _bindings[momentaryButton].Dispose();
            _bindings.Remove(momentaryButton);
        }

        void MomentaryButton_Disposed(object sender, EventArgs e)
        {
            // Removing a disposed control's entry keeps the dictionary from holding on to it.
            RemoveBindings(sender as MomentaryButton);
        }


        public void SpecificationChanged(DeviceApplications deviceApplications)
        {
        }

        public void AddLocalizationIndicesTo(ICollection<string> indices)
        {
            indices.Add(ButtonText.LocalizationIndex);
        }

        public void AssignLocalizationIndices()
        {
            // Keeps the default text and attaches an index computed from the parameter name and
            // that text. Going through the ButtonText setter raises the change notifications.
            ButtonText = new LocalizedString(ButtonText.DefaultText,
                LocalizationProvider.GetLocalizationIndex(
                    _toolFunctionName.ParameterName.AsArray, ButtonText.DefaultText));
        }

        public void ClearLocalizationIndices()
        {
            // Keeps the same default text with no index, also through the setter.
            ButtonText = new LocalizedString(ButtonText.DefaultText);
        }

        public List<SearchResultItem> SearchText(string searchExpression, RegexOptions options, 
            ISearchableParameterDocument parameterDocument)
        {
            // Yields at most one result, the button text, and none when the text is null. An
            // invalid expression makes Regex.IsMatch throw ArgumentException.
            var resultItems = new List<SearchResultItem>();
            if (ButtonText != null &&
                Regex.IsMatch(ButtonText.ToString(), searchExpression, options))
            {
                resultItems.Add(new SearchResultItem(false, ButtonText.ToString()));
            }
            return resultItems;
        }

        public override void Specify(IGraphRenderer formatter)
        {
            // Colours are passed as drawing colours, along with IsShared from the Node base.
            formatter.RenderMomentaryButton(_toolFunctionName, 
                ButtonText, ButtonColor.DrawingColor, TextColor.DrawingColor, Image,
                FontSize, Location, Size, IsShared);
        }
    }
}
