/*
 * Holds a run button's settings as serialisable data and builds live RunButton controls from them.
 * The descriptor stores bounds, text, colours, font size, image, command and arguments.
 * CreateControl copies these onto a new control, and in design mode it also registers a
 * BindingCollection for that control, naming the descriptor's properties. Every setter raises
 * PropertyChanged and then NotifyChanged. Deserialisation reads colours in one of two formats
 * depending on the document version, and for some versions it runs a colour fix-up after the whole
 * document has been read.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.ColorRepresentations;
using System.Drawing;
using Obtanix.Localize;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Key names written in GetObjectData must match those read in the serialisation constructor.
    /// </summary>
    [Serializable]
    class RunButtonDescriptor : Node, IControlDescriptor, System.ComponentModel.INotifyPropertyChanged, ISearchable, ILocalizable
    {
        /// <summary>
        /// New descriptors start at (0,0) with a size of 75 by 23. The serialisation constructor
        /// overwrites this with the stored Bounds.
        /// </summary>
        private Rectangle _bounds = new Rectangle(0, 0, 75, 23);
        private LocalizedString _buttonText;
        private SerializableColor _textColor = RunButton.ForeColorDefault;
        private SerializableColor _buttonColor = RunButton.BackColorDefault;
        private float _fontSize = 8.25f;
        private Image _image;
        private string _command;
        private string _commandArguments;

        /// <summary>
        /// One BindingCollection per design-mode control built from this descriptor, keyed by
        /// control so that the control's Disposed handler can find and remove its entry.
        /// </summary>
        private readonly Dictionary<Control, BindingCollection> _bindings = new Dictionary<Control, BindingCollection>();
        
        /// <summary>
        /// Used by both DeepCopy overloads. The button text is wrapped in a new LocalizedString
        /// built from the old one, and the other fields are assigned as they are. _bindings starts
        /// empty, so a copy has no control bindings of its own.
        /// </summary>
        private RunButtonDescriptor(RunButtonDescriptor descriptor)
        {
            _bounds = descriptor._bounds;
            _buttonText = new LocalizedString(descriptor._buttonText);
            _textColor = descriptor._textColor;
            _buttonColor = descriptor._buttonColor;
            _fontSize = descriptor._fontSize;
            _image = descriptor._image;
            _command = descriptor._command;
            _commandArguments = descriptor._commandArguments;
        }

        public RunButtonDescriptor()
        {
            _buttonText = new LocalizedString("RunButton");
        }

        protected RunButtonDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The context may be absent or of another type. Null is then treated as the newer
            // colour format and no fix-up is scheduled.
            DocumentSerializationContext devicesSerializationContext = context.Context as DocumentSerializationContext;

            _buttonText = (LocalizedString)info.GetValue("_buttonText", typeof(LocalizedString));
            _bounds = (Rectangle)info.GetValue("Bounds", typeof(Rectangle));
            _fontSize = info.GetSingle("FontSize");
            _image = ImageRepository.Singleton.DeserializeImage("Image", info, context);
            _command = info.GetString("_command");
            _commandArguments = info.GetString("_commandArguments");
            
            // Version 43 and later, or an unknown version, store SerializableColor. Older
            // documents stored plain Color, which is wrapped here; for example, a version 42
            // document has a Color under _textColor.
            if (devicesSerializationContext == null || devicesSerializationContext.Version >= 43)
            {
                _textColor = (SerializableColor)info.GetValue("_textColor", typeof(SerializableColor));
                _buttonColor = (SerializableColor)info.GetValue("_buttonColor", typeof(SerializableColor));
            }
            else
            {
                Color textColor = (Color)info.GetValue("_textColor", typeof(Color));
                _textColor = new SerializableColor(textColor);
                Color buttonColor = (Color)info.GetValue("_buttonColor", typeof(Color));
                _buttonColor = new SerializableColor(buttonColor);
            }

            // The fix-up can only be scheduled through the context, so a context-less read skips
            // it.
            if (devicesSerializationContext != null)
            {
                devicesSerializationContext.DeserializationFinished += DeserializationFinished;
            }
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            info.AddValue("_buttonText", _buttonText);
            info.AddValue("_textColor", _textColor);
            info.AddValue("_buttonColor", _buttonColor);
            info.AddValue("Bounds", _bounds);
            info.AddValue("FontSize", _fontSize);
            // The image goes through ImageRepository under the key Image rather than being added
            // directly.
            ImageRepository.Singleton.SerializeImage(_image, "Image", info, context);
            info.AddValue("_command", _command);
            info.AddValue("_commandArguments", _commandArguments);
        }

        /// <summary>
        /// Only documents of version 43, 44 or 45 are touched. In those, a colour whose ARGB value
        /// equals the default's is replaced by the default instance itself. A version 44 button
        /// whose text colour matches ForeColorDefault's ARGB gets ForeColorDefault; version 42 or
        /// 46 documents are left unchanged.
        /// </summary>
        private void DeserializationFinished(DocumentSerializationContext context)
        {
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

        /// <summary>
        /// Each control's Disposed handler is removed before its bindings are disposed. Otherwise a
        /// later control disposal would call RemoveBindings on an entry already cleared, and the
        /// indexer there would throw. RemoveBindings is not called inside the loop because it would
        /// change the dictionary while it is being enumerated.
        /// </summary>
        public override void Dispose()
        {
            foreach (KeyValuePair<Control, BindingCollection> pair in _bindings)
            {
                pair.Key.Disposed -= RunButton_Disposed;
                pair.Value.Dispose();
            }

            _bindings.Clear();
            base.Dispose();
        }

        public string Command
        {
            get { return _command; }
            set
            {
                _command = value;
                SignalPropertyChanged("Command");
            }
        }
        
        public string CommandArguments
        {
            get { return _commandArguments; }
            set
            {
                _commandArguments = value;
                SignalPropertyChanged("CommandArguments");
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

        public Image Image
        {
            get { return _image; }
            set
            {
                _image = value;
                SignalPropertyChanged("Image");
            }
        }

        /// <summary>
        /// Location and Size each edit one part of _bounds in place, so setting one leaves the
        /// other unchanged.
        /// </summary>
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

        /// <summary>
        /// Raised on every set, even when the value is the same. Listeners run before
        /// NotifyChanged, and without subscribers only NotifyChanged runs.
        /// </summary>
        private void SignalPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            NotifyChanged();
        }

        #region IControlDescriptor
        public IControlDescriptor DeepCopy()
        {
            return new RunButtonDescriptor(this);
        }

        /// <summary>
        /// If this control is bound to this descriptor, its bindings move to the copy: the entry
        /// and its Disposed handler are removed here and registered on the copy, so later edits
        /// follow the copy. Only RunButtons are ever bound, so the casts succeed whenever the key
        /// is present.
        /// </summary>
        public IControlDescriptor DeepCopy(Control control)
        {
            RunButtonDescriptor copy = new RunButtonDescriptor(this);
            if (_bindings.ContainsKey(control))
            {
                RemoveBindings(control as RunButton);
                copy.AddBindings(control as RunButton);
            }

            return copy;
        }

        public Control CreateControl(bool isInDesignMode, IServiceProvider serviceProvider)
        {
            RunButton control = new RunButton();
            // Tag links the control back to the descriptor that built it.
            control.Tag = this;
            control.Bounds = _bounds;
            control.ButtonText = _buttonText;
            control.TextColor = _textColor;
            control.ButtonColor = _buttonColor;
            control.FontSize = _fontSize;
            control.Image = _image;
            control.Command = _command;
            control.CommandArguments = _commandArguments;

            // Only design-mode controls get bindings; run-time controls just receive a snapshot of
            // the values.
            if (isInDesignMode) AddBindings(control);

            return control;
        }

        /// <summary>
        /// Dictionary.Add throws if the same control is bound twice. The listed names are this
        /// descriptor's own property names.
        /// </summary>
        private void AddBindings(RunButton runButton)
        {
            runButton.Disposed += RunButton_Disposed;

            _bindings.Add(runButton, new BindingCollection(this, runButton,
                "ButtonText",
                "Location",
                "Size",
                "TextColor",
                "ButtonColor",
                "FontSize",
                "Image",
                "Command",
                "CommandArguments"));
        }

        private void RemoveBindings(RunButton runButton)
        {
            runButton.Disposed -= RunButton_Disposed;

            // The indexer throws KeyNotFoundException if the control has no bindings here.
            _bindings[runButton].Dispose();
            _bindings.Remove(runButton);
        }

        /// <summary>
        /// When a bound control is disposed, its bindings are dropped so _bindings stops holding
        /// that control.
        /// </summary>
        private void RunButton_Disposed(object sender, EventArgs e)
        {
            RemoveBindings(sender as RunButton);
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region ISearchable
        /// <summary>
        /// Search for a specified regular expression within the button text
        /// </summary>
        /// <param name="searchExpression">The string to search for</param>
        /// <param name="options">RegexOptions flags</param>
        /// <param name="parameterDocument">IDocument that implements ISearchableParameterDocument</param>
        public List<SearchResultItem> SearchText(String searchExpression, RegexOptions options, ISearchableParameterDocument parameterDocument)
        {
            List<SearchResultItem> results = new List<SearchResultItem>();

            // The searchExpression is a regex pattern, so a malformed pattern makes IsMatch throw.
            // Null text gives an empty result.
            if (ButtonText != null && Regex.IsMatch("" + ButtonText, searchExpression, options))
            {
                results.Add(new SearchResultItem(false, "" + ButtonText));
            }

            return results;
        }
        #endregion

        #region ILocalizable
        /// <summary>
        /// Adds this object's localization indices to the passed in collection
        /// </summary>
        /// <param name="indices">A collection to add this object's localization indices to.</param>
        public void AddLocalizationIndicesTo(ICollection<string> indices)
        {
            // Adds exactly one entry, the button text's index, without checking it for null or
            // empty.
            indices.Add(ButtonText.LocalizationIndex);
        }

        /// <summary>
        /// Assigns localization indices to all localized strings in this object
        /// </summary>
        public void AssignLocalizationIndices()
        {
            // Assigning through the ButtonText setter raises PropertyChanged and NotifyChanged
            // like any edit. The index comes from LocalizationProvider, keyed on the default text
            // with a null first argument.
            ButtonText = new LocalizedString(ButtonText.DefaultText, LocalizationProvider.GetLocalizationIndex(null, ButtonText.DefaultText));
        }

        /// <summary>
        /// Removes all localization indices in this object
        /// </summary>
        public void ClearLocalizationIndices()
        {
            // Rebuilds the text from its default text alone, also through the setter.
            ButtonText = new LocalizedString(ButtonText.DefaultText);
        }
        #endregion

        public override void Specify(IGraphRenderer formatter)
        {
            // Colours are passed as drawing colours. IsShared comes from the base node.
            formatter.RenderRunButton(Command, CommandArguments, ButtonText, ButtonColor.DrawingColor, TextColor.DrawingColor, Image, FontSize, Location, Size, IsShared);
        }
    }
}
