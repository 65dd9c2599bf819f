/*
 * Shows one date/time parameter from a parameter document as a labelled row: a label, a status
 * icon and a WPF date/time combo box hosted in a Windows Forms ElementHost. The document binds the
 * row through ParametersAvailable, which checks the named parameter and then hands on to
 * SecurityLevelChanged. SecurityLevelChanged subscribes to value updates and either joins a
 * polling group or asks for one read. Incoming values reach the picker through ValueUpdated, and a
 * user selection goes back out through WriteValueOnUserEdit; WriteFinished refills the picker from
 * the parameter when a write fails. Layout is driven by ValueComponentLeftEdge, from which the
 * icon position and the label width are computed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.WpfUtility.DateTimeSelector;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// The public Changed events below are raised by the matching property setters after the new
    /// value is stored, even when the value has not changed.
    /// </summary>
    [Designer(typeof(RowDesigner))]
    public class DateTimeRow : UserControl, IParameterDocumentUser, IParameterDocumentUserRegistryUser, IServiceProvider, IParameterGroupRow, IDeviceAssociate
    {
        #region member Variables

        /// <summary>
        /// Owns the tooltip created in InitializeComponent.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Null until ParametersAvailable finds a present, visible and compatible parameter, and
        /// set back to null by ParametersUnavailable; the handlers below check it before use.
        /// </summary>
        private IBasicParameter _parameter;
        /// <summary>
        /// Starts with no device and the null parameter name; DeviceName and ParameterName change
        /// its parts in place rather than replacing it.
        /// </summary>
        private ToolParameterName _toolParameterName = new ToolParameterName(null, ParameterName.NullParameterName);
        /// <summary>
        /// When true SecurityLevelChanged keeps the parameter in the polling group; when false it
        /// asks for a single read instead.
        /// </summary>
        private bool _updateContinuously = true;
        /// <summary>
        /// Also affects compatibility, because an editable row needs a writeable parameter.
        /// </summary>
        private bool _isReadOnly = true;

        private System.Windows.Forms.Integration.ElementHost _elementHost;
        /// <summary>
        /// Created in the constructor rather than by the designer, and placed in _elementHost as
        /// its child.
        /// </summary>
        private DateTimeComboBox _dateTimePicker;

        private OrientableLabel _identifierLabel;
        private Label _iconLabel;
        private ToolTip _toolTip;

        private int _valueComponentLeftEdge; // The left-most point where the value component can start
        private LocalizedString _identifier;

        #endregion

        #region Constructors

        public DateTimeRow()
        {
            // Must run first, because the host and labels it creates are used in the lines below.
            InitializeComponent();

            // The picker's two routed events drive writing back to the parameter and the
            // write-constraint hint.
            _dateTimePicker = new DateTimeComboBox();
            _dateTimePicker.DateTimeSelected += new System.Windows.RoutedEventHandler(WriteValueOnUserEdit);
            _dateTimePicker.DropDownOpenChanged += new System.Windows.RoutedEventHandler(_dateTimePicker_DropDownOpenChanged);
            // The defaults are the first entry of each converter's supported list, the same lists
            // offered for the DateFormat and TimeFormat properties.
            _dateTimePicker.DateFormat = DateFormatConverter.SupportedDateFormats[0];
            _dateTimePicker.TimeFormat = TimeFormatConverter.SupportedTimeFormats[0];

            _elementHost.Child = _dateTimePicker;

            // Starts from the designer position of the host, 269 pixels, so the first layout
            // leaves the editor where the designer put it.
            _valueComponentLeftEdge = _elementHost.Left;
            ResizeRedraw = true; // So that we get layed out again when we get resized.

            // In this row ImageIndex 0 marks an error, 1 marks a read restriction and -1 shows no
            // icon.
            _iconLabel.ImageList = ComponentImageList.Singleton;
        }

        public DateTimeRow(ParameterDescriptor paramDescriptor, LocalizedString identifier, bool updateContinously, bool readOnly)
            : this()
        {
            // The readOnly argument sets the row's ReadOnly value.
            ReadOnly = readOnly;
            ParameterName = paramDescriptor.Name;
            Identifier = identifier;
            UpdateContinuously = updateContinously;
        }

        #endregion

        #region Dispose Methods

        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                if (disposing)
                {
                    // Drops every resize listener so the container gets no more calls from a
                    // disposed row.
                    RowResizeRequested = null;
                    // Reuses the unavailable path to unsubscribe ValueUpdated and leave polling;
                    // the null polling group is passed because the row does not store the group it
                    // was given.
                    ParametersUnavailable(NullParameterPollingGroup.Singleton);
                }
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Designer Handling

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this._iconLabel = new System.Windows.Forms.Label();
            this._toolTip = new System.Windows.Forms.ToolTip(this.components);
            this._elementHost = new System.Windows.Forms.Integration.ElementHost();
            this._identifierLabel = new OrientableLabel();
            this.SuspendLayout();
            // 
            // _iconLabel
            // 
            this._iconLabel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this._iconLabel.Location = new System.Drawing.Point(251, 5);
            this._iconLabel.Name = "_iconLabel";
            this._iconLabel.Size = new System.Drawing.Size(16, 16);
            this._iconLabel.TabIndex = 6;
            // 
            // _toolTip
            // 
            this._toolTip.ShowAlways = true;
            // 
            // _elementHost
            // 
            this._elementHost.Anchor = System.Windows.Forms.AnchorStyles.None;
            this._elementHost.Enabled = false;
            this._elementHost.Location = new System.Drawing.Point(269, 3);
            this._elementHost.Name = "_elementHost";
            this._elementHost.Size = new System.Drawing.Size(200, 21);
            this._elementHost.TabIndex = 12;
            this._elementHost.Child = null;
            // 
            // _identifierLabel
            // 
            this._identifierLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this._identifierLabel.Location = new System.Drawing.Point(1, 0);
            this._identifierLabel.Name = "_identifierLabel";
            this._identifierLabel.Size = new System.Drawing.Size(225, 25);
            this._identifierLabel.TabIndex = 7;
            this._identifierLabel.Text = "Label";
            this._identifierLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this._identifierLabel.TextFormat = OrientableLabel.StringFormats.NoClip;
            this._identifierLabel.UseMnemonic = false;
            // 
            // DateTimeRow
            // 
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this._elementHost);
            this.Controls.Add(this._iconLabel);
            this.Controls.Add(this._identifierLabel);
            this.Margin = new System.Windows.Forms.Padding(5, 2, 5, 2);
            this.Name = "DateTimeRow";
            this.Size = new System.Drawing.Size(482, 26);
            this.ResumeLayout(false);

        }

        // Additional initialization.
        protected override void OnCreateControl()
        {
            base.OnCreateControl();

            // Layout waits until here because ValueComponentLeftEdge and OnLayout only lay out
            // once Created is true.
            LayoutComponents();
            // Lets the containing group re-arrange its rows now that this one has been created.
            SignalRowResizeRequested();
        }

        #endregion

        #region Events

        // Events that IParameterGroupRow's must provide
        public event RowResizeRequestListener RowResizeRequested;

        public event EventHandler IdentifierChanged;
        public event EventHandler ParameterNameChanged;

        public event EventHandler DeviceNameChanged;

        public event EventHandler UpdateContinuouslyChanged;
        public event EventHandler ReadOnlyChanged;

        public event EventHandler TimeFormatChanged;
        public event EventHandler DateFormatChanged;

        #endregion
        #region Public Properties

        [Category("Data"), Description("The name of the device that provides the parameter."), DisplayName("Device"), Editor(typeof(DeviceNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public DeviceName DeviceName
        {
            get
            {
                return _toolParameterName.DeviceName;
            }
            set
            {
                _toolParameterName.DeviceName = value;

                if (DeviceNameChanged != null)
                {
                    DeviceNameChanged(this, new EventArgs());
                }
            }
        }

        [Category("Data"), DisplayName("Parameter Name"), Description("The name of the parameter associated with this component. The name is hiearchical and the parts of the name are separated with a period ('.').  Periods within a name are represented with two periods ('..'). Parameter names are defined by the device application.")]
        public ParameterName ParameterName
        {
            get
            {
                return _toolParameterName.ParameterName;
            }
            set
            {
                // The bound parameter is not looked up again here; the new name only takes effect
                // at the next ParametersAvailable call.
                _toolParameterName.ParameterName = value;

                if (ParameterNameChanged != null)
                {
                    ParameterNameChanged(this, new EventArgs());
                }
            }
        }

        [Category("Appearance")]
        public LocalizedString Identifier
        {
            get
            {
                return _identifier;
            }
            set
            {
                _identifier = value;
                // The label shows the identifier's ToString text.
                _identifierLabel.Text = _identifier.ToString();

                if (IdentifierChanged != null)
                {
                    IdentifierChanged(this, new EventArgs());
                }
            }
        }

        [TypeConverter(typeof(TimeFormatConverter)), Description("The format of the time component of the Date/Time value"), Category("Appearance"), DisplayName("Time Format")]
        public string TimeFormat
        {
            get { return _dateTimePicker.TimeFormat; }
            set
            {
                // Only the picker's display format changes; no value is rewritten to the
                // parameter.
                _dateTimePicker.TimeFormat = value;

                if (TimeFormatChanged != null)
                {
                    TimeFormatChanged(this, new EventArgs());
                }
            }
        }

        [DisplayName("Date Format"), TypeConverter(typeof(DateFormatConverter)), Description("The format of the date component of the Date/Time value"), Category("Appearance")]
        public string DateFormat
        {
            get { return _dateTimePicker.DateFormat; }
            set
            {
                _dateTimePicker.DateFormat = value;

                if (DateFormatChanged != null)
                {
                    DateFormatChanged(this, new EventArgs());
                }
            }
        }

        [Category("Behavior")]
        public bool UpdateContinuously
        {
            get
            {
                return _updateContinuously;
            }
            set
            {
                _updateContinuously = value;

                if (UpdateContinuouslyChanged != null)
                {
                    UpdateContinuouslyChanged(this, new EventArgs());
                }
            }
        }

        public bool ReadOnly
        {
            get
            {
                return _isReadOnly;
            }
            set
            {
                _isReadOnly = value;
                // Only IsEditable and TabStop follow at once; the picker's own ReadOnly flag is
                // reapplied from _isReadOnly at the next SecurityLevelChanged.
                _dateTimePicker.IsEditable = !value;

                TabStop = !value;

                if (ReadOnlyChanged != null)
                {
                    ReadOnlyChanged(this, new EventArgs());
                }
            }
        }
        #endregion

        #region IParameterGroupRow Members

        // Widths
        public int MinimumWidth
        {
            get { return GetMinimumWidth(); }
        }

        public int PreferredWidth
        {
            get
            {
                // With the designer sizes this gives 5 + 225 + 15 + 16 + 5 + 200 + 5 = 471 pixels;
                // the label width changes in LayoutComponents, and the result follows it.
                return
                    5 +                 // Left-side Padding
                    _identifierLabel.Width +      // identifier Label
                    15 +                // Padding between identifier and icon
                    _iconLabel.Width +  // Icon
                    5 +                 // Padding between icon and editor
                    _elementHost.Width +          // Editor
                    5;                  // Right-side padding
            }
        }

        // Left edge of the value component (typically text box)
        public int ValueComponentLeftEdge
        {
            get { return _valueComponentLeftEdge; }
            set
            {
                _valueComponentLeftEdge = value;
                // Before creation only the field is stored, and OnCreateControl does the layout
                // later.
                if (Created)
                {
                    LayoutComponents();
                }
            }
        }

        public int PreferredValueComponentLeftEdge
        {
            // Right-aligns the editor with 10 pixels to spare; at the designer width of 482 this
            // gives 482 - 200 - 10 = 272.
            get { return Width - _elementHost.Width - 10; }
        }

        public void AddRowResizeRequestListener(RowResizeRequestListener listener)
        {
            RowResizeRequested += listener;
        }

        public void RemoveRowResizeRequestListener(RowResizeRequestListener listener)
        {
            RowResizeRequested -= listener;
        }

        #endregion

        #region Size Management

        // Used to ask the environment to arrange itself; used to change sizes of given rows if the 
        // request will not adversely affect other rows.
        private void SignalRowResizeRequested()
        {
            if (RowResizeRequested != null)
            {
                RowResizeRequested();
            }
        }

        // Returns the total width without the label
        private int GetMinimumWidth()
        {
            // Counts a 100-pixel floor for the identifier plus 20 pixels of padding; with a
            // 16-pixel icon and a 200-pixel host the minimum is 336.
            int labelMinWidth = 100; // pixels
            int unitLabelPadding = 20; // pixels

            return
                labelMinWidth +
                unitLabelPadding +
                _iconLabel.Width +
                _elementHost.Width;
        }

        #endregion

        #region Control State

        // Sets the enabled state for all the contained controls
        private void SetControlEnabled(bool enabled)
        {
            // The icon label is not touched, so its image and tooltip stay as last set.
            _identifierLabel.Enabled = enabled;

            _elementHost.Enabled = enabled;
        }

        #endregion

        #region IParameterDocumentUser Members

        // When called, the controller should consider any parameters in paramDocument it needs
        // to stay in a normal state.  Some parameters may have their restrictedState flag set, 
        // in which they should be treated like they are unavailable.
        public void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroup pollingGroup)
        {
            // The lookup uses the parameter name only; the device part of _toolParameterName plays
            // no role here.
            IBasicParameter param = paramDocument.Parameter(_toolParameterName.ParameterName);

            // Controls are enabled first, so the error text set below is shown in enabled
            // controls.
            SetControlEnabled(true);

            // Parameter must be non-NULL and not hidden
            if (param == null || param.IsHidden)
            {
                // The picker shows "Error" and the icon's tooltip carries this message; _parameter
                // is left as it was.
                SetInErrorState("The parameter is not available from the device's application program.");
                return;
            }

            if (!IsParameterIsCompatible(param))
            {
                SetInErrorState("The parameter is not compatible with this component.");
                return;
            }

            // Only a parameter that passed both checks is kept; SecurityLevelChanged then handles
            // read access, subscription and polling.
            _parameter = param;
            SecurityLevelChanged(pollingGroup);
        }

        // When called, the Controller should consider all the parameters in its working set
        // as unavailable and enter a disabled state
        public void ParametersUnavailable(IParameterPollingGroup pollingGroup)
        {
            if (_parameter != null)
            {
                // Unsubscribed before the reference is dropped so later updates no longer reach
                // this row.
                _parameter.ValueUpdated -= ValueUpdated;
                _parameter.RemoveFromPollingGroup(pollingGroup, this);
                _parameter = null;
            }

            // The value is cleared and the controls disabled even when no parameter was bound.
            _dateTimePicker.SelectedDateTime = null;
            SetControlEnabled(false);

            _iconLabel.ImageIndex = -1;
        }

        // When called, the IParameterDocumentUser should verify that all the calls to 
        // requestUpdate are still valid for its polling group.
        public void SecurityLevelChanged(IParameterPollingGroup pollingGroup)
        {
            // Returns when nothing is bound, for example before any ParametersAvailable call,
            // since there is nothing to subscribe or poll.
            if (_parameter == null)
            {
                return;
            }

            // Update the text if the security level changed for this parameter
            if (_parameter.IsReadRestricted)
            {
                // A read-restricted parameter is shown as "Not Authorized" with icon 1, then
                // unsubscribed and taken out of polling; _parameter is kept so a later call with
                // read access can restore it.
                _dateTimePicker.SelectedDateTime = null;
                _dateTimePicker.Text = "Not Authorized";
                _dateTimePicker.ReadOnly = true;

                _iconLabel.ImageIndex = 1;
                _toolTip.SetToolTip(_iconLabel, "The current security level does not allow read access to this value.");

                _parameter.ValueUpdated -= ValueUpdated;
                _parameter.RemoveFromPollingGroup(pollingGroup, this);

                return;
            }

            // With read access, the picker's editability is restored from the row's own ReadOnly
            // flag and the icon is cleared.
            _dateTimePicker.ReadOnly = _isReadOnly;

            _iconLabel.ImageIndex = -1;
            _toolTip.SetToolTip(_iconLabel, string.Empty);
            // A second non-restricted call adds no second handler: the parameter ignores one it holds.
            _parameter.ValueUpdated += ValueUpdated;

            SetControlEnabled(true);

            // Update the polling status
            if (_updateContinuously)
            {
                // Continuous rows leave and rejoin the given polling group on each call; other
                // rows ask for one read through UpdateValue instead.
                _parameter.RemoveFromPollingGroup(pollingGroup, this);
                _parameter.AddToPollingGroup(pollingGroup, this);
            }
            else
            {
                _parameter.UpdateValue();
            }
        }

        #endregion

        #region IParameterDocumentUserRegistryUser Members

        public void Register(ParameterDocumentUserRegistry registrationService, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
        {
            registrationService.RegisterParameterDocumentUser(this, pollingGroupProvider);
        }

        public void Unregister(ParameterDocumentUserRegistry registrationService)
        {
            registrationService.UnregisterParameterDocumentUser(this);
        }

        #endregion

        #region Private Methods

        // Make sure we've got a valid parameter, and that it is WgTime
        private bool IsParameterIsCompatible(IBasicParameter parameter)
        {
            // Only parameters whose data type is described by WgTimeDescriptor are accepted.
            if (!(parameter.Descriptor.DataTypeDescriptor is WgTimeDescriptor))
            {
                return false;
            }

            // For example, a parameter that is not writeable is accepted for a read-only row but
            // rejected for an editable one.
            return (ReadOnly || parameter.IsWriteable);
        }

        private void SetInErrorState(string error)
        {
            // Changes only the display: it neither detaches the parameter nor disables the
            // controls.
            _dateTimePicker.SelectedDateTime = null;
            _dateTimePicker.Text = "Error";
            _dateTimePicker.ReadOnly = true;

            _iconLabel.ImageIndex = 0;
            _toolTip.SetToolTip(_iconLabel, error);
        }

        // Called from an asynchronous read/write.
        private void ValueUpdated(IUpdateValue parameter)
        {
            // Updates are skipped while a write is under way and while the drop-down is open, so
            // an incoming value does not replace a date the user is still choosing.
            if (_parameter == null || _dateTimePicker.IsDropDownOpen || _parameter.IsWriting)
            {
                return;
            }

            if (!_parameter.IsValued)
            {
                SetInErrorState("Value Unavailable");
                return;
            }

            // Under a read restriction the picker keeps the "Not Authorized" text set by
            // SecurityLevelChanged.
            if (!_parameter.IsReadRestricted)
            {
                _iconLabel.ImageIndex = -1;
                _toolTip.SetToolTip(_iconLabel, string.Empty);
                // The parameter's text value is converted to a DateTime before it is shown.
                DateTime newValue = _parameter.TextValue.AsDateTime();
                _dateTimePicker.SelectedDateTime = newValue;
            }
        }

        // Called when the user selects a date/time.
        private void WriteValueOnUserEdit(object sender, System.Windows.RoutedEventArgs e)
        {
            // Nothing is written without a bound, readable parameter, or while an earlier write is
            // still running.
            if (_parameter == null || _parameter.IsReadRestricted || _parameter.IsWriting)
            {
                return;
            }

            // The WgTime descriptor builds the parameter's text value from the selected DateTime.
            TextValue textValue = ((WgTimeDescriptor)_parameter.Descriptor.DataTypeDescriptor).CreateValue(_dateTimePicker.SelectedDateTime.Value);

            try
            {
                // WriteFinished is passed as the completion callback.
                _parameter.WriteValue(textValue, WriteFinished, null);
            }
            catch (Exception ex)
            {
                // A write that throws is treated as a failed one, so the picker is reset from the
                // parameter's current value before the message appears.
                WriteFinished(false);

                MessageBox.Show(ParentForm, ex.Message, "Edit failed", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        public void WriteFinished(bool succeeded)
        {
            // The completion can arrive after the row has been disposed, and a disposed row is
            // left alone.
            if (IsDisposed)
            {
                return;
            }

            if (!succeeded)
            {
                // On failure the picker is refilled from the parameter, which drops the user's
                // rejected choice; on success nothing is done here.
                ValueUpdated(_parameter);
            }
        }

        public object GetService(Type serviceType)
        {
            // Services come from the parent only; a parent that is not an IServiceProvider gives
            // null.
            IServiceProvider serviceProvider = Parent as IServiceProvider;

            if (serviceProvider == null)
            {
                return null;
            }

            return serviceProvider.GetService(serviceType);
        }

        #endregion

        #region Layout

        // Moves label and value widget into their proper positions
        private void LayoutComponents()
        {
            // The returned Graphics object is not used; it is only created and disposed here.
            CreateGraphics().Dispose();

            SuspendLayout();

            // Right-align the icon
            _elementHost.Left = _valueComponentLeftEdge;
            // With the default edge of 269, the icon's left edge is 269 - 5 - 16 = 248.
            _iconLabel.Left = _elementHost.Left - 5 - _iconLabel.Width;

            // Continuing that example, the label width becomes 248 - 10 = 238, so the label ends
            // 10 pixels before the icon.
            _identifierLabel.Width = _iconLabel.Left - 10;

            ResumeLayout();
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);

            // Only changes to the bounds of a created row trigger a re-layout; ResizeRedraw, set
            // in the constructor, makes resizes repaint as well.
            if (Created && levent.AffectedProperty == "Bounds")
            {
                LayoutComponents();
            }
        }

        #endregion

        #region Component Setup

        private void _dateTimePicker_DropDownOpenChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            // The write-constraint service is looked up through the parent via GetService.
            IWriteConstraintChangeService serv = (IWriteConstraintChangeService)GetService(typeof(IWriteConstraintChangeService));
            
            if (serv != null && _parameter != null)
            {
                if (_dateTimePicker.IsDropDownOpen)
                {
                    // While the drop-down is open, the service receives the parameter's constraint
                    // text, formatted with "DateFormat TimeFormat" in the current culture.
                    serv.WriteConstraintChanged(_parameter.GetWriteConstraintString(DateFormat + " " + TimeFormat, System.Globalization.CultureInfo.CurrentCulture));
                }
                else
                {
                    // Closing the drop-down clears the hint with an empty string.
                    serv.WriteConstraintChanged("");
                }
            }
        }

        #endregion
    }
}
