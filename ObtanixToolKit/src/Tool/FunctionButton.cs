using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Globalization;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ColorRepresentations;

namespace Obtanix.ToolKit.Tool
{
	/// <summary>
	/// Special button used for a function.
	/// </summary>
	[Designer(typeof(FunctionButtonDesigner))]
	public class FunctionButton : UserControl, IParameterDocumentUser, IParameterDocumentUserRegistryUser, IDeviceAssociate
	{
		/// <summary>
		/// The invocation parameter holds this value when the device is ready to run the function;
		/// any other non-negative value keeps the button disabled.
		/// </summary>
		private const int READY_VALUE = 0;
		private const string ImageKey = "Image";
		private const string ErrorImageKey = "ErrorImage";
		private const string RestrictedImageKey = "RestrictedImage";

		private LocalizedFunctionConfirmationMessage _confirmationMessage;
		private int _deviceValue;
		private IBasicParameter _invokeParameter;
		private IParameterPollingGroup _pollingGroup;
		private FunctionDescriptor _functionDescriptor;
		private IParameterDocument _parameterDocument;
		private Button _button;
		private ToolTip _toolTip;
		private IContainer _components;
		private LocalizedString _buttonText = new LocalizedString("Button");
		private SerializableColor _buttonColor = RunButton.BackColorDefault;
		private SerializableColor _textColor = RunButton.ForeColorDefault;
		private Dictionary<String, Image> _images = new Dictionary<string, Image>();
		/// <summary>
		/// Starts with no device and the null parameter name, so the button stays in its disabled
		/// design-time state until both are set.
		/// </summary>
		private ToolParameterName _toolFunctionName = new ToolParameterName((DeviceName)null, ParameterName.NullParameterName);

		/// <summary>
		/// This is raised when the ButtonText property has changed.
		/// </summary>
		public event EventHandler ButtonTextChanged;
		
		/// <summary>
		/// This is raised when the TextColor property has changed.
		/// </summary>
		public event EventHandler TextColorChanged;

		/// <summary>
		/// This is raised when the ButtonColor property has changed.
		/// </summary>
		public event EventHandler ButtonColorChanged;

		/// <summary>
		/// This is raised when the ConfirmationMessage property has changed.
		/// </summary>
		public event EventHandler ConfirmationMessageChanged;

		/// <summary>
		/// This is raised when the FontSize changes.
		/// </summary>
		public event EventHandler FontSizeChanged;

		/// <summary>
		/// This is raised when the ParameterName changes.
		/// </summary>
		public event EventHandler ParameterNameChanged;

		/// <summary>
		/// This is raised when the DeviceName changes.
		/// </summary>
		public event EventHandler DeviceNameChanged;

		/// <summary>
		/// This is raised when the image changes.
		/// </summary>
		public event EventHandler ImageChanged;
		
		/// <summary>
		/// Initializes a new instance of <see cref="FunctionButton"/>.
		/// </summary>
		public FunctionButton()
		{
			InitializeComponent();

			InitializeSecurityComponents();
		}

		/// <summary>
		/// Dispose event handler.
		/// </summary>
		/// <param name="disposing"><code>true</code> if disposing of the object.</param>
		protected override void Dispose(bool disposing)
		{
			// Guards against a second Dispose call unhooking the parameter again.
			if (!this.IsDisposed)
			{
				if (disposing)
				{
					if( _components != null )
					{
						_components.Dispose();
					}
					// Unhooks ValueUpdated and leaves the polling group so the device stops
					// calling into a disposed control.
					ParametersUnavailable(NullParameterPollingGroup.Singleton);
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent() 
		{
			this._button = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// _button
			// 
			this._button.AutoEllipsis = true;
			this._button.Dock = System.Windows.Forms.DockStyle.Fill;
			this._button.Enabled = false;
			this._button.FlatAppearance.BorderColor = System.Drawing.SystemColors.ButtonShadow;
			this._button.FlatAppearance.MouseDownBackColor = System.Drawing.SystemColors.Control;
			this._button.FlatAppearance.MouseOverBackColor = System.Drawing.SystemColors.Control;
			this._button.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this._button.Location = new System.Drawing.Point(0, 0);
			this._button.Name = "_button";
			this._button.Size = new System.Drawing.Size(113, 23);
			this._button.TabIndex = 0;
			this._button.Text = "Function";
			this._button.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this._button.UseMnemonic = false;
			// 
			// FunctionButton
			// 
			this.Controls.Add(this._button);
			this.Name = "FunctionButton";
			this.Size = new System.Drawing.Size(113, 23);
			this.ResumeLayout(false);

		}

		private bool CanSetProperties
		{
			get
			{
				// An enabled button with no parameter means ParametersAvailable ran but the lookup
				// failed; a disabled one is simply not connected yet and may still be styled.
				if (_invokeParameter == null && _button.Enabled)
				{
					SetInErrorState("This parameter could not be found.");
					return false;
				}

				// While restricted, the appearance properties must not overwrite the "Not
				// Authorized" text and image.
				if ( _invokeParameter != null && _invokeParameter.IsReadRestricted )
				{
					SetRestrictedState();
					return false;
				}

				return true;
			}
		}

		/// <summary>
		/// This is the properly to get or set the name of the device that contains the parameter.
		/// </summary>
		[DisplayName( "Device" )]
		[Description( "The name of the device that provides the parameter." )]
		[Editor( typeof( DeviceNameEditor ), typeof( UITypeEditor ) )]
		[Category( "Data" )]
		public DeviceName DeviceName
		{
			get
			{
				return _toolFunctionName.DeviceName;
			}

			set
			{
				_toolFunctionName.DeviceName = value;

				SetButtonProperties();

				if (DeviceNameChanged != null)
				{
					DeviceNameChanged(this, new EventArgs());
				}
			}
		}

		/// <summary>
		/// This is the property to obtain the function name used my this 
		/// <see cref="FunctionButton"/> to act as a front panel button.
		/// </summary>
		[Category("Data")]
		[Description("The name of the parameter associated with this component. The name is hiearchical and the parts of the name are separated with a period ('.').  Periods within a name are represented with two periods ('..'). Parameter names are defined by the device application.")]
		[DisplayName("Function Name")]
		public ParameterName ParameterName
		{
			get
			{
				return _toolFunctionName.ParameterName;
			}
			set
			{
				_toolFunctionName.ParameterName = value;

				SetButtonProperties();

                if (ParameterNameChanged != null)
				{
					ParameterNameChanged(this, new EventArgs());
				}
			}
		}

		/// <summary>
		/// This is the property to obtain the size of the button's font.
		/// </summary>
		[Category("Appearance")]
		[DisplayName("Font Size")]
		[Description("The font point size for the text on the button.")]
		[DefaultValue( 8.25f )]
		public Single FontSize
		{
			get
			{
				return _button.Font.Size;
			}
			set
			{
				// Only the size changes; the font family is kept.
				_button.Font = new Font(_button.Font.FontFamily, value);

				if (FontSizeChanged != null)
				{
					FontSizeChanged(this, new EventArgs());
				}
			}
		}

		/// <summary>
		/// This is the image to use when the underlying function write value is true.
		/// </summary>
		[Category("Appearance")]
		[Editor(typeof(ImagePropertyEditor), typeof(UITypeEditor))]
		[Description("The image to display on the button when the underlying value is true.")]
		public Image Image
		{
			get
			{
				Image image;
				_images.TryGetValue(ImageKey, out image);

				return image;
			}
			set
			{
                // Setting null removes the image, so the getter then returns null.
                if (_images.ContainsKey(ImageKey))
                {
                    _images.Remove(ImageKey);
                }

				if (value != null)
				{
					_images.Add(ImageKey, value);
				}

				SetImage();

				if (ImageChanged != null)
				{
					ImageChanged(this, new EventArgs());
				}
			}
		}

		/// <summary>
		/// This is the text used by the underlying button.
		/// </summary>
		[DisplayName("Button Text")]
		[Category("Appearance")]
		[Description("Text for the button.")]
		public LocalizedString ButtonText
		{
			get
			{
				return _buttonText;
			}
			set
			{
				_buttonText = value;

				SetButtonProperties();

				if (ButtonTextChanged != null)
				{
					ButtonTextChanged(this, new EventArgs());
				}
			}
		}

		/// <summary>
		/// Color of the button text.
		/// </summary>
		[DisplayName("Text Color")]
		[SystemColorName( KnownColor.ControlText )]
		[Category("Appearance")]
		[Description("Color of the button text.")]
		public SerializableColor TextColor
		{
			get
			{
				return _textColor;
			}
			set
			{
				_textColor = value;

				SetButtonProperties();

				if (TextColorChanged != null)
				{
					TextColorChanged(this, new EventArgs());
				}
			}
		}

		/// <summary>
		/// Color of the button
		/// </summary>
		[SystemColorName( KnownColor.Control )]
		[DisplayName("Button Color")]
		[Category("Appearance")]
		[Description("Color of the button.")]
		public SerializableColor ButtonColor
		{
			get
			{
				return _buttonColor;
			}
			set
			{
				_buttonColor = value;

				SetButtonProperties();

				if (ButtonColorChanged != null)
				{
					ButtonColorChanged(this, new EventArgs());
				}
			}
		}

	    /// <summary>
		/// This is the confirmation message used by the run button.
		/// </summary>
		[Description( "The confirmation message to be displayed to the user after pressing the button.")]
		[DisplayName( "Confirmation Message" )]
		[Category( "Appearance" )]
		public LocalizedFunctionConfirmationMessage ConfirmationMessage
		{
			get
			{
				return _confirmationMessage;
			}
			set
			{
				_confirmationMessage = value;

				if (ConfirmationMessageChanged != null)
				{
					ConfirmationMessageChanged(this, new EventArgs());
				}
			}
		}

		/// <summary>
		/// This method initializes the underlying components that support this <see cref="UserControl"/>'s security features.
		/// </summary>
		private void InitializeSecurityComponents()
		{
			if (_components == null)
			{
        		_components = new System.ComponentModel.Container();
			}

			// The tooltip is owned by _components, so it is disposed with the control.
			_toolTip = new System.Windows.Forms.ToolTip( _components );
			_toolTip.ShowAlways = true;

			// Add error and restricted error images 
			_images.Add(ErrorImageKey, ComponentImageList.Singleton.Images[0]);
			// Index 0 must be the error image and index 1 the restricted image in the shared list.
			_images.Add(RestrictedImageKey, ComponentImageList.Singleton.Images[1]);
		}

		#region IParameterDocumentUser Members
		/// <summary>
		/// This method implements the <see cref="IParameterDocumentUser.ParametersAvailable"/> to open the device which contains the parameters being displayed.
		/// </summary>
		/// <param name="paramDocument">The <see cref="ParameterDocument"/> responsible for the parameters displayed.</param>
		/// <param name="pollingGroup">The <see cref="ParameterPollingGroup"/> responsible for the parameters displayed.</param>
		public void ParametersAvailable( IParameterDocument paramDocument, IParameterPollingGroup pollingGroup )
		{
			// Enable the button.
			_button.Enabled = true;

			// Obtain the invocation parameter.
			_functionDescriptor = paramDocument.FunctionDescriptor( _toolFunctionName.ParameterName ) as FunctionDescriptor;
			if (_functionDescriptor == null)
			{
				SetInErrorState("The function is not available from the device's application program.");
				return;
			}

			// The invocation parameter is looked up by the function name plus the descriptor's own
			// invoke parameter name.
			_invokeParameter = paramDocument.FunctionParameter( _toolFunctionName.ParameterName, _functionDescriptor.InvokeParameterDescriptor.Name );

			// Stored before the checks below, so a failed check still leaves the document set.
			_parameterDocument = paramDocument;

			// If the invocation parameter is unavailable or hidden.
			if( _invokeParameter == null || _invokeParameter.IsHidden )
			{
				SetInErrorState("The function's invocation parameter is not available from the device's application program.");
				return;
			}

			// ParameterIsCompatible dereferences _invokeParameter, so it must come after the null
			// check above.
			if( !ParameterIsCompatible )
			{
				SetInErrorState( "The function's invocation parameter is not compatible with this component." );
				return;
			}

			// The final state and value subscription are decided by the security level, which also
			// handles the restricted case.
			SecurityLevelChanged( pollingGroup );
		}

		/// <summary>
		/// This method implements the <see cref="IParameterDocumentUser.ParametersUnavailable"/> to remove event handlers.
		/// </summary>
		/// <param name="pollingGroup">The <see cref="ParameterPollingGroup" /> responsible for the given parameters.</param>
		public void ParametersUnavailable( IParameterPollingGroup pollingGroup )
		{
			// No use keeping the value updated when unavailable.
			if( _invokeParameter != null )
			{
				_invokeParameter.ValueUpdated -= ValueUpdated;
				// Removal is keyed by this instance, matching the add in SecurityLevelChanged.
				_invokeParameter.RemoveFromPollingGroup( pollingGroup, this );
				_invokeParameter = null;
			}

			_parameterDocument = null;

			// Disable the run button.
			_button.Enabled = false;

			// Returm to the normal state.
			SetNormalState();
		}

		/// <summary>
		/// This  method implements the <see cref="IParameterDocumentUser.SecurityLevelChanged"/> to update the state of this user.
		/// </summary>
		/// <param name="pollingGroup">The <see cref="ParameterPollingGroup"/> for the underlying parameters.</param>
		public void SecurityLevelChanged( IParameterPollingGroup pollingGroup )
		{
			if( _invokeParameter == null )
			{
				return;
			}

			// Either restriction blocks the function, since it needs reading for readiness and
			// writing to invoke.
			if( _invokeParameter.IsReadRestricted || _invokeParameter.IsWriteRestricted )
			{
				SetRestrictedState();

				// No use keeping value updated when restricted.
				_invokeParameter.ValueUpdated -= ValueUpdated;
				_invokeParameter.RemoveFromPollingGroup( pollingGroup, this );
			}
			else
			{
				SetNormalState();

                // Add event handler for invoking function when button is pressed.
                _button.Click -= _button_Click;
                _button.Click += _button_Click;

				_invokeParameter.ValueUpdated += ValueUpdated;
				_invokeParameter.RemoveFromPollingGroup( pollingGroup, this );
				_invokeParameter.AddToPollingGroup( pollingGroup, this );
				_pollingGroup = pollingGroup;
			}
		}
        #endregion

		#region IParameterDocumentUserRegistryUser Members
		/// <summary>
		/// Registers this component as a parameter document user.
		/// </summary>
		/// <param name="registrationService">The registry to register with.</param>
		/// <param name="pollingGroupProvider">The provider of the polling group.</param>
		public void Register( ParameterDocumentUserRegistry registrationService, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider )
		{
			registrationService.RegisterParameterDocumentUser( this, pollingGroupProvider );
		}

		/// <summary>
		/// Unregisters this component as a parameter document user.
		/// </summary>
		/// <param name="registrationService">The registry to unregister from.</param>
		public void Unregister( ParameterDocumentUserRegistry registrationService )
		{
			registrationService.UnregisterParameterDocumentUser( this );
		}
		#endregion

		/// <summary>
		/// Requires a non-null _invokeParameter; callers check this first.
		/// </summary>
		private bool ParameterIsCompatible
		{
			get
			{
				// The invocation parameter must be a writeable integer.
				return _invokeParameter.IsWriteable && _invokeParameter.Descriptor.DataTypeDescriptor is IntegerDescriptor;
			}
		}

		private void SetNormalState()
		{
			// Clear the tooltip
			_toolTip.SetToolTip(this._button, string.Empty );

			// Indicate no error.
			_button.FlatStyle = FlatStyle.Standard;
		}

		private void SetInaccessibleState( string buttonText, string toolTipText, string imageKey )
		{
			// A simple error indication
			this._button.FlatStyle = FlatStyle.Flat;
			this._button.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// Throws KeyNotFoundException if imageKey was not added in
			// InitializeSecurityComponents.
			this._button.Image = _images[imageKey];
			this._button.Text = buttonText;
			this._button.BackColor = SystemColors.Control;
			this._button.ForeColor = SystemColors.ControlText;
			// Visual styles are used again so the system look replaces any custom colors.
			this._button.UseVisualStyleBackColor = true;
			_toolTip.SetToolTip(this._button, toolTipText);

			// Remove event handler for button click.
			this._button.Click -= _button_Click;
		}

		private void SetInErrorState( string error )
		{
			// Clearing these stops later ValueUpdated, WriteFinished and WriteFailed calls from
			// re-enabling the button.
			_functionDescriptor = null;
			_invokeParameter = null;

			SetInaccessibleState( "Error", error, ErrorImageKey );
		}

		private void SetRestrictedState()
		{
            SetInaccessibleState("Not Authorized", "The current security level does not allow access to this function.", RestrictedImageKey);
		}

		private void SetButtonProperties()
		{
			if( !CanSetProperties )
			{
				return;
			}

			// With no text the image is centred; otherwise it sits left of the text.
			if( LocalizedString.IsNullOrEmpty( _buttonText ) )
			{
				_button.ImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
			}
			else
			{
				_button.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			}

			_button.Text = _buttonText.ToString();
			_button.BackColor = _buttonColor.DrawingColor;
			_button.ForeColor = _textColor.DrawingColor;
			// Only the default Control color turns visual styles back on; a custom color keeps
			// UseVisualStyleBackColor as it was.
			if( _button.BackColor.ToKnownColor() == KnownColor.Control )
			{
				_button.UseVisualStyleBackColor = true;
			}

			SetImage();
		}

		private void SetImage()
		{
			if( !CanSetProperties )
			{
				return;
			}

			// Look up the image that should be set.
			Image image = null;

            // Only the user image is shown here; the error and restricted images are set only
            // through SetInaccessibleState.
            if (_images.ContainsKey(ImageKey))
            {
                image = _images[ImageKey];
            }

			_button.Image = image;
		}

		/// <summary>
		/// This method overrides <see cref="Control.OnCreateControl"/>.
		/// </summary>
		protected override void OnCreateControl()
		{
			base.OnCreateControl();

		}

		private void ValueUpdated(IUpdateValue parameter)
		{
			if( _invokeParameter == null )
			{
				return;
			}

			if( !_invokeParameter.IsValued )
			{
				_invokeParameter.ValueUpdated -= ValueUpdated;
				if( _pollingGroup != null )
				{
					_invokeParameter.RemoveFromPollingGroup( _pollingGroup, this );
				}
				SetInErrorState( "Value Unavailable" );
				return;
			}

			// Reapplies the user appearance after an error or restricted state has replaced it.
			SetNormalState();
			SetButtonProperties();

			// The value is formatted and parsed with the same culture; IntegerDescriptor was
			// checked in ParameterIsCompatible, but a value outside the int range would throw
			// here.
			int value = int.Parse( _invokeParameter.ValueAsString( "g", CultureInfo.CurrentCulture ) );
			// Example: 0 enables the button, 1 disables it while the device is busy.
			_button.Enabled = ( value == READY_VALUE || value < 0 );

			// The stored value is updated only when it changes.
			if( _deviceValue == value )
			{
				return;
			}

			_deviceValue = value;
			if( value < 0 )
			{
				// A negative value enables the button as well.
				_button.Enabled = true;
			}
		}

		private void _button_Click(object sender, EventArgs e)
		{
			// Disabled at once so a second click cannot start another write before this one ends.
			_button.Enabled = false;

			// The descriptor member is spelled RequiresConformation.
			if (_functionDescriptor.RequiresConformation)
			{
				string confirmation = LocalizedFunctionConfirmationMessage.Get( _confirmationMessage, _functionDescriptor ).ToString();
				if (MessageBox.Show(this.ParentForm,
					confirmation,
                    _buttonText.ToString(),
					MessageBoxButtons.YesNo,
					MessageBoxIcon.Exclamation,
					MessageBoxDefaultButton.Button2) != DialogResult.Yes)
				{
					// A declined confirmation re-enables the button the same way a finished write
					// does.
					WriteFinished();
					return;
				}
			}
			// Write default value
			new FunctionWrite(_functionDescriptor, null, WriteFinished, WriteFailed, _parameterDocument, this, null);
		}

		private void WriteFinished()
		{
			// The parameter may have been cleared by an error or by ParametersUnavailable while
			// the write was pending; the button then stays disabled.
			if( _invokeParameter == null )
			{
				return;
			}

			_button.Enabled = true;
		}

		private void WriteFailed(String error)
		{
			// The error is shown even when the parameter has since been cleared.
			MessageBox.Show(this.ParentForm, error, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			
			if( _invokeParameter == null )
			{
				return;
			}

			_button.Enabled = true;
		}
	}
}
