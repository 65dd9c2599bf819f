/*
 * Holds the persisted settings of a text label: bounds, localized text, direction, trimming and
 * format flags, alignment, font and colour. CreateControl turns these settings into a ToolLabel,
 * and in design mode it also links the two through a BindingCollection kept per control. Each
 * property setter goes through SignalPropertyChanged, so bound controls and the owning Node both
 * hear of every edit. The load constructor reads documents from older format versions, and some
 * colour handling is left until the whole document has been read.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Collections.Generic;
using System.Windows.Forms;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Localize;
using Obtanix.DataAccess;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Search;

namespace Obtanix.ToolKit.Tool
{
	[Serializable]
	internal class ToolLabelDescriptor : Node, IControlDescriptor, ILocalizable, ISearchable, INotifyPropertyChanged
	{
		#region Private Members
		/// <summary>
		/// One BindingCollection per live control. Entries are removed when that control is
		/// disposed, when DeepCopy(Control) moves the control to a clone, or when this descriptor
		/// is disposed.
		/// </summary>
		private readonly Dictionary<Control, BindingCollection> _bindings = new Dictionary<Control, BindingCollection>();
		private Rectangle _bounds = new Rectangle(0, 0, 100, 23);
		private StringFormat _stringFormat = new StringFormat();
		private OrientableLabel.TextDir _textDirection;

		private ContentAlignment _textAlign = ContentAlignment.MiddleLeft;
		private Font _font = Control.DefaultFont;
		private SerializableColor _textColor = ToolLabel.TextColorDefault;
		
        private LocalizedString _text;
		#endregion

		#region Events
		public event PropertyChangedEventHandler PropertyChanged;
		#endregion

		#region Constructors
		private ToolLabelDescriptor(ToolLabelDescriptor descriptor)
		{
			// Rectangle is a struct, so the clone gets its own bounds. The StringFormat is cloned
			// below because it is a mutable reference object.
			_bounds = descriptor._bounds;
            _text = new LocalizedString(descriptor._text);
			_textDirection = descriptor._textDirection;
			_stringFormat = (StringFormat)descriptor._stringFormat.Clone();
			_textAlign = descriptor._textAlign;
			_font = descriptor._font;
			_textColor = descriptor._textColor;
		}

		public ToolLabelDescriptor()
		{
			_text = new LocalizedString("Tool Label");
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			info.AddValue("_textDirection", _textDirection);
			info.AddValue("FormatFlags", (int)_stringFormat.FormatFlags);
			info.AddValue("Trimming", (int)_stringFormat.Trimming);
            info.AddValue("Text", LocalizedText);
			info.AddValue("Bounds",_bounds);
			info.AddValue("TextAlign", (int)TextAlign);
			info.AddValue("Font", Font);
			info.AddValue("TextColor", TextColor);
		}

		//load constructor
		protected ToolLabelDescriptor(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DocumentSerializationContext ctx = (DocumentSerializationContext)context.Context;

			// Files newer than version 30, or read with no document context, store the text as a
			// LocalizedString and also store the font. Version 30 and older store a plain string
			// that is wrapped here.
			if(ctx == null || ctx.Version > 30)
			{
				LocalizedText = (LocalizedString)info.GetValue("Text", typeof(LocalizedString));
				Font = (Font)info.GetValue("Font", typeof(Font));
			}
			else
			{
				LocalizedText =  new LocalizedString(info.GetString("Text"));
			}

			// Colour has three cases. Versions 31 to 42 stored a Color under "ForeColor". Version
			// 43 and later (or no context) store a SerializableColor. Version 30 and older keep
			// the ToolLabel default set by the field initializer.
			if(ctx != null && ctx.Version > 30 && ctx.Version < 43)
			{
				Color old = (Color)info.GetValue("ForeColor", typeof(Color));
				_textColor = new SerializableColor(old);
			}
			else if(ctx == null || ctx.Version >= 43)
			{
				_textColor = (SerializableColor)info.GetValue("TextColor", typeof(SerializableColor));
			}

			_bounds = (Rectangle)info.GetValue("Bounds", typeof(Rectangle));
			_textDirection = (OrientableLabel.TextDir)info.GetValue("_textDirection", typeof(OrientableLabel.TextDir));
			// From version 8 on, only the flags and trimming are stored as ints. Earlier files
			// stored the whole StringFormat object.
			if (ctx == null || ctx.Version >= 8)
			{
				_stringFormat.FormatFlags = (StringFormatFlags)info.GetInt32("FormatFlags");
				_stringFormat.Trimming = (StringTrimming)info.GetInt32("Trimming");
			}
			else
			{
				_stringFormat = (StringFormat)info.GetValue("_stringFormat", typeof(StringFormat));
			}

			// Versions 6 to 30 kept only size and style. The font is rebuilt on the default font's
			// family, so a version 20 file gets the default family at its stored size.
			if(ctx != null && ctx.Version >= 6 && ctx.Version <= 30)
			{
				_font = new Font(_font.FontFamily, info.GetSingle("FontSize"),
					(FontStyle)info.GetValue("FontStyle", typeof(FontStyle)));
			}

			if (ctx != null)
			{
				// The colour heuristic needs the document version, so it runs in
				// DeserializationFinished once the whole document has been read.
				ctx.DeserializationFinished += DeserializationFinished;
			}

			TextAlign = (ContentAlignment)info.GetInt32("TextAlign");
		}

		private void DeserializationFinished(DocumentSerializationContext context)
		{
			if ((context.Version >= 43) && (context.Version < 46))
			{
				//Released versions used the result of Design.KnownColors.GetName to set the color.
				//This is not the correct string for the serialization name of the color.
				//This will be our heuristic for fixing+recognizing the incorrectly serialized color
				if (_textColor.ArgbValue == ToolLabel.TextColorDefault.ArgbValue)
				{
					_textColor = ToolLabel.TextColorDefault;
				}
			}
		}

		public override void Dispose()
		{
			// Unhooks and disposes the binding of every control still linked, so a disposed
			// control later cannot call RemoveBindings on a cleared dictionary.
			foreach (var pair in _bindings)
			{
				pair.Key.Disposed -= ToolLabel_Disposed;
				pair.Value.Dispose();
			}
			_bindings.Clear();

			base.Dispose();
		}
		#endregion

		#region Public Properties
        public LocalizedString LocalizedText
        {
            get { return _text; }
            set
            {
                _text = value;
                SignalPropertyChanged("LocalizedText");
            }
        }

		public Point Location
		{
			get { return _bounds.Location; }
			set
			{
				// _bounds is a field, so setting Location changes the stored rectangle in place
				// and does not alter Size.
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

		public OrientableLabel.TextDir TextDirection
		{
			get { return _textDirection; }
			set
			{
				_textDirection = value;
				SignalPropertyChanged("TextDirection");
			}
		}

		public StringTrimming TextTrimming
		{
			get { return _stringFormat.Trimming; }
			set
			{
				_stringFormat.Trimming = value;
				SignalPropertyChanged("TextTrimming");
			}
		}

		public OrientableLabel.StringFormats TextFormat
		{
			// Casts straight between OrientableLabel.StringFormats and StringFormatFlags, which
			// depends on the two enums sharing numeric values.
			get { return (OrientableLabel.StringFormats)_stringFormat.FormatFlags; }
			set
			{
				_stringFormat.FormatFlags = (StringFormatFlags)value;
				SignalPropertyChanged("TextFormat");
			}
		}

		public ContentAlignment TextAlign
		{
			get { return _textAlign; }
			set
			{
				_textAlign = value;
				SignalPropertyChanged("TextAlign");
			}
		}

		public Font Font
		{
			get { return _font; }
			set
			{
				_font = value;
				SignalPropertyChanged("Font");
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
		#endregion

		#region Private Methods
		/// <summary>
		/// Raises PropertyChanged for bindings first, then NotifyChanged on the Node, on every set,
		/// even when the value is the same.
		/// </summary>
		private void SignalPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
			NotifyChanged();
		}
		#endregion

		#region Interface IControlDescriptor
		public IControlDescriptor DeepCopy()
		{
			return new ToolLabelDescriptor(this);
		}
		
		public IControlDescriptor DeepCopy(Control control)
		{
			// If this descriptor is bound to the control, that binding moves to the clone, so
			// edits to the control afterwards update the copy and not this one.
			var clone = new ToolLabelDescriptor(this);
			if (_bindings.ContainsKey(control))
			{
				RemoveBindings(control as ToolLabel);
				clone.AddBindings(control as ToolLabel);
			}
			return clone;
		}

		public Control CreateControl(bool isInDesignMode, IServiceProvider serviceProvider)
		{
			var toolLabel = new ToolLabel
			{
				Tag = this,
				Bounds = _bounds,
                LocalizedText = _text,
				TextDirection = _textDirection,
				TextTrimming = _stringFormat.Trimming,
				TextFormat = (OrientableLabel.StringFormats)_stringFormat.FormatFlags,
				TextAlign = _textAlign,
				Font = _font,
				TextColor = _textColor
			};

			// Runtime controls get no bindings. Their values are copied once from the descriptor.
			if(isInDesignMode)
			{
				AddBindings(toolLabel);
			}

			return toolLabel;
		}

		private void AddBindings(ToolLabel toolLabel)
		{
			toolLabel.Disposed += ToolLabel_Disposed;
			// These names must match properties on both ToolLabel and this class. Dictionary.Add
			// throws if the same control is bound twice.
			_bindings.Add(toolLabel, new BindingCollection(this, toolLabel, new[] { "LocalizedText", "Location", "Size", "TextDirection", "TextTrimming", "TextFormat", "TextAlign", "Font", "TextColor" }));
		}

		private void RemoveBindings(ToolLabel toolLabel)
		{
			toolLabel.Disposed -= ToolLabel_Disposed;
			// The indexer throws if the control has no binding, so this is only called for
			// controls known to be in _bindings.
			_bindings[toolLabel].Dispose();
			_bindings.Remove(toolLabel);
		}

		private void ToolLabel_Disposed(object sender, EventArgs e)
		{
			RemoveBindings(sender as ToolLabel);
		}
		#endregion

        #region Interface ISearchable
        public List<SearchResultItem> SearchText(string searchExpression, System.Text.RegularExpressions.RegexOptions options, ISearchableParameterDocument parameterDocument)
        {
            List<SearchResultItem> searchResult = new List<SearchResultItem>();

            // Returns at most one result: the whole text, when the pattern matches anywhere in it.
            // An invalid pattern makes Regex.IsMatch throw.
            if (LocalizedText != null && System.Text.RegularExpressions.Regex.IsMatch(LocalizedText.ToString(), searchExpression, options))
            {
                searchResult.Add(new SearchResultItem(false, LocalizedText.ToString()));
            }

            return searchResult;
        }
        #endregion

		#region ILocalizable members
		public void AddLocalizationIndicesTo(ICollection<string> indices)
		{
			indices.Add(LocalizedText.LocalizationIndex);
		}

		public void AssignLocalizationIndices()
		{
			// Keeps the default text and asks LocalizationProvider for its index. Because this
			// goes through the setter, it raises a change notification.
			LocalizedText = new LocalizedString(LocalizedText.DefaultText, LocalizationProvider.GetLocalizationIndex(null, LocalizedText.DefaultText));
		}

		public void ClearLocalizationIndices()
		{
			LocalizedText = new LocalizedString(LocalizedText.DefaultText);
		}
		#endregion
		
		#region Specify
		public override void Specify(IGraphRenderer formatter)
        {
			// Only the font's size and style are passed to the renderer, along with layout and the
			// IsShared flag from the Node.
			formatter.RenderToolLabel(LocalizedText, TextDirection, TextTrimming, TextFormat, TextAlign, Font.Size, Font.Style, Location, Size, IsShared);
        }
        #endregion
	}
}
