/*
 * Describes a navigation button in a tool document. It holds the button's bounds, target page
 * Guid, localized text, colors, font size and image, and persists them through versioned
 * serialization. CreateControl builds NavigationButton controls from these values. In design mode
 * it also links each control through a BindingCollection kept in _bindings, which is dropped when
 * the control or the descriptor is disposed. Every property setter goes through
 * SignalPropertyChanged, which raises PropertyChanged and the base Node change notification.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Tool
{
    [Serializable]
    internal class NavigationButtonDescriptor : Node, IControlDescriptor, INotifyPropertyChanged, ISearchable, ILocalizable
    {
        /// <summary>
        /// One BindingCollection per design-mode control created by this descriptor, keyed by the
        /// control so its Disposed handler and DeepCopy(Control) can find and remove the entry.
        /// </summary>
        private readonly Dictionary<Control, BindingCollection> _bindings = new Dictionary<Control, BindingCollection>();
        private LocalizedString _buttonText;
        private Image _image;

        #region Properties

        /// <summary>
        /// Default location and size for a new button; Location and Size read and write parts of
        /// this one rectangle.
        /// </summary>
        private Rectangle _bounds = new Rectangle(0, 0, 75, 23);
        /// <summary>
        /// Stays Guid.Empty until a page is assigned or read back; the deserializer also leaves it
        /// empty when an old document stored a null page.
        /// </summary>
        private Guid _pageGuid = Guid.Empty;
        private float _fontSize = 8.25f;
        /// <summary>
        /// Colors start as the RunButton default instances; DeserializationFinished restores these
        /// same instances for some document versions.
        /// </summary>
        private SerializableColor _textColor = RunButton.ForeColorDefault;
        private SerializableColor _buttonColor = RunButton.BackColorDefault;

        /// <summary>
        /// Copy constructor used by both DeepCopy overloads. The text goes through new
        /// LocalizedString and the copy shares the same Image object. Bindings and PropertyChanged
        /// subscribers are not carried over, so the copy starts with an empty _bindings.
        /// </summary>
        private NavigationButtonDescriptor(NavigationButtonDescriptor descriptor)
        {
            _bounds = descriptor._bounds;
            _pageGuid = descriptor._pageGuid;
            _buttonText = new LocalizedString(descriptor._buttonText);
            _textColor = descriptor._textColor;
            _buttonColor = descriptor._buttonColor;
            _fontSize = descriptor._fontSize;
            _image = descriptor._image;
        }

        public NavigationButtonDescriptor()
        {
            _buttonText = new LocalizedString("NavigationButton");
        }

        /// <summary>
        /// Reads each field in the layout of the document version carried by a
        /// DocumentSerializationContext; without such a context the newest layout is assumed. For
        /// example, version 40 reads the Guid from "_pageGuid", the text from "_buttonText", font
        /// size and image, and colors stored as plain Color values.
        /// </summary>
        protected NavigationButtonDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            DocumentSerializationContext toolDocumentContext = context.Context as DocumentSerializationContext;
            if (toolDocumentContext == null || toolDocumentContext.Version > 19)
            {
                _pageGuid = (Guid)info.GetValue("_pageGuid", typeof(Guid));
            }
            else
            {
                // Documents at version 19 or below stored the whole Page; only its Guid is kept,
                // and a null page leaves Guid.Empty.
                Page page = (Page)info.GetValue("_page", typeof(Page));
                if (page != null)
                {
                    _pageGuid = page.Guid;
                }
            }

            if (toolDocumentContext == null || toolDocumentContext.Version > 30)
            {
                _buttonText = (LocalizedString)info.GetValue("_buttonText", typeof(LocalizedString));
            }
            else
            {
                // Up to version 30 the text was a plain string under "Text", wrapped here in a new
                // LocalizedString.
                _buttonText = new LocalizedString(info.GetString("Text"));
            }

            // Before version 34 neither font size nor image was stored, so the field defaults
            // (8.25 and no image) stay.
            if (toolDocumentContext == null || toolDocumentContext.Version >= 34)
            {
                _fontSize = info.GetSingle("_fontSize");
                _image = ImageRepository.Singleton.DeserializeImage("Image", info, context);
            }

            // Versions 34 to 42 stored System.Drawing.Color values that are wrapped here. From 43
            // on, and when no context is given, SerializableColor is read directly. Below 34 both
            // colors keep their RunButton defaults.
            if(toolDocumentContext != null && 34 <= toolDocumentContext.Version && toolDocumentContext.Version < 43)
            {
                Color color = (Color)info.GetValue("_textColor", typeof(Color));
                _textColor = new SerializableColor(color);

                color = (Color)info.GetValue("_buttonColor", typeof(Color));
                _buttonColor = new SerializableColor(color);
            }
            else if (toolDocumentContext == null || toolDocumentContext.Version >= 43)
            {
                _textColor = (SerializableColor)info.GetValue("_textColor", typeof(SerializableColor));
                _buttonColor = (SerializableColor)info.GetValue("_buttonColor", typeof(SerializableColor));
            }

            if (toolDocumentContext != null)
            {
                // Subscribes DeserializationFinished so the color adjustment runs when the context
                // raises that event.
                toolDocumentContext.DeserializationFinished += DeserializationFinished;
            }

            // Bounds are read for every version, under the same key that GetObjectData writes.
            _bounds = (Rectangle)info.GetValue("Bounds", typeof(Rectangle));
        }

        /// <summary>
        /// Always writes the newest layout; the keys must match what the deserialization
        /// constructor reads in its newest branches.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            info.AddValue("_pageGuid", _pageGuid);
            info.AddValue("_buttonText", _buttonText);
            info.AddValue("Bounds", _bounds);
            info.AddValue("_textColor", _textColor);
            info.AddValue("_buttonColor", _buttonColor);
            info.AddValue("_fontSize", _fontSize);
            ImageRepository.Singleton.SerializeImage(_image, "Image", info, context);
        }

        /// <summary>
        /// For documents of version 43 to 45, a color whose ARGB equals the RunButton default is
        /// replaced by that default instance itself; colors with any other value are left as read.
        /// </summary>
        private void DeserializationFinished(DocumentSerializationContext context)
        {
            if (43 <= context.Version && context.Version < 46)
            {
                if(_textColor.ArgbValue == RunButton.ForeColorDefault.ArgbValue)
                {
                    _textColor = RunButton.ForeColorDefault;
                }
                if(_buttonColor.ArgbValue == RunButton.BackColorDefault.ArgbValue)
                {
                    _buttonColor = RunButton.BackColorDefault;
                }
            }
        }

        /// <summary>
        /// Each control's Disposed handler is detached before its bindings are disposed and the
        /// dictionary is cleared. Otherwise a later disposal of the control would call
        /// RemoveBindings on a key that is gone, and the dictionary indexer would throw.
        /// </summary>
        public override void Dispose()
        {
            foreach (KeyValuePair<Control, BindingCollection> pair in _bindings)
            {
                pair.Key.Disposed -= NavigationButton_Disposed;
                pair.Value.Dispose();
            }
            _bindings.Clear();
            base.Dispose();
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
        /// Location and Size change parts of _bounds, and each raises its own property name rather
        /// than a Bounds change.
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

        public Guid PageGuid
        {
            get { return _pageGuid; }
            set
            {
                _pageGuid = value;
                SignalPropertyChanged("PageGuid");
            }
        }
        #endregion

        /// <summary>
        /// Raises PropertyChanged for bound listeners first, then the base Node change
        /// notification; both run synchronously on every setter call, even when the value is
        /// unchanged.
        /// </summary>
        private void SignalPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
            NotifyChanged();
        }

        public IControlDescriptor DeepCopy()
        {
            return new NavigationButtonDescriptor(this);
        }

        /// <summary>
        /// If the control is bound to this descriptor, its bindings are removed here and added to
        /// the copy, so the control stays bound to one descriptor. An unbound control only gets a
        /// plain copy.
        /// </summary>
        public IControlDescriptor DeepCopy(Control control)
        {
            NavigationButtonDescriptor copy = new NavigationButtonDescriptor(this);
            if (_bindings.ContainsKey(control))
            {
                RemoveBindings(control as NavigationButton);
                copy.AddBindings(control as NavigationButton);
            }
            return copy;
        }

        /// <summary>
        /// Tag points back to this descriptor. Only design-mode controls are bound and tracked in
        /// _bindings; run-time controls get a one-time snapshot of the values.
        /// </summary>
        public Control CreateControl(bool isInDesignMode, IServiceProvider serviceProvider)
        {
            NavigationButton navigationButton = new NavigationButton();

            // Set the tag property to the descriptor to allow retrieving it later
            navigationButton.Tag = this;

            // Bounds are pretty straight forward
            navigationButton.Bounds = _bounds;

            // Set the text to the current value
            navigationButton.ButtonText = _buttonText;

            // Colors, font size and image
            navigationButton.TextColor = _textColor;
            navigationButton.ButtonColor = _buttonColor;
            navigationButton.FontSize = _fontSize;
            navigationButton.Image = _image;

            navigationButton.PageGuid = _pageGuid;

            if (isInDesignMode)
            {
                AddBindings(navigationButton);
            }
            return navigationButton;
        }

        private void AddBindings(NavigationButton navigationButton)
        {
            navigationButton.Disposed += NavigationButton_Disposed;
            // Dictionary.Add throws ArgumentException if the same control is bound twice. The
            // listed names are exactly the properties of this class whose setters raise
            // PropertyChanged.
            _bindings.Add(navigationButton, new BindingCollection(this, navigationButton, "ButtonText", "Location", "Size", "PageGuid", "TextColor", "ButtonColor", "FontSize", "Image"));
        }

        private void RemoveBindings(NavigationButton navigationButton)
        {
            navigationButton.Disposed -= NavigationButton_Disposed;
            // Disposes the bindings before removing the entry; the indexer throws if the control
            // was never bound.
            _bindings[navigationButton].Dispose();
            _bindings.Remove(navigationButton);
        }

        private void NavigationButton_Disposed(object sender, EventArgs e)
        {
            // Runs when a bound control is disposed, releasing its bindings and its entry.
            RemoveBindings(sender as NavigationButton);
        }

        #region IControlDescriptor Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region ISearchable Members

        /// <summary>
        /// Matches the regular expression against the button's current text and returns at most one
        /// result; the parameter document is not used.
        /// </summary>
        public List<SearchResultItem> SearchText(string searchExpression, RegexOptions options, ISearchableParameterDocument parameterDocument)
        {
            List<SearchResultItem> results = new List<SearchResultItem>();

            if (ButtonText != null && Regex.IsMatch(ButtonText.ToString(), searchExpression, options))
            {
                results.Add(new SearchResultItem(false, ButtonText.ToString()));
            }

            return results;
        }
        
        #endregion
        #region ILocalizable Members

        public void AddLocalizationIndicesTo(ICollection<string> indices)
        {
            indices.Add(ButtonText.LocalizationIndex);
        }

        public void AssignLocalizationIndices()
        {
            // Rebuilds the text with an index from LocalizationProvider, passing no name path, and
            // assigns it through the property so listeners and Node are notified.
            ButtonText = new LocalizedString(ButtonText.DefaultText, LocalizationProvider.GetLocalizationIndex(null, ButtonText.DefaultText));
        }

        public void ClearLocalizationIndices()
        {
            // Keeps only the default text and drops the index, again through the setter.
            ButtonText = new LocalizedString(ButtonText.DefaultText);
        }
        #endregion

        public override void Specify(IGraphRenderer formatter)
        {
            // IsShared comes from the Node base; the colors are passed as their DrawingColor
            // values.
            formatter.RenderNavigationButton(ButtonText, PageGuid, ButtonColor.DrawingColor, TextColor.DrawingColor, Image, FontSize, Location, Size, IsShared);
        }
    }
}
