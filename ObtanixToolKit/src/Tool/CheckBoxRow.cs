/*
 * A Windows Forms row that binds one check box to a single boolean, writable device parameter.
 * When parameters become available, ParametersAvailable looks the parameter up and validates it,
 * then hands off to SecurityLevelChanged, which subscribes to value updates and either joins the
 * polling group or requests one update. ValueUpdated turns the parameter's text value into the
 * check state through ReverseLogic, and a user click writes the mapped value back, keeping the box
 * disabled until WriteFinished. Errors and restrictions appear as an icon label with a tooltip,
 * and AutoCheck decides whether a click may change anything. ParametersUnavailable, also run from
 * Dispose, unsubscribes and leaves polling.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;
using Obtanix.ToolKit.Tool.Trending;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.Localize;

namespace Obtanix.ToolKit.Tool
{
    [Designer(typeof(RowDesigner))]
    public class CheckBoxRow : UserControl, IParameterDocumentUser, IParameterDocumentUserRegistryUser, IServiceProvider, IParameterGroupRow, IDeviceAssociate
    {
        /// <summary>
        /// The bound parameter. It is null until ParametersAvailable finds a valid one, and it is
        /// reset to null on error or when parameters go away, so each handler checks it before use.
        /// </summary>
        private IBasicParameter _parameter;
        /// <summary>
        /// Holds the device and parameter names together and starts with a null device and the null
        /// parameter name. The whole object is the key handed to the trend service.
        /// </summary>
        private ToolParameterName _toolParameterName = new ToolParameterName(null, Obtanix.Sid.Descriptors.ParameterName.NullParameterName);
        private MenuItem _addToTrendMenuItem;
        private ContextMenu _contextMenu = new ContextMenu();
        /// <summary>
        /// Defaults to true, so SecurityLevelChanged joins the polling group unless this is
        /// switched off.
        /// </summary>
        private bool _updateContinuously = true;
        private bool _reverseLogic;
        private LocalizedString _identifier;

        #region VS Designer generated code

        private CheckBox _checkBox;
        private Label _iconLabel;
        private ToolTip _toolTip;
        private IContainer _components;

        [Category( "Data" ),
        Editor( typeof( Obtanix.DataAccess.DeviceNameEditor ), typeof( System.Drawing.Design.UITypeEditor ) ),
        DisplayName( "Device" ),
        Description( "The name of the device that provides the parameter." )]
        public DeviceName DeviceName
        {
            get { return _toolParameterName.DeviceName; }
            set
            {
                // The event is raised on every assignment, even when the value is unchanged.
                _toolParameterName.DeviceName = value;
                if (DeviceNameChanged != null)
                    DeviceNameChanged( this, new EventArgs() );
            }
        }

        [Category( "Data" ),
        Description( "The name of the parameter associated with this component. The name is hiearchical and the parts of the name are separated with a period ('.').  Periods within a name are represented with two periods ('..'). Parameter names are defined by the device application." ),
        DisplayName( "Parameter Name" )]
        public ParameterName ParameterName
        {
            get { return _toolParameterName.ParameterName; }
            set
            {
                _toolParameterName.ParameterName = value;
                if (ParameterNameChanged != null)
                    ParameterNameChanged( this, new EventArgs() );
            }
        }

        [Category( "Appearance" ),
        Description( "A more descriptive name for the parameter." )]
        public LocalizedString Identifier
        {
            get { return _identifier; }
            set
            {
                _identifier = value;
                // The caption shows the identifier, and its measured width drives PreferredWidth.
                _checkBox.Text = _identifier.ToString();
                if (IdentifierChanged != null)
                    IdentifierChanged( this, new EventArgs() );
            }
        }

        [Category( "Behavior" )]
        [Description( "If set to True, causes the parameter value to be updated at a predefined rate." )]
        public bool UpdateContinuously
        {
            get { return _updateContinuously; }
            set
            {
                // Only stored here; it takes effect the next time SecurityLevelChanged runs.
                _updateContinuously = value;
                if (UpdateContinuouslyChanged != null)
                    UpdateContinuouslyChanged( this, new EventArgs() );
            }
        }

        [Category( "Behavior" )]
        [DefaultValue( false )]
        [Description( "If set to True, checked means false and unchecked means true." )]
        public bool ReverseLogic
        {
            get { return _reverseLogic; }
            set
            {
                // Returning early keeps a redundant set from requesting a value update or raising
                // the event.
                if (value == _reverseLogic)
                    return;
                
                _reverseLogic = value;
                
                // Requests a value update from the parameter; the box is re-mapped under the new
                // logic only when ValueUpdated next runs.
                if (_parameter != null)
                    _parameter.UpdateValue();
                
                if (ReverseLogicChanged != null)
                    ReverseLogicChanged( this, new EventArgs() );
            }
        }

        [Browsable( false )]
        public int MinimumWidth
        {
            // The minimum width equals the preferred width because the row has no separately sized
            // value part.
            get { return PreferredWidth; }
        }

        [Browsable( false )]
        public int PreferredWidth
        {
            get
            {
                Graphics graphics = CreateGraphics();
                // Text width in pixels, truncated, plus a fixed 20. For example, text measuring
                // 100.4 gives 120.
                return (int)graphics.MeasureString( _checkBox.Text, _checkBox.Font ).Width + 20;
            }
        }

        [Browsable( false )]
        public int ValueComponentLeftEdge
        {
            // The value edge is reported as the full width, and assignments are ignored.
            get { return Width; }
            set {}
        }

        [Browsable( false )]
        public int PreferredValueComponentLeftEdge
        {
            get { return Width; }
        }

        public CheckBoxRow()
        {
            InitializeComponent();
            this.ResizeRedraw = true;
            SetupContextMenu();

            // Icon indexes used below come from ComponentImageList.Images.
            _iconLabel.ImageList = ComponentImageList.Singleton;
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Guards against a second dispose running the parameter cleanup again.
            if (IsDisposed)
                return;
            
            if (disposing)
            {
                if (_components != null)
                {
                    _components.Dispose();
                }
                
                // Drops the update subscription and polling membership. The null polling group is
                // passed because the real group is not held by this row.
                ParametersUnavailable( NullParameterPollingGroup.Singleton );
            }
            
            base.Dispose( disposing );
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this._components = new System.ComponentModel.Container();
            this._checkBox = new System.Windows.Forms.CheckBox();
            this._iconLabel = new System.Windows.Forms.Label();
            this._toolTip = new System.Windows.Forms.ToolTip( this._components );
            this.SuspendLayout();
            // 
            // checkBox
            // 
            this._checkBox.Anchor = ( (AnchorStyles)( ( ( AnchorStyles.Top | AnchorStyles.Left )
                        | AnchorStyles.Right ) ) );
            this._checkBox.Location = new System.Drawing.Point( 0, 0 );
            this._checkBox.Margin = new System.Windows.Forms.Padding( 3, 0, 3, 0 );
            this._checkBox.Name = "_checkBox";
            this._checkBox.Size = new System.Drawing.Size( 392, 26 );
            this._checkBox.TabIndex = 0;
            this._checkBox.UseMnemonic = false;
            this._checkBox.Click += new EventHandler( _checkBox_Click );
            // 
            // iconLabel
            // 
            this._iconLabel.BackColor = System.Drawing.Color.Transparent;
            this._iconLabel.Location = new System.Drawing.Point( 0, 7 );
            this._iconLabel.Name = "_iconLabel";
            this._iconLabel.Size = new System.Drawing.Size( 16, 16 );
            this._iconLabel.TabIndex = 0;
            this._iconLabel.Visible = false;
            // 
            // toolTip
            // 
            this._toolTip.ShowAlways = true;
            // 
            // CheckBoxRow
            // 
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add( this._iconLabel );
            this.Controls.Add( this._checkBox );
            this.Margin = new System.Windows.Forms.Padding( 5, 2, 5, 2 );
            this.Name = "CheckBoxRow";
            this.Size = new System.Drawing.Size( 392, 26 );
            this.ResumeLayout( false );

        }
        #endregion
        #endregion

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            // The check box fills the row minus its right margin. For example, a width of 392 with
            // the right margin of 5 gives 387.
            _checkBox.Width = Width - Margin.Right;
        }

        public event EventHandler IdentifierChanged;

        public event EventHandler ParameterNameChanged;

        public event EventHandler DeviceNameChanged;

        public event EventHandler UpdateContinuouslyChanged;

        public event EventHandler ReverseLogicChanged;

        /// <summary>
        /// Maps the shown check state to the parameter value. Checked with ReverseLogic off is
        /// true; checked with ReverseLogic on is false.
        /// </summary>
        private bool IsValueTrue
        {
            get
            {
                if (_checkBox.Checked)
                    return !_reverseLogic;
                else
                    return _reverseLogic;
            }
        }

        private void SetupContextMenu()
        {
            _addToTrendMenuItem = new MenuItem( "Add to trend", new EventHandler( AddToTrendClicked ) );
            // Inserted at index 0 so the item is first in the menu.
            _contextMenu.MenuItems.Add( 0, _addToTrendMenuItem );
            // Attached to the check box rather than the row, so right-clicks on the box show it.
            _checkBox.ContextMenu = _contextMenu;
        }

        #region IParameterDocumentUser Members

        public void ParametersAvailable( IParameterDocument paramDocument, IParameterPollingGroup pollingGroup )
        {
            // Error paths below leave the box enabled but set AutoCheck false, so clicks are
            // ignored.
            _checkBox.Enabled = true;

            _parameter = paramDocument.Parameter( _toolParameterName.ParameterName );

            // The checks run in order: present and not hidden, boolean type, then writable. The
            // first failure goes through SetInErrorState.
            if (_parameter == null || _parameter.IsHidden)
            {
                SetInErrorState( "The parameter is not available from the device's application program." );
                return;
            }
            if (!(_parameter.Descriptor.DataTypeDescriptor is BooleanDescriptor))
            {
                SetInErrorState( "The data type of the parameter cannot be displayed in this component." );
                return;
            }
            if (!_parameter.IsWriteable)
            {
                SetInErrorState( "This parameter is read-only." );
                return;
            }
            // Only a parameter that passed every check reaches subscription and polling.
            SecurityLevelChanged( pollingGroup );
        }

        public void ParametersUnavailable( IParameterPollingGroup pollingGroup )
        {
            if (null != _parameter)
            {
                // Unsubscribes before leaving polling and dropping the reference, so later updates
                // no longer reach this row.
                _parameter.ValueUpdated -= new Action<IUpdateValue>( ValueUpdated );
                _parameter.RemoveFromPollingGroup( pollingGroup, this );
                _parameter = null;
            }
            _checkBox.Enabled = false;
            // With AutoCheck off, _checkBox_Click returns at once.
            _checkBox.AutoCheck = false;
            _iconLabel.Visible = false;
        }

        public void SecurityLevelChanged( IParameterPollingGroup pollingGroup )
        {
            if (_parameter == null)
                return;
            
            // A read restriction shows the disabled icon, blocks trending and stops updates. The
            // box keeps its last check state.
            if (_parameter.IsReadRestricted)
            {
                _iconLabel.ImageIndex = (int)ComponentImageList.Images.Disabled;
                _iconLabel.Visible = true;
                _toolTip.SetToolTip( _iconLabel, "The current security level does not allow read access to this value." );
                _addToTrendMenuItem.Enabled = false;

                _parameter.ValueUpdated -= new Action<IUpdateValue>( ValueUpdated );
                _parameter.RemoveFromPollingGroup( pollingGroup, this );
            }
            else
            {
                _iconLabel.Visible = false;
                // An index of -1 clears the icon image.
                _iconLabel.ImageIndex = -1;
                _toolTip.SetToolTip( _iconLabel, String.Empty );
                _addToTrendMenuItem.Enabled = true;

                // The parameter ignores a handler it already holds; polling is left before it is
                // joined again, so repeated non-restricted calls hold it once.
                _parameter.ValueUpdated += new Action<IUpdateValue>( ValueUpdated );
                _parameter.RemoveFromPollingGroup( pollingGroup, this );

                // Polls at the group's rate when continuous; otherwise asks for a single value
                // update.
                if (_updateContinuously)
                    _parameter.AddToPollingGroup( pollingGroup, this );
                else
                    _parameter.UpdateValue();
            }
        }

        #endregion

        #region IParameterDocumentUserRegistryUser Members

        public void Register( ParameterDocumentUserRegistry registrationService, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider )
        {
            registrationService.RegisterParameterDocumentUser( this, pollingGroupProvider );
        }

        public void Unregister( ParameterDocumentUserRegistry registrationService )
        {
            registrationService.UnregisterParameterDocumentUser( this );
        }

        #endregion

        private void SetInErrorState( string error )
        {
            // Called only from ParametersAvailable, before this parameter is subscribed or polled.
            _parameter = null;
            _iconLabel.ImageIndex = (int)ComponentImageList.Images.Warning;
            // Blocks toggling while the box itself stays enabled.
            _checkBox.AutoCheck = false;
            _iconLabel.Visible = true;
            _toolTip.SetToolTip( _iconLabel, error );
            _addToTrendMenuItem.Enabled = false;
        }

        private void ValueUpdated(IUpdateValue parameter)
        {
            // Updates are ignored while a write is pending, so an incoming value does not undo the
            // user's click before the write completes.
            if (_parameter == null || _parameter.IsWriting)
                return;

            if (!_parameter.IsValued)
            {
                DisplayValueUnavailable();
                return;
            }

            // Recomputed on every update. A write restriction leaves the value readable but the
            // box not toggleable.
            _checkBox.AutoCheck = !_parameter.IsReadRestricted && !_parameter.IsWriteRestricted;
            // The text is compared ordinally with bool.TrueString, "True"; any other text counts
            // as false.
            bool eval = _parameter.ValueAsString( null, null ).Equals( bool.TrueString );
            // For example, "True" with ReverseLogic on shows the box unchecked.
            _checkBox.Checked = _reverseLogic ? !eval : eval;

            // A valued update clears any earlier warning or unavailable icon.
            _iconLabel.Visible = false;
            _iconLabel.ImageIndex = -1;
            _toolTip.SetToolTip( _iconLabel, String.Empty );
        }

        private void DisplayValueUnavailable()
        {
            // The box keeps its last check state but cannot be toggled until a valued update
            // arrives.
            _iconLabel.ImageIndex = (int)ComponentImageList.Images.Warning;
            _checkBox.AutoCheck = false;
            _iconLabel.Visible = true;
            _toolTip.SetToolTip( _iconLabel, "Value Unavailable" );
        }

        private void AddToTrendClicked( object sender, EventArgs e )
        {
            // Resolved through this row's GetService, which only asks the parent; with no provider
            // the click does nothing.
            ITrendService trendService = (ITrendService)GetService( typeof( ITrendService ) );
            if (trendService == null)
                return;

            // The menu item can stay enabled while no parameter is present, so a click then
            // does nothing.
            if (_parameter == null)
                return;

            // The entry uses the parameter's names, its descriptor and the identifier, with an
            // empty string and the null enumeration for the remaining arguments.
            trendService.Add( _toolParameterName, _parameter.Descriptor, Identifier, new LocalizedString(String.Empty), LocalizedEnumeration.NullLocalizedEnumeration );
        }

        #region IServiceProvider Members

        public object GetService( Type serviceType )
        {
            // Only the direct parent is asked. If it is missing or not a provider, every service
            // lookup yields null.
            IServiceProvider serviceProvider = Parent as IServiceProvider;
            if (serviceProvider == null)
                return null;

            return serviceProvider.GetService( serviceType );
        }

        #endregion

        private void _checkBox_Click( object sender, EventArgs e )
        {
            // When AutoCheck is on, WinForms has already flipped Checked before Click is raised,
            // so IsValueTrue reads the new state.
            if (!_checkBox.AutoCheck)
                return;

            // Stays disabled until WriteFinished, so a second click cannot start another write.
            _checkBox.Enabled = false;
            
            try
            {
                // Sends "True" or "False" as text with the current culture; WriteFinished is the
                // completion callback.
                _parameter.WriteValue( new Obtanix.Sid.TextValue( IsValueTrue.ToString(), CultureInfo.CurrentCulture ), WriteFinished, null );
            }
            catch (Exception ex)
            {
                // After a synchronous failure the box is re-enabled, but its toggled check state
                // stays until a later value update.
                MessageBox.Show( ParentForm, ex.Message, "Edit failed", MessageBoxButtons.OK, MessageBoxIcon.Information );
                _checkBox.Enabled = true;
            }
        }

        public void WriteFinished( bool succeeded )
        {
            // The callback can arrive after the row has been disposed.
            if (IsDisposed)
                return;
            
            _checkBox.Enabled = true;
            
            // On failure the parameter's current value is re-applied so the rejected toggle is
            // replaced, unless the parameter still reports a write in progress.
            if (!succeeded)
                ValueUpdated( _parameter );
        }

        #region IParameterGroupRow Members

        public void AddRowResizeRequestListener( RowResizeRequestListener listener )
        {
            //Size does not change
        }

        public void RemoveRowResizeRequestListener( RowResizeRequestListener listener )
        {
            //Size does not change
        }

        #endregion
    }
}
