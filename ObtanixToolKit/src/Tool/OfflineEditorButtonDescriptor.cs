/*
 * Holds the settings of an offline-editor button node in the tool graph and builds
 * OfflineEditorButton controls from them. Property setters raise PropertyChanged and call
 * NotifyChanged. GetObjectData and the serialization constructor write and read the same keys. In
 * design mode each created control is tied to this descriptor by a BindingCollection kept in
 * _bindings. That entry lasts until the control is disposed, the binding moves to a copy in
 * DeepCopy(control), or the descriptor is disposed. ButtonText is exposed to search, and both
 * texts are exposed to localization.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using Obtanix.Localize;
using Obtanix.DataAccess;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool
{
	[Serializable]
	class OfflineEditorButtonDescriptor : Node, IControlDescriptor, INotifyPropertyChanged, IDeviceAssociate, ISerializable, ISearchable, ILocalizable
	{
		/// <summary>
		/// The two localized texts and the page list get new instances, so changing the copy's page
		/// list leaves the source untouched; the other fields are assigned as they are. The copy
		/// starts with no bindings.
		/// </summary>
		private OfflineEditorButtonDescriptor(OfflineEditorButtonDescriptor descriptor)
		{
			_bounds = descriptor._bounds;
			_buttonText = new LocalizedString(descriptor._buttonText);
			_textColor = descriptor._textColor;
			_buttonColor = descriptor._buttonColor;
			_fontSize = descriptor._fontSize;
			_image = descriptor._image;
			_editorTitle = new LocalizedString(descriptor._editorTitle);
			_deviceName = descriptor._deviceName;
			_executeShutdownAndReset = descriptor._executeShutdownAndReset;
			_executeSaveValues = descriptor._executeSaveValues;
			_defaultPageGuid = descriptor._defaultPageGuid;
			_pageGuids = new List<Guid>();
			foreach (Guid guid in descriptor.PageGuids)
			{
				_pageGuids.Add(guid);
			}
		}


		/// <summary>
		/// The remaining defaults come from the field initializers: 75x23 bounds at the origin,
		/// font size 8.25, both execute flags true, and an empty default page guid.
		/// </summary>
		public OfflineEditorButtonDescriptor(DeviceName deviceName)
		{
			_buttonText = new LocalizedString("OfflineEditorButton");
			_editorTitle = new LocalizedString("Offline Settings Editor");
			_pageGuids = new List<Guid>();
			_deviceName = deviceName;
		}


		/// <summary>
		/// Keys must match those written by GetObjectData. The two execute flags are read only when
		/// present, so documents without them keep the initializer value of true.
		/// </summary>
		protected OfflineEditorButtonDescriptor(SerializationInfo info, StreamingContext context)
			:
			base(info, context)
		{
			var documentContext = context.Context as DocumentSerializationContext;

			_buttonText = (LocalizedString)info.GetValue("_buttonText", typeof(LocalizedString));
			_fontSize = info.GetSingle("FontSize");
			_image = ImageRepository.Singleton.DeserializeImage("Image", info, context);
			_editorTitle = (LocalizedString)info.GetValue("_editorTitle", typeof(LocalizedString));
			_bounds = (Rectangle)info.GetValue("Bounds", typeof(Rectangle));
			_pageGuids = (List<Guid>)info.GetValue("_pageGuids", typeof(List<Guid>));
			_defaultPageGuid = (Guid)info.GetValue("_defaultPageGuid", typeof(Guid));
			_deviceName = (DeviceName)info.GetValue("_deviceName", typeof(DeviceName));
			if (info.CanGetValue("_executeShutdownAndReset", typeof(Boolean))) _executeShutdownAndReset = info.GetBoolean("_executeShutdownAndReset");
			if (info.CanGetValue("_executeSaveValues", typeof(Boolean))) _executeSaveValues = info.GetBoolean("_executeSaveValues");

			//version 43 introduces the SerializableColor class
			if (documentContext == null || documentContext.Version >= 43)
			{
				// When there is no document context, the SerializableColor format is assumed.
				_textColor = (SerializableColor) info.GetValue("_textColor", typeof(SerializableColor));
				_buttonColor = (SerializableColor) info.GetValue("_buttonColor", typeof(SerializableColor));
			}
			else
			{
				// Documents before version 43 stored plain Color values, for example version 42.
				// They are wrapped here so that both fields always hold SerializableColor.
				var color = (Color)info.GetValue("_textColor", typeof(Color));
				_textColor = new SerializableColor(color);
				color = (Color)info.GetValue("_buttonColor", typeof(Color));
				_buttonColor = new SerializableColor(color);
			}

			//We cannot restore the deserialized values yet because the GetValue functions of the serialized objects
			//we need may not have been called yet, so we instead wait for the deserialization process to finish
			if (documentContext != null) documentContext.DeserializationFinished += DeserializationFinished;
		}


		/// <summary>
		/// Runs only for descriptors whose constructor had a document context. Example: a version
		/// 44 text color whose ARGB equals RunButton.ForeColorDefault is replaced by that default
		/// object, while versions 42 and 46 are left unchanged.
		/// </summary>
		private void DeserializationFinished(DocumentSerializationContext context)
		{
			//The default values of the color members were ignored from version 43 to version 46, so we need to fix the
			//values here
			if (context.Version >= 43 && context.Version < 46)
			{
				if (_textColor.ArgbValue == RunButton.ForeColorDefault.ArgbValue) _textColor = RunButton.ForeColorDefault;
				if (_buttonColor.ArgbValue == RunButton.BackColorDefault.ArgbValue) _buttonColor = RunButton.BackColorDefault;
			}
		}

		/// <summary>
		/// The image is handed to ImageRepository rather than added directly, and it is read back
		/// the same way under the key "Image".
		/// </summary>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("_buttonText", _buttonText);
			info.AddValue("_textColor", _textColor);
			info.AddValue("_buttonColor", _buttonColor);
			info.AddValue("FontSize", _fontSize);
			ImageRepository.Singleton.SerializeImage(_image, "Image", info, context);
			info.AddValue("_editorTitle", _editorTitle);
			info.AddValue("Bounds", _bounds);
			info.AddValue("_pageGuids", _pageGuids);
			info.AddValue("_defaultPageGuid", _defaultPageGuid);
			info.AddValue("_deviceName", _deviceName);
			info.AddValue("_executeShutdownAndReset", _executeShutdownAndReset);
			info.AddValue("_executeSaveValues", _executeSaveValues);
		}

		/// <summary>
		/// Each bound control is unsubscribed before its bindings are disposed, so a control that
		/// outlives this descriptor no longer calls RemoveBindings on it.
		/// </summary>
		public override void Dispose()
		{
			foreach (var pair in _bindings)
			{
				pair.Key.Disposed -= OfflineEditorButton_Disposed;
				pair.Value.Dispose();
			}
			_bindings.Clear();

			base.Dispose();
		}

		private Rectangle _bounds = new Rectangle(0, 0, 75, 23);
		private LocalizedString _buttonText;
		private SerializableColor _textColor = RunButton.ForeColorDefault;
		private SerializableColor _buttonColor = RunButton.BackColorDefault;
		private float _fontSize = 8.25f;
		private Image _image;
		private LocalizedString _editorTitle;
		private DeviceName _deviceName;
		private Guid _defaultPageGuid = Guid.Empty;
		private List<Guid> _pageGuids;
		private bool _executeShutdownAndReset = true;
		private bool _executeSaveValues = true;

		public LocalizedString ButtonText
		{ get { return _buttonText; } set { _buttonText = value; SignalPropertyChanged("ButtonText"); } }
		public SerializableColor TextColor
		{ get { return _textColor; } set { _textColor = value; SignalPropertyChanged("TextColor"); } }
		public SerializableColor ButtonColor
		{ get { return _buttonColor; } set { _buttonColor = value; SignalPropertyChanged("ButtonColor"); } }
		public float FontSize
		{ get { return _fontSize; } set { _fontSize = value; SignalPropertyChanged("FontSize"); } }
		public Image Image { get { return _image; } set { _image = value; SignalPropertyChanged("Image"); } }
		public LocalizedString EditorTitle { get { return _editorTitle; } set { _editorTitle = value; SignalPropertyChanged("EditorTitle"); } }
		public DeviceName DeviceName { get { return _deviceName; } set { _deviceName = value; SignalPropertyChanged("DeviceName"); } }
		public bool ExecuteShutdownAndReset { get { return _executeShutdownAndReset; } set { _executeShutdownAndReset = value; SignalPropertyChanged("ExecuteShutdownAndReset"); } }
		public bool ExecuteSaveValues { get { return _executeSaveValues; } set { _executeSaveValues = value; SignalPropertyChanged("ExecuteSaveValues"); } }
		/// <summary>
		/// Location and Size each change one part of the _bounds field in place, and each raises
		/// its own property name.
		/// </summary>
		public Point Location { get { return _bounds.Location; } set { _bounds.Location = value; SignalPropertyChanged("Location"); } }
		public Size Size { get { return _bounds.Size; } set { _bounds.Size = value; SignalPropertyChanged("Size"); } }
		public Guid DefaultPageGuid { get { return _defaultPageGuid; } set { _defaultPageGuid = value; SignalPropertyChanged("DefaultPageGuid"); } }
		/// <summary>
		/// The getter returns a new array, so callers cannot change the stored list through it. The
		/// setter replaces every stored guid with the given ones in order.
		/// </summary>
		public Guid[] PageGuids
		{
			get
			{
				return _pageGuids.ToArray();
			}
			set
			{
				_pageGuids.Clear();
				foreach (Guid guid in value)
				{
					_pageGuids.Add(guid);
				}
				SignalPropertyChanged("PageGuids");
			}
		}

		/// <summary>
		/// Every property setter goes through here, so each change reaches both PropertyChanged
		/// listeners and the Node change notification.
		/// </summary>
		private void SignalPropertyChanged(String propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			NotifyChanged();
		}

		#region IControlDescriptor Members

		public IControlDescriptor DeepCopy()
		{
			return new OfflineEditorButtonDescriptor(this);
		}

		/// <summary>
		/// When the control is bound to this descriptor, the binding is moved to the copy so that
		/// the control then follows the copy. The cast succeeds because only OfflineEditorButton
		/// instances are added to _bindings.
		/// </summary>
		public IControlDescriptor DeepCopy(Control control)
		{
			var copy = new OfflineEditorButtonDescriptor(this);
			if (_bindings.ContainsKey(control))
			{
				RemoveBindings(control as OfflineEditorButton);
				copy.AddBindings(control as OfflineEditorButton);
			}

			return copy;
		}

		/// <summary>
		/// Tag points the control back to this descriptor, and PageGuids gives the control its own
		/// array. Bindings are created only in design mode, so controls created otherwise are not
		/// kept in _bindings.
		/// </summary>
		public Control CreateControl(bool isInDesignMode, IServiceProvider serviceProvider)
		{
			var navigationButton = new OfflineEditorButton();
			navigationButton.Tag = this; 
			navigationButton.Bounds = _bounds;
			navigationButton.ButtonText = _buttonText;
			navigationButton.TextColor = _textColor;
			navigationButton.ButtonColor = _buttonColor;
			navigationButton.FontSize = _fontSize;
			navigationButton.Image = _image;
			navigationButton.EditorTitle = _editorTitle;
			navigationButton.DeviceName = _deviceName;
			navigationButton.PageGuids = PageGuids;
			navigationButton.DefaultPageGuid = _defaultPageGuid;
			navigationButton.ExecuteShutdownAndReset = _executeShutdownAndReset;
			navigationButton.ExecuteSaveValues = _executeSaveValues;

			if (isInDesignMode)
				AddBindings(navigationButton);

			return navigationButton;
		}
		#endregion

		#region Binding management

		/// <summary>
		/// The names listed are the same ones raised by SignalPropertyChanged. Binding the same
		/// button twice throws, because Dictionary.Add rejects a duplicate key.
		/// </summary>
		private void AddBindings(OfflineEditorButton offlineEditorButton)
		{
			offlineEditorButton.Disposed += OfflineEditorButton_Disposed;
			_bindings.Add(offlineEditorButton, new BindingCollection(
				this,
				offlineEditorButton,
				new String[] {"ButtonText", "EditorTitle", "Location", "Size", "TextColor", "ButtonColor", "FontSize", "Image",
												"DeviceName", "PageGuids", "DefaultPageGuid", "ExecuteShutdownAndReset", "ExecuteSaveValues"}));
		}

		private void RemoveBindings(OfflineEditorButton navigationButton)
		{
			navigationButton.Disposed -= OfflineEditorButton_Disposed;
			_bindings[navigationButton].Dispose();
			_bindings.Remove(navigationButton);
		}

		/// <summary>
		/// Removes the entry once a bound control is disposed, so _bindings does not keep disposed
		/// controls.
		/// </summary>
		private void OfflineEditorButton_Disposed(object sender, EventArgs e)
		{
			RemoveBindings(sender as OfflineEditorButton);
		}

		#endregion

		private readonly Dictionary<Control, BindingCollection> _bindings =
			new Dictionary<Control, BindingCollection>();


		public event PropertyChangedEventHandler PropertyChanged;


		/// <summary>
		/// Searches the text of this tool graph node for a search expression.
		/// </summary>
		/// <param name="searchExpression">The search expression.</param>
		/// <param name="options">The regular expression options to use.</param>
		/// <param name="parameterDocument">The parameter document relative to which the search is done.</param>
		/// <returns>A list of descriptions of the places where the search expression was found.</returns>
		public List<SearchResultItem> SearchText(string searchExpression, RegexOptions options,
			ISearchableParameterDocument parameterDocument)
		{
			var result = new List<SearchResultItem>();

			// Only ButtonText is searched, and searchExpression is used as a regular expression
			// pattern, so at most one result is returned.
			if (ButtonText != null && Regex.IsMatch(ButtonText.ToString(), searchExpression, options))
				result.Add(new SearchResultItem(false, ButtonText.ToString()));

			return result;
		}


		/// <summary>
		/// Adds the localization indices used to the given collection.
		/// </summary>
		/// <param name="indices">The collection.</param>
		public void AddLocalizationIndicesTo(ICollection<String> indices)
		{
			indices.Add(ButtonText.LocalizationIndex);
			indices.Add(EditorTitle.LocalizationIndex);
		}


		/// <summary>
		/// Queries the currently set default localized values and assigns new localization
		/// indices from the localization database accordingly.
		/// </summary>
		public void AssignLocalizationIndices()
		{
			// Both texts go through their setters, so this raises two property-change
			// notifications.
			ButtonText = new LocalizedString(ButtonText.DefaultText, LocalizationProvider.GetLocalizationIndex(null, ButtonText.DefaultText));
			EditorTitle = new LocalizedString(EditorTitle.DefaultText, LocalizationProvider.GetLocalizationIndex(null, EditorTitle.DefaultText));
		}


		/// <summary>
		/// Deletes localization indices. The corresponding values are regenerated with the (new) default texts.
		/// </summary>
		public void ClearLocalizationIndices()
		{
			ButtonText = new LocalizedString(ButtonText.DefaultText);
			EditorTitle = new LocalizedString(EditorTitle.DefaultText);
		}


		/// <summary>
		/// Colors are passed as System.Drawing colors, and IsShared comes from the Node base.
		/// </summary>
		public override void Specify(IGraphRenderer formatter)
		{
			formatter.RenderOfflineEditorButton(ButtonText, DeviceName, PageGuids,
				ButtonColor.DrawingColor, TextColor.DrawingColor, Image, FontSize,	Location, Size, IsShared);
		}
	}
}
