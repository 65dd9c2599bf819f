using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;

using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Tool.Trending;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Provides an LED representing the value of a boolean parameter.
    /// Generally inherited from <see cref="UserControl"/>.
    /// </summary>
    [Designer( typeof(RowDesigner) )]
    public class LedRow : UserControl, IParameterDocumentUser, IParameterDocumentUserRegistryUser, IServiceProvider, IParameterGroupRow, IDeviceAssociate
    {
        IBasicParameter _parameter;

        MenuItem _addToTrendMenuItem;

        ContextMenu _contextMenu = new ContextMenu();

        ToolParameterName _toolParameterName = new ToolParameterName(null, ParameterName.NullParameterName);

        OrientableLabel _identifierLabel;

        LED _led;

        Localize.LocalizedString _identifier;

        /// <summary>
        /// When <see langword="true" />, the value of the parameter is updated at a predefined rate, otherwise
        /// the value is only requested once.
        /// </summary>
        bool _updateContinuously = true;

        /// <summary>
        /// A value of <see langword="true" /> indicates that true/false and colors are swapped
        /// </summary>
        bool _reverseLogic;

        Label _iconLabel;


        ToolTip _toolTip;

        System.ComponentModel.IContainer _components;
        /// <summary>
        /// Fired when the row's identifier changes.
        /// </summary>
        public event EventHandler IdentifierChanged;


        #region ParameterName Changed
        /// <summary>
        /// Fired when the row's parameter name changes.
        /// </summary>
        public event EventHandler ParameterNameChanged;


        #endregion

        #region Device Name Changed
        /// <summary>
        /// Fired when the device changes on which the parameter is defined.
        /// </summary>
        public event EventHandler DeviceNameChanged;


        #endregion

        #region UpdateContinuously Changed
        /// <summary>
        /// Fired when the value of <see cref="UpdateContinuously" /> changes.
        /// </summary>
        public event EventHandler UpdateContinuouslyChanged;


        #endregion

        /// <summary>
        /// Fired when the value of <see cref="TrueColor" /> changes.
        /// </summary>
        public event EventHandler TrueColorChanged;

        /// <summary>
        /// Fired when the value of <see cref="FalseColor" /> changes.
        /// </summary>
        public event EventHandler FalseColorChanged;

        #region ReverseLogic Changed
        /// <summary>
        /// Fired when the value of <see cref="ReverseLogic" /> changes.
        /// </summary>
        public event EventHandler ReverseLogicChanged;


        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="LedRow"/> class.
        /// </summary>
        public LedRow()
        {
            InitializeComponent();
            ResizeRedraw = true;
            // Must follow InitializeComponent, which creates the _identifierLabel that receives
            // the menu.
            SetupContextMenu();
            // Must follow InitializeComponent, which creates _iconLabel.
            _iconLabel.ImageList = ComponentImageList.Singleton;
        }

        /// <summary>
        /// Releases all resources used by the <see cref="LedRow" />
        /// </summary>
        /// <param name="disposing">If true, release managed resources</param>
        protected override void Dispose(bool disposing)
        {
            // Guards against running the cleanup twice.
            if( !IsDisposed )
            {
                if( disposing )
                {
                    if( _components != null )
                    {
                        _components.Dispose();
                    }
                    // Unsubscribes from ValueUpdated and leaves polling before disposal, so no
                    // value callbacks reach a disposed control. The null polling group stands in
                    // for the group that is no longer known here.
                    ParametersUnavailable( NullParameterPollingGroup.Singleton );
                }
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent()
        {
            _components = new System.ComponentModel.Container();
            _iconLabel = new System.Windows.Forms.Label();
            _identifierLabel = new OrientableLabel();
            _toolTip = new System.Windows.Forms.ToolTip( _components );
            _led = new LED();
            SuspendLayout();

            // _iconLabel
            _iconLabel.BackColor = System.Drawing.Color.Transparent;
            _iconLabel.Location = new System.Drawing.Point( 0, 6 );
            _iconLabel.Name = "_iconLabel";
            _iconLabel.Size = new System.Drawing.Size( 16, 16 );
            _iconLabel.TabIndex = 0;
            _iconLabel.Visible = false;

            // _identifierLabel
            _identifierLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
            _identifierLabel.BackColor = System.Drawing.SystemColors.Control;
            _identifierLabel.Location = new System.Drawing.Point( 17, 0 );
            _identifierLabel.Name = "_identifierLabel";
            _identifierLabel.Size = new System.Drawing.Size( 372, 25 );
            _identifierLabel.TabIndex = 2;
            _identifierLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            _identifierLabel.TextFormat = OrientableLabel.StringFormats.NoClip;
            _identifierLabel.UseMnemonic = false;

            // _toolTip
            _toolTip.ShowAlways = true;

            // _led
            _led.Enabled = false;
            _led.IsTrue = false;
            _led.Location = new System.Drawing.Point( 0, 6 );
            _led.Name = "_led";
            _led.FalseColor = Color.DarkRed;
            _led.TrueColor = Color.Red;
            _led.Size = new System.Drawing.Size( 16, 16 );
            _led.TabIndex = 3;

            // LedRow
            BackColor = System.Drawing.SystemColors.Control;
            Controls.Add( _led );
            Controls.Add( _identifierLabel );
            Controls.Add( _iconLabel );
            Margin = new Padding( 5, 2, 5, 2 );
            Name = "LedRow";
            Size = new System.Drawing.Size( 392, 26 );
            ResumeLayout( false );
        }

        /// <summary>
        /// <see cref="Control.OnCreateControl"/>
        /// </summary>
        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            // Stretches the label from the icon's left edge to the right margin. For example, 392
            // - 0 - (5 + 5) gives 382.
            _identifierLabel.Width = Width - _iconLabel.Left - (Margin.Left + Margin.Right);
        }

        #region IParameterDocumentUser Members

        /// <summary>
        /// The name of the device that provides the parameter.
        /// </summary>
        [Category( "Data" ), Description( "The name of the device that provides the parameter." )]
        [Editor( typeof(DeviceNameEditor), typeof(System.Drawing.Design.UITypeEditor) )]
        [DisplayName( "Device" )]
        public DeviceName DeviceName
        {
            get
            {
                return _toolParameterName.DeviceName;
            }
            set
            {
                _toolParameterName.DeviceName = value;
                // The event fires on every assignment, even when the value is unchanged.
                if( DeviceNameChanged != null )
                {
                    DeviceNameChanged( this, new EventArgs() );
                }
            }
        }

        /// <summary>
        /// The name of the parameter associated with this component.  The name is hiearchical and the parts of the 
        /// the name are separated with a period ('.').  Periods within a name are represented with two periods ('..').
        /// Parameter names are defined by the device application.
        /// </summary>
        [Category( "Data" )]
        [Description( "The name of the parameter associated with this component." +
                      " The name is hiearchical and the parts of the name" +
                      " are separated with a period ('.')." +
                      "  Periods within a name are represented with two periods ('..')." +
                      " Parameter names are defined by the device application."
        )]
        [DisplayName( "Parameter Name" )]
        public ParameterName ParameterName
        {
            get
            {
                return _toolParameterName.ParameterName;
            }
            set
            {
                _toolParameterName.ParameterName = value;
                if( ParameterNameChanged != null )
                {
                    ParameterNameChanged( this, new EventArgs() );
                }
            }
        }


        /// <summary>
        /// Sets up the right click context menu.
        /// </summary>
        private void SetupContextMenu()
        {
            // Inserted at index 0 so it is always the first entry.
            _addToTrendMenuItem = new MenuItem( "Add to trend", AddToTrendClicked );
            _contextMenu.MenuItems.Add( 0, _addToTrendMenuItem );
            _identifierLabel.ContextMenu = _contextMenu;
        }


        #endregion 

        #region IParameterPollingGroupUser Members

        /// <summary>
        /// Identifies a parameter for the LED representation.
        /// </summary>
        /// <param name="paramDocument">The IParameterDocument to get the parameter(s) from.</param>
        /// <param name="pollingGroup">The IParameterPollingGroup to put the polled parameters in.</param>
        public void ParametersAvailable( IParameterDocument paramDocument, IParameterPollingGroup pollingGroup )
        {
            // Re-enabled on every attach. ParametersUnavailable disables it again.
            _identifierLabel.Enabled = true;
            _parameter = paramDocument.Parameter( _toolParameterName.ParameterName );
            // A hidden parameter is handled the same way as a missing one.
            if( _parameter == null || _parameter.IsHidden )
            {
                SetInErrorState( "The parameter is not available from the device's application program." );
                return;
            }
            // ParameterIsCompatible reads _parameter.Descriptor, so it must run after the null
            // check above.
            if( !ParameterIsCompatible )
            {
                SetInErrorState( "The parameter is not compatible with this component." );
                return;
            }
            // Subscription and polling happen only here, and only after the checks above pass.
            // Both error paths leave the row with no handler attached.
            SecurityLevelChanged( pollingGroup );
        }

        /// <summary>
        /// Releases the reference to the parameter in the <paramref name="pollingGroup"/>.
        /// </summary>
        /// <param name="pollingGroup">The parameter polling group.</param>
        public void ParametersUnavailable( IParameterPollingGroup pollingGroup )
        {
            if (_parameter != null)
            {
                _parameter.ValueUpdated -= ValueUpdated;
                _parameter.RemoveFromPollingGroup(pollingGroup, this);
                _parameter = null;
            }
            _identifierLabel.Enabled = false;
            _iconLabel.Visible = false;
            _led.Enabled = false;
            // With no parameter, the LED stays visible but disabled, and the icon is hidden.
            _led.Visible = true;
        }

        /// <summary>
        /// Make connection with parameter if identifier has sufficient privilege.
        /// </summary>
        /// <param name="pollingGroup">The parameter polling group.</param>
        public void SecurityLevelChanged( IParameterPollingGroup pollingGroup )
        {
            if( _parameter == null )
                return;
            if( _parameter.IsReadRestricted )
            {
                _iconLabel.ImageIndex = 1;
                _iconLabel.Visible = true;
                _toolTip.SetToolTip( _iconLabel, "The current security level does not allow read access to this value." );
                _led.Visible = false;
                _addToTrendMenuItem.Enabled = false;
                // Removing a handler that was never added is a no-op for C# events, so this is
                // valid even if the row was not subscribed.
                _parameter.ValueUpdated -= ValueUpdated;
                _parameter.RemoveFromPollingGroup( pollingGroup, this );
            }
            else
            {
                _iconLabel.Visible = false;
                _iconLabel.ImageIndex = -1;
                _toolTip.SetToolTip( _iconLabel, string.Empty );
                _led.Visible = true;
                _addToTrendMenuItem.Enabled = true;
                _parameter.ValueUpdated += ValueUpdated;
                _parameter.RemoveFromPollingGroup( pollingGroup, this );
                // UpdateContinuously is read only here. Changing it takes effect the next time
                // this method runs, not immediately.
                if( _updateContinuously )
                _parameter.AddToPollingGroup( pollingGroup, this );
                else
                _parameter.UpdateValue();
            }
        }

        #endregion

        #region IParameterDocumentUserRegistryUser Members

        /// <summary>
        /// Registers this row with the <see cref="ParameterDocumentUserRegistry" />.
        /// </summary>
        /// <param name="registrationService">The <see cref="ParameterDocumentUserRegistry" />.</param>
        /// <param name="pollingGroupProvider">The method that provides the <see cref="IParameterPollingGroup" />.</param>
        public void Register( ParameterDocumentUserRegistry registrationService,
                ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider )
        {
            registrationService.RegisterParameterDocumentUser( this, pollingGroupProvider );
        }

        /// <summary>
        /// Unregisters this row from the <see cref="ParameterDocumentUserRegistry" />.
        /// </summary>
        /// <param name="registrationService">The <see cref="ParameterDocumentUserRegistry" />.</param>
        public void Unregister( ParameterDocumentUserRegistry registrationService )
        {
            registrationService.UnregisterParameterDocumentUser( this );
        }

        #endregion

        /// <summary>
        /// indicates if the parameter referred to by <see cref="ParameterName"/> is compatible with the component representation.
        /// </summary>
        private bool ParameterIsCompatible
        {
            get
            {
                return _parameter.Descriptor.DataTypeDescriptor is BooleanDescriptor;
            }
        }

        /// <summary>
        /// Puts the row into an error state, with the reason indicated by the <paramref name="error"/>
        /// parameter.
        /// </summary>
        /// <param name="error">A string indicating the reason the row is in error.</param>
        private void SetInErrorState( string error )
        {
            // Clearing the reference makes ValueUpdated, SecurityLevelChanged and
            // ParametersUnavailable do nothing until the next ParametersAvailable.
            _parameter = null;
            // Image index 0 marks an error or unavailable value. Index 1 marks a read restriction.
            // Both index into ComponentImageList.Singleton.
            _iconLabel.ImageIndex = 0;
            _iconLabel.Visible = true;
            _toolTip.SetToolTip( _iconLabel, error );
            _led.Visible = false;
            _addToTrendMenuItem.Enabled = false;
        }

        /// <summary>
        /// Updates the LED to represent the value of the parameter.
        /// </summary>
        /// <param name="parameter">The parameter whose value has been updated.</param>
        private void ValueUpdated(IUpdateValue parameter)
        {
            // Also reached from the colour setters before any parameter is connected or after an
            // error state.
            if( _parameter == null )
            {
                return;
            }
            // An unvalued parameter hides the LED but leaves its Enabled state as it was.
            if( !_parameter.IsValued )
            {
                DisplayValueUnavailable();
                return;
            }
            _iconLabel.Visible = false;
            _iconLabel.ImageIndex = -1;
            _toolTip.SetToolTip( _iconLabel, string.Empty ); 
            _led.Visible = true;
            _led.Enabled = true;
            // The LED is lit only when the string form exactly equals bool.TrueString ("True");
            // string.Equals is ordinal and case-sensitive, so "true", "1" or any other text shows
            // as false.
            bool isTrue = _parameter.ValueAsString( null, null ).Equals( bool.TrueString );
            // Reversal flips only which state is shown. TrueColor and FalseColor keep their
            // meaning: TrueColor is used whenever the displayed state is true.
            if( _reverseLogic )
                isTrue = !isTrue;
            _led.IsTrue = isTrue;
        }

        /// <summary>
        /// Sets the indicator to display a "value unavailable" icon.
        /// </summary>
        private void DisplayValueUnavailable()
        {
            _iconLabel.ImageIndex = 0;
            _iconLabel.Visible = true;
            _toolTip.SetToolTip( _iconLabel, "Value Unavailable" );
            _led.Visible = false;
        }

        /// <summary>
        /// Forwards a request for trending to the <see cref="ITrendService" />.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void AddToTrendClicked( object sender, EventArgs e )
        {
            // Services are resolved through the parent chain in GetService. With no provider
            // found, the click does nothing.
            ITrendService trendService = (ITrendService)GetService( typeof( ITrendService ) );
            if( trendService == null || _parameter == null )
                return;
            trendService.Add( _toolParameterName, _parameter.Descriptor , Identifier,new Localize.LocalizedString(string.Empty),LocalizedEnumeration.NullLocalizedEnumeration);
        }

        /// <summary>
        /// Gets the identifier of the object to display for the user.
        /// </summary>
        [Category( "Appearance" )]
        [Description( "A more descriptive name for the parameter." )]
        public LocalizedString Identifier
        {
            get
            {
                return _identifier;
            }
            set
            {
                _identifier = value;
			    _identifierLabel.Text = _identifier.ToString();
                if( IdentifierChanged != null )
                {
                    IdentifierChanged( this, new EventArgs() );
                }
            }
        }

        /// <summary>
        /// <para>Gets or sets the color of the LED when the boolean parameter is true.  Must be a valid
        /// color name as defined in the <see cref="Color"/> class</para>
        /// </summary>
        [Category( "Appearance" )]
        [Description( "The color of the LED when the value is true." )]
        public SerializableColor TrueColor
        {
            get
            {
                return new SerializableColor( _led.TrueColor );
            }
            set
            {
                _led.TrueColor = value.DrawingColor;
                // Repaints at once with the new colour from the parameter's last value. When no
                // parameter is connected, ValueUpdated returns early, so only the LED's colour is
                // stored.
                ValueUpdated( _parameter );
                if( TrueColorChanged != null )
                {
                    TrueColorChanged( this, new EventArgs() );
                }
            }
        }

        /// <summary>
        /// <para>Gets or sets the color of the LED when the boolean parameter is false.  Must be a valid
        /// color name as defined in the <see cref="Color"/> class</para>
        /// </summary>
        [Category( "Appearance" )]
        [Description( "The color of the LED when the value is false." )]
        public SerializableColor FalseColor
        {
            get
            {
                return new SerializableColor( _led.FalseColor );
            }
            set
            {
                _led.FalseColor = value.DrawingColor;
                // Repaints at once with the new colour from the parameter's last value. Without a
                // connected parameter, only the LED's colour is stored.
                ValueUpdated( _parameter );
                if( FalseColorChanged != null )
                {
                    FalseColorChanged( this, new EventArgs() );
                }
            }
        }

        /// <summary>
        /// If true the value of the parameter is requested at a predefined rate.
        /// </summary>
        [Category( "Behavior" )]
        [Description( "If set to True, causes the parameter value to be updated at a predefined rate." )]
        public bool UpdateContinuously
        {
            get
            {
                return _updateContinuously;
            }
            set
            {
                _updateContinuously = value;
                if( UpdateContinuouslyChanged != null )
                {
                    UpdateContinuouslyChanged( this, new EventArgs() );
                }
            }
        }


        [Category( "Behavior" )]
        [DefaultValue( false )]
        [Description( "If set to True, on means false and off means true." )]
        public bool ReverseLogic
        {
            get
            {
                return _reverseLogic;
            }
            set
            {
                // An unchanged value sends no device request and raises no event.
                if( value == _reverseLogic )
                    return;
                _reverseLogic = value;
                // Asks for a fresh value so that ValueUpdated runs again and applies the new
                // logic. Without a parameter, the setting takes effect on the next update.
                if( _parameter != null )
                    _parameter.UpdateValue();
                if( ReverseLogicChanged != null )
                {
                    ReverseLogicChanged( this, new EventArgs() );
                }
            }
        }

        #region IServiceProvider Members

        /// <summary>
        /// Gets the service object of the specified type.
        /// </summary>
        /// <param name="serviceType">An object that specifies the type of service
        /// object to get.</param>
        /// <returns>A <see cref="T:System.Object" /> that implements the service.
        /// This member will return null if the <see cref="T:System.IServiceProvider" />
        /// cannot create the service.</returns>
        public object GetService( Type serviceType )
        {
            // Returns null when there is no parent or the parent is not an IServiceProvider.
            // Otherwise the request goes up the chain of containing controls.
            IServiceProvider serviceProvider = Parent as IServiceProvider;
            if( serviceProvider == null )
            {
                return null;
            }
            return serviceProvider.GetService( serviceType );
        }

        #endregion

        #region IParameterGroupRow interface



        /// <summary>
        /// When used in a parameter group, this property gets the minimum width the row can have.
        /// The parameter group will not allow this row to have a width smaller than this.
        /// </summary>
        /// <value>This property represents the minimum width the row can have in pixels.</value>
        [Browsable( false )]
        public int MinimumWidth
        {
            get
            {
                // The minimum equals the preferred width, so a group never narrows the row below
                // its caption.
                return PreferredWidth;
            }
        }


        /// <summary>
        /// When used in a parameter group, this property gets the preferred width the row would like to have.
        /// </summary>
        /// <value>This property represents the preferred width the row would like to have in pixels.</value>
        [Browsable( false )]
        public int PreferredWidth
        {
            get
            {
                using( Graphics g = CreateGraphics() )
                {
                    // Caption width plus 20 pixels. For example, a caption 100 pixels wide gives 120.
                    return (int)g.MeasureString( _identifierLabel.Text, _identifierLabel.Font ).Width + 20;
                }
            }
        }

        /// <summary>
        /// When used in a parameter group, this property gets or sets the horizontal
        /// coordinate of where the value component should be drawn.  
        /// </summary>
        /// <value>This property represents the horizontal coordinate of the value component's left edge in pixels.</value>
        [Browsable( false )]
        public int ValueComponentLeftEdge
        {
            get
            {
                // The LED sits left of the label, so the value edge is reported as the full width.
                // The setter ignores any value assigned.
                return Width;
            }
            set { }
        }



        /// <summary>
        /// Always returns the width of the row
        /// </summary>
        [Browsable( false )]
        public int PreferredValueComponentLeftEdge
        {
            get
            {
                return Width;
            }
        }

        /// <summary>
        /// Does nothing
        /// </summary>
        public void AddRowResizeRequestListener( RowResizeRequestListener listener )
        {
        }

        /// <summary>
        /// Does nothing
        /// </summary>
        public void RemoveRowResizeRequestListener( RowResizeRequestListener listener )
        {
        }

        #endregion

        /// <summary>
        /// The 3 types of colors supported by the LED Row.
        /// </summary>
        public enum LedColor
        {
            /// <summary>
            /// Red Color
            /// </summary>
            Red, 
            /// <summary>
            /// Yellow Color
            /// </summary>
            Yellow, 
            /// <summary>
            /// Green Color
            /// </summary>
            Green
        };
    }
}
