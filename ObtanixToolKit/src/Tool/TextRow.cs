/*
 * A Windows Forms row that shows one device parameter as an identifier label, a status icon, a
 * value and a units label. The value appears in a read-only label or in an editable spin text box.
 * A parameter document binds the row through ParametersAvailable, which checks the parameter, and
 * then SecurityLevelChanged, which either blocks display when reading is restricted or subscribes
 * ValueUpdated and joins polling or requests a single update; ParametersUnavailable undoes the
 * binding. Refreshed values flow through ValueUpdated into the text box and are mirrored into the
 * label, while user edits are tracked in _valueHasChanged and written back through DoCommitAction,
 * whose asynchronous completion WriteFinished re-enables the editor. A containing group sets
 * ValueComponentLeftEdge so value columns line up, and services such as trending are looked up
 * through the parent control.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;

using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.ToolKit.Tool.Trending;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// As a parameter group row it reports minimum and preferred widths, takes a shared
    /// value-column edge and calls registered listeners when a units change alters the width it
    /// needs.
    /// </summary>
    [Designer(typeof(RowDesigner))]
    public class TextRow : UserControl, IParameterDocumentUser, IParameterDocumentUserRegistryUser,
        IServiceProvider, IParameterGroupRow, IFormatable, IDeviceAssociate
    {
        #region constants & fields
        /// <summary>
        /// Used only in GetMinimumWidth, where it is widened by 10 pixels to give the smallest
        /// value area.
        /// </summary>
        private const int VALUE_WIDTH = 90;
        /// <summary>
        /// Pixel gap placed between neighbouring subcontrols in both the width sums and
        /// SetComponentsLayout.
        /// </summary>
        private const int COMPONENT_BUFFER_WIDTH = 5;

        /// <summary>
        /// True while the user has an uncommitted edit. ValueUpdated ignores refreshes while it is
        /// set so polled values do not overwrite typing; DoCommitAction and Escape clear it.
        /// </summary>
        private bool _valueHasChanged;
        /// <summary>
        /// Null when unbound or after SetInErrorState; ValueUpdated, DoCommitAction and the button
        /// handler return early on null.
        /// </summary>
        private IBasicParameter _parameter;
        private MenuItem _addToTrendMenuItem;
        private ContextMenu _contextMenu = new ContextMenu();
        private bool _isBooleanDataType;
        private OrientableLabel _identifierLabel;
        private OrientableLabel _unitsLabel;
        private OrientableLabel _valueLabel;
        private SpinEditTextBox _spinEditTextBox;
        private Label _iconLabel;
        private ToolTip _toolTip;
        private List<RowResizeRequestListener> _rowResizeRequestListeners =
            new List<RowResizeRequestListener>();
        /// <summary>
        /// X coordinate the value label and text box are placed from; the icon sits to its left and
        /// the units label to its right.
        /// </summary>
        private int _valueComponentLeftEdge;
        private System.ComponentModel.IContainer _components;
        /// <summary>
        /// KeyDown sets these three flags for Ctrl+C, Ctrl+X and Ctrl+V so that the KeyPress which
        /// follows is let through without partial-value validation; cut and paste also mark the
        /// value as changed, copy does not.
        /// </summary>
        private bool _isCopying;
        private bool _isCutting;
        private bool _isPasting;
        /// <summary>
        /// Starts with a null device and the null parameter name until the properties below are
        /// set.
        /// </summary>
        private ToolParameterName _toolParameterName = new ToolParameterName(
            (DeviceName)null, Obtanix.Sid.Descriptors.ParameterName.NullParameterName);
        private bool _updateContinuously = true;
        /// <summary>
        /// Lets ValueUpdated make the editor writable only on the first valid value after binding,
        /// a security change or an unavailable value.
        /// </summary>
        private bool _firstValidValueRecieved;
        /// <summary>
        /// _units holds the configured units text. _displayedUnits is what the label and the trend
        /// service use, and it can be replaced by the descriptor's units.
        /// </summary>
        private LocalizedString _identifier;
        private LocalizedString _units;
        private LocalizedString _displayedUnits;
        private NumberFormat _numberFormat = new NumberFormat();
        /// <summary>
        /// Starts true to match InitializeComponent, which hides the text box and leaves the value
        /// label visible.
        /// </summary>
        private bool _isReadOnly = true;
        /// <summary>
        /// Maps formatted value strings to display strings in ValueUpdated and SetEnumeration, and
        /// is handed to the trend service.
        /// </summary>
        private LocalizedEnumeration _enumeration = LocalizedEnumeration.NullLocalizedEnumeration;
        #endregion

        #region public methods
        public TextRow()
        {
            InitializeComponent();
            // Setting the property here also raises ShowUpDownButtonsChanged, though no handler
            // can be attached yet.
            ShowUpDownButtons = SpinEditTextBox.ShowButtons.None;

            ResizeRedraw = true;

            SetupContextMenu();
            // Subcontrols stay disabled until ParametersAvailable binds a parameter.
            SetControlEnabled(false);
            // Image index 0 marks an error or unavailable value, 1 marks a read-restricted value,
            // and -1 clears the icon.
            _iconLabel.ImageList = ComponentImageList.Singleton;
        }

        protected override void Dispose(bool disposing)
        {
            // A second Dispose call skips the cleanup and only reaches the base class.
            if (!IsDisposed)
            {
                if (disposing)
                {
                    if (_components != null)
                    {
                        _components.Dispose();
                    }

                    // Drops group callbacks so a disposed row is no longer asked to resize.
                    _rowResizeRequestListeners.Clear();

                    // Cannot do this after base.Dispose because the parameter asserts if the component is disposed.
                    ParametersUnavailable(NullParameterPollingGroup.Singleton);
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Positions set here are replaced by SetComponentsLayout once the control is created; the
        /// event wiring connects the text box to the handlers further down.
        /// </summary>
        private void InitializeComponent()
        {
            _components = new System.ComponentModel.Container();
            this._identifierLabel = new Obtanix.ToolKit.Tool.OrientableLabel();
            this._unitsLabel = new Obtanix.ToolKit.Tool.OrientableLabel();
            this._spinEditTextBox = new Obtanix.ToolKit.Tool.SpinEditTextBox();
            this._valueLabel = new Obtanix.ToolKit.Tool.OrientableLabel();
            this._iconLabel = new System.Windows.Forms.Label();
            this._toolTip = new System.Windows.Forms.ToolTip(this._components);
            this.SuspendLayout();
            // 
            // _identifierLabel
            // 
            this._identifierLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this._identifierLabel.Location = new System.Drawing.Point(1, 0);
            this._identifierLabel.Name = "_identifierLabel";
            this._identifierLabel.Size = new System.Drawing.Size(220, 25);
            this._identifierLabel.TabIndex = 9;
            this._identifierLabel.Text = "Label";
            this._identifierLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this._identifierLabel.TextFormat = Obtanix.ToolKit.Tool.OrientableLabel.StringFormats.NoClip;
            this._identifierLabel.UseMnemonic = false;
            // 
            // _unitsLabel
            // 
            this._unitsLabel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this._unitsLabel.Location = new System.Drawing.Point(344, 1);
            this._unitsLabel.Name = "_unitsLabel";
            this._unitsLabel.Size = new System.Drawing.Size(60, 24);
            this._unitsLabel.TabIndex = 8;
            this._unitsLabel.Text = "Units";
            this._unitsLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this._unitsLabel.TextFormat = Obtanix.ToolKit.Tool.OrientableLabel.StringFormats.NoClip;
            this._unitsLabel.UseMnemonic = false;
            // 
            // _spinEditTextBox
            // 
            this._spinEditTextBox.Anchor = System.Windows.Forms.AnchorStyles.None;
            this._spinEditTextBox.AutoSize = true;
            this._spinEditTextBox.ButtonsEnabled = true;
            this._spinEditTextBox.FastUpdateIncrement = ((uint)(10u));
            this._spinEditTextBox.Location = new System.Drawing.Point(0, 3);
            this._spinEditTextBox.Name = "_spinEditTextBox";
            this._spinEditTextBox.ReadOnly = false;
            this._spinEditTextBox.SelectionLength = 0;
            this._spinEditTextBox.SelectionStart = 0;
            this._spinEditTextBox.ShowUpDownButtons = Obtanix.ToolKit.Tool.SpinEditTextBox.ShowButtons.None;
            this._spinEditTextBox.Size = new System.Drawing.Size(90, 20);
            this._spinEditTextBox.SlowUpdateIncrement = ((uint)(1u));
            this._spinEditTextBox.TabIndex = 3;
            this._spinEditTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this._spinEditTextBox.Visible = false;
            this._spinEditTextBox.ButtonClick += new Obtanix.ToolKit.Tool.SpinEditTextBox.ButtonClickDelegate(this._spinEditTextBox_ButtonClick);
            this._spinEditTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this._spinEditTextBox_KeyPress);
            this._spinEditTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this._spinEditTextBox_KeyDown);
            this._spinEditTextBox.Enter += new System.EventHandler(this._spinEditTextBox_Enter);
            this._spinEditTextBox.Leave += new System.EventHandler(this._spinEditTextBox_Leave);
            this._spinEditTextBox.Validating += new System.ComponentModel.CancelEventHandler(this._spinEditTextBox_Validating);
            // 
            // _valueLabel
            // 
            this._valueLabel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this._valueLabel.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this._valueLabel.Location = new System.Drawing.Point(248, 3);
            this._valueLabel.Name = "_valueLabel";
            this._valueLabel.Size = new System.Drawing.Size(90, 20);
            this._valueLabel.TabIndex = 7;
            this._valueLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this._valueLabel.TextFormat = Obtanix.ToolKit.Tool.OrientableLabel.StringFormats.NoWrap;
            this._valueLabel.TextTrimming = System.Drawing.StringTrimming.EllipsisCharacter;
            this._valueLabel.UseMnemonic = false;
            // 
            // _iconLabel
            // 
            this._iconLabel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this._iconLabel.Location = new System.Drawing.Point(228, 5);
            this._iconLabel.Name = "_iconLabel";
            this._iconLabel.Size = new System.Drawing.Size(16, 16);
            this._iconLabel.TabIndex = 6;
            // 
            // _toolTip
            // 
            this._toolTip.ShowAlways = true;
            // 
            // TextRow
            // 
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this._iconLabel);
            this.Controls.Add(this._valueLabel);
            this.Controls.Add(this._spinEditTextBox);
            this.Controls.Add(this._unitsLabel);
            this.Controls.Add(this._identifierLabel);
            this.Margin = new System.Windows.Forms.Padding(5, 2, 5, 2);
            this.Name = "TextRow";
            this.Size = new System.Drawing.Size(402, 26);
            this.Layout += new System.Windows.Forms.LayoutEventHandler(this.TextRow_Layout);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            // SetComponentsLayout calls CreateGraphics and measures text, so it runs only once the
            // control exists; this is why the setters check Created before calling it.
            SetComponentsLayout();
        }
        #endregion

        #region public properties
        [Category("Data"),
        Editor(typeof(DeviceNameEditor), typeof(System.Drawing.Design.UITypeEditor)),
        DisplayName("Device"),
        Description("The name of the device that provides the parameter.")]
        public DeviceName DeviceName
        {
            get { return _toolParameterName.DeviceName; }
            // The setter only stores the name and raises DeviceNameChanged; a parameter that is
            // already bound stays bound until the next ParametersAvailable.
            set
            {
                _toolParameterName.DeviceName = value;
                EventHandler handlers = DeviceNameChanged;
                if (handlers != null)
                {
                    handlers(this, new EventArgs());
                }
            }
        }

        [Category("Data"),
        Description("The name of the parameter associated with this component. " +
            "The name is hiearchical and the parts of the name are separated " +
            "with a period ('.').  Periods within a name are represented with two periods ('..'). " +
            "Parameter names are defined by the device application."),
        DisplayName("Parameter Name")]
        public Obtanix.Sid.Descriptors.ParameterName ParameterName
        {
            get { return _toolParameterName.ParameterName; }
            // ParametersAvailable looks the parameter up by this name, so a change takes effect at
            // the next binding.
            set
            {
                _toolParameterName.ParameterName = value;
                EventHandler handlers = ParameterNameChanged;
                if (handlers != null)
                {
                    handlers(this, new EventArgs());
                }
            }
        }

        [Category("Appearance"),
        Description("A more descriptive name for the parameter.")]
        public LocalizedString Identifier
        {
            get { return _identifier; }
            // The label text changes at once, but layout is not recomputed here.
            set
            {
                _identifier = value;
                _identifierLabel.Text = _identifier.ToString();
                EventHandler handlers = IdentifierChanged;
                if (handlers != null)
                {
                    handlers(this, new EventArgs());
                }
            }
        }

        public LocalizedString UnitsText
        {
            get { return _units; }
            // Before creation the new units are laid out by OnCreateControl. After creation the
            // row re-lays itself out and notifies its listeners, because the units width changes
            // the width the row needs.
            set
            {
                _units = value;
                SetDisplayedUnits(value);
                if (Created)
                {
                    SetComponentsLayout();
                    NotifyRowResizeRequestListeners();
                }
            }
        }

        /// <summary>
        /// Kept apart from _units so that descriptor units can be shown without losing the
        /// configured units, which ParametersUnavailable restores.
        /// </summary>
        private void SetDisplayedUnits(LocalizedString units)
        {
            _displayedUnits = units;
            _unitsLabel.Text = units.ToString();
        }

        [Description("If set to True, causes the parameter value to be updated at a predefined rate."),
        Category("Behavior")]
        public bool UpdateContinuously
        {
            get { return _updateContinuously; }
            // Read by SecurityLevelChanged to choose between polling and a single UpdateValue, so
            // a change applies at the next binding or security change.
            set
            {
                _updateContinuously = value;
                EventHandler handlers = UpdateContinuouslyChanged;
                if (handlers != null)
                {
                    handlers(this, new EventArgs());
                }
            }
        }

        [Description("Defines which set of spin buttons are displayed, fast, slow, both, or none."),
        Category("Behavior"), DefaultValue(SpinEditTextBox.ShowButtons.None)]
        public SpinEditTextBox.ShowButtons ShowUpDownButtons
        {
            get { return _spinEditTextBox.ShowUpDownButtons; }
            // Also decides which step KeyDown uses for the arrow keys; with None the arrow keys do
            // nothing here.
            set
            {
                _spinEditTextBox.ShowUpDownButtons = value;
                EventHandler handlers = ShowUpDownButtonsChanged;
                if (handlers != null)
                {
                    handlers(this, new EventArgs());
                }
            }
        }

        [DefaultValue(10), Description("Defines the speed that the fast spin button will increment/decrement the value, expressed as a percentage."), Category("Behavior")]
        public uint FastIncrementPercentage
        {
            get { return _spinEditTextBox.FastUpdateIncrement; }
            // Passed as the step to GetIncrementedValue and GetDecrementedValue for the coarse
            // buttons; the slow value below serves the fine buttons.
            set
            {
                _spinEditTextBox.FastUpdateIncrement = value;
                EventHandler handlers = FastIncrementPercentageChanged;
                if (handlers != null)
                {
                    handlers(this, new EventArgs());
                }
            }
        }

        [DefaultValue(1), Category("Behavior"), Description("Defines the speed that the slow spin button will increment/decrement the value, expressed as a percentage.")]
        public uint SlowIncrementPercentage
        {
            get { return _spinEditTextBox.SlowUpdateIncrement; }
            set
            {
                _spinEditTextBox.SlowUpdateIncrement = value;
                EventHandler handlers = SlowIncrementPercentageChanged;
                if (handlers != null)
                {
                    handlers(this, new EventArgs());
                }
            }
        }

        [Description("Number format for the parameter value."),
        Category("Appearance")]
        public NumberFormat NumberFormat
        {
            get { return _numberFormat; }
            set
            {
                _numberFormat = value;
                // Re-renders the current value in the new format right away; ValueUpdated returns
                // early if the row is unbound or an edit is pending.
                ValueUpdated(_parameter);

                EventHandler handlers = NumberFormatChanged;
                if (handlers != null)
                {
                    handlers(this, new EventArgs());
                }
            }
        }

        public int MinimumWidth
        {
            get { return GetMinimumWidth(); }
        }

        public int PreferredWidth
        {
            get
            {
                // Sums the measured identifier text, the buffers and the current widths of the
                // icon, value and units labels. For example, with a 100-pixel identifier, a
                // 16-pixel icon, a 90-pixel value and 60-pixel units: 5+100+15+16+5+90+5+60+5 =
                // 301.
                Graphics graphics = CreateGraphics();
                SizeF size = graphics.MeasureString(
                    _identifierLabel.Text, _identifierLabel.Font);

                return COMPONENT_BUFFER_WIDTH + (int)size.Width + COMPONENT_BUFFER_WIDTH * 3
                    + _iconLabel.Width + COMPONENT_BUFFER_WIDTH + _valueLabel.Width
                    + COMPONENT_BUFFER_WIDTH + _unitsLabel.Width + COMPONENT_BUFFER_WIDTH;
            }
        }

        public event EventHandler ReadOnlyChanged;
        public event EventHandler IsBooleanDataTypeChanged;
        public event EventHandler NumberFormatChanged;
        public event EventHandler SlowIncrementPercentageChanged;
        public event EventHandler FastIncrementPercentageChanged;
        public event EventHandler ShowUpDownButtonsChanged;
        public event EventHandler UpdateContinuouslyChanged;
        public event EventHandler IdentifierChanged;
        public event EventHandler ParameterNameChanged;
        public event EventHandler DeviceNameChanged;

        public bool ReadOnly
        {
            get { return _isReadOnly; }
            set
            {
                // Switches which value control is visible and removes the row from tab order when
                // it is read-only. ParameterIsCompatible reads this flag, so it also affects which
                // parameters are accepted at the next binding.
                _isReadOnly = value;
                _valueLabel.Visible = value;
                _spinEditTextBox.Visible = !value;
                TabStop = !value;

                if (ReadOnlyChanged != null)
                {
                    ReadOnlyChanged(this, new EventArgs());
                }
            }
        }

        public int ValueComponentLeftEdge
        {
            get { return _valueComponentLeftEdge; }
            // Stored even before creation; OnCreateControl applies it then.
            set
            {
                _valueComponentLeftEdge = value;
                if (Created)
                {
                    SetComponentsLayout();
                }
            }
        }

        public int PreferredValueComponentLeftEdge
        {
            get
            {
                // Places the value area so the value label and units fit at the right edge with
                // two buffers. For example, with Width 402, units 60 and value 90: 402-60-90-10 =
                // 242.
                return Width - _unitsLabel.Width - _valueLabel.Width
                    - COMPONENT_BUFFER_WIDTH * 2;
            }
        }

        public bool IsBooleanDataType
        {
            get { return _isBooleanDataType; }
            set
            {
                // ParameterIsCompatible requires an editable row's descriptor to match this flag,
                // and VisibleDynamicProperties hides the numeric settings when it is set.
                _isBooleanDataType = value;
                if (IsBooleanDataTypeChanged != null)
                {
                    IsBooleanDataTypeChanged(this, new EventArgs());
                }
            }
        }
        #endregion

        #region interfaces

        /// <summary>
        /// Re-renders the current value through the new enumeration at once, replacing whatever is
        /// in the text box, including a pending edit. A FormatException shows the unavailable
        /// state, and the label then mirrors the text box.
        /// </summary>
        internal void SetEnumeration(LocalizedEnumeration enumeration)
        {
            _enumeration = enumeration;

            if (_parameter != null && !_parameter.IsReadRestricted)
            {
                try
                {
                    _spinEditTextBox.Text = 
                        _enumeration.GetDisplayString(
                            _parameter.ValueAsString(_numberFormat.ToString(), System.Globalization.CultureInfo.CurrentCulture));
                }
                catch (FormatException)
                {
                    IndicateValueUnavailable();
                }

                _valueLabel.Text = _spinEditTextBox.Text;
            }
        }       

        #endregion

        #region private methods
        private int GetMinimumWidth()
        {
            // Example: with a 16-pixel icon, a 90-pixel value label and 60-pixel units, this gives
            // 100+20+16+90+60 = 286.
            int minValueWidth = VALUE_WIDTH + 10;
            int minIdentiferWidth = 20;

            return minValueWidth + minIdentiferWidth + _iconLabel.Width
                + _valueLabel.Width + _unitsLabel.Width;
        }

        /// <summary>
        /// One menu is shared by three subcontrols. Its single item is enabled or disabled by
        /// SecurityLevelChanged and disabled by SetInErrorState.
        /// </summary>
        private void SetupContextMenu()
        {
            _addToTrendMenuItem = new MenuItem("Add to trend", AddToTrendClicked);
            _contextMenu.MenuItems.Add(0, _addToTrendMenuItem);
            _identifierLabel.ContextMenu = _contextMenu;
            _spinEditTextBox.ContextMenu = _contextMenu;
            _valueLabel.ContextMenu = _contextMenu;
        }

        /// <summary>
        /// The icon label is left out, so it stays enabled in every state.
        /// </summary>
        private void SetControlEnabled(bool enabled)
        {
            _identifierLabel.Enabled = enabled;
            _spinEditTextBox.Enabled = enabled;
            _valueLabel.Enabled = enabled;
            _unitsLabel.Enabled = enabled;
        }
        #endregion

        #region IParameterDocumentUser Members
        public void ParametersAvailable(IParameterDocument paramDocument,
            IParameterPollingGroup pollingGroup)
        {
            // Controls are enabled before the checks below, so the error states also show in
            // enabled controls.
            _parameter = paramDocument.Parameter(_toolParameterName.ParameterName);
            SetControlEnabled(true);

            if (_parameter == null || _parameter.IsHidden)
            {
                SetInErrorState("The parameter is not available from the device's application program.");
                return;
            }

            if (!ParameterIsCompatible)
            {
                SetInErrorState("The parameter is not compatible with this component.");
                return;
            }

            // The descriptor's units win when they are non-empty and differ from the configured
            // default text; for example, configured "psi" with descriptor "kPa" shows kPa while
            // _units keeps psi for ParametersUnavailable to restore.
            if (!String.IsNullOrEmpty(_parameter.Descriptor.Units) && !_parameter.Descriptor.Units.Equals(_units.DefaultText))
            {
                SetDisplayedUnits(new LocalizedString(_parameter.Descriptor.Units));
            }

            // Subscription and polling happen in SecurityLevelChanged, which completes the
            // binding.
            SecurityLevelChanged(pollingGroup);
        }

        /// <summary>
        /// Reverses the binding: it stops updates, clears both value displays, restores the
        /// configured units and disables the row. When nothing is bound, only the display is reset.
        /// Dispose calls it with the null polling group.
        /// </summary>
        public void ParametersUnavailable(IParameterPollingGroup pollingGroup)
        {
            if (_parameter != null)
            {
                _parameter.ValueUpdated -= ValueUpdated;
                _parameter.RemoveFromPollingGroup(pollingGroup, this);
                _parameter = null;
            }

            _spinEditTextBox.Text = String.Empty;
            _valueLabel.Text = String.Empty;
            SetDisplayedUnits(_units);
            _spinEditTextBox.ReadOnly = true;

            SetControlEnabled(false);
            _iconLabel.ImageIndex = -1;
            _firstValidValueRecieved = false;
        }

        /// <summary>
        /// Called at the end of ParametersAvailable and whenever the security level changes; it
        /// returns early when no parameter is bound.
        /// </summary>
        public void SecurityLevelChanged(IParameterPollingGroup pollingGroup)
        {
            if (_parameter == null)
            {
                return;
            }

            _addToTrendMenuItem.Enabled = !_parameter.IsReadRestricted;
            
            // A read-restricted value is hidden behind "Not Authorized", cannot be edited or
            // trended, and stops receiving updates until a later call lifts the restriction.
            if (_parameter.IsReadRestricted)
            {
                _spinEditTextBox.Text = "Not Authorized";
                _spinEditTextBox.ReadOnly = true;
                _iconLabel.ImageIndex = 1;

                _toolTip.SetToolTip(_iconLabel,
                    "The current security level does not allow read access to this value.");
                _parameter.ValueUpdated -= ValueUpdated;
                _parameter.RemoveFromPollingGroup(pollingGroup, this);
            }
            else
            {
                _iconLabel.ImageIndex = -1;
                _spinEditTextBox.Text = String.Empty;
                
                _toolTip.SetToolTip(_iconLabel, String.Empty);
                // A repeated SecurityLevelChanged adds no second handler: the parameter ignores
                // one it already holds.
                _parameter.ValueUpdated += ValueUpdated;

                // Resetting this lets the first value that arrives after the change make the
                // editor writable again.
                _firstValidValueRecieved = false;

                if (_updateContinuously)
                {
                    // The row is removed and then added, so a repeated call leaves it added after
                    // a removal rather than adding on top of an earlier add.
                    _parameter.RemoveFromPollingGroup(pollingGroup, this);
                    _parameter.AddToPollingGroup(pollingGroup, this);
                }
                else
                {
                    // Without continuous updating, a single refresh is requested; ValueUpdated
                    // displays it when it arrives.
                    _parameter.UpdateValue();
                }
            }

            // The label mirrors the text box in every branch; ValueUpdated sets both again when a
            // value arrives.
            _valueLabel.Text = _spinEditTextBox.Text;
        }

        /// <summary>
        /// The registry stores the row and its polling group provider.
        /// </summary>
        public void Register(ParameterDocumentUserRegistry registrationService,
            ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
        {
            registrationService.RegisterParameterDocumentUser(this, pollingGroupProvider);
        }

        public void Unregister(ParameterDocumentUserRegistry registrationService)
        {
            registrationService.UnregisterParameterDocumentUser(this);
        }

        #region private methods
        /// <summary>
        /// Read-only rows accept any data type. Editable rows need a writeable boolean, float,
        /// integer or fixed-real parameter whose booleanness matches IsBooleanDataType. For
        /// example, an editable row with IsBooleanDataType false bound to a boolean parameter is
        /// rejected.
        /// </summary>
        private bool ParameterIsCompatible
        {
            get
            {
                Obtanix.Sid.Descriptors.IDataTypeDescriptor datatype = _parameter.Descriptor.DataTypeDescriptor;
                return ReadOnly || (_parameter.IsWriteable &&
                    (datatype is Obtanix.Sid.Descriptors.BooleanDescriptor) == IsBooleanDataType &&
                    (datatype is Obtanix.Sid.Descriptors.BooleanDescriptor ||
                    datatype is Obtanix.Sid.Descriptors.FloatDescriptor ||
                    datatype is Obtanix.Sid.Descriptors.IntegerDescriptor ||
                    datatype is Obtanix.Sid.Descriptors.FixedRealDescriptor));
            }
        }

        private void SetInErrorState(string error)
        {
            // Dropping the reference makes ValueUpdated, DoCommitAction and the spin buttons
            // return early until the next binding.
            _parameter = null;
            _spinEditTextBox.Text = "Error";
            _spinEditTextBox.ReadOnly = true;
            _valueLabel.Text = _spinEditTextBox.Text;
            _iconLabel.ImageIndex = 0;
            _toolTip.SetToolTip(_iconLabel, error);
            _addToTrendMenuItem.Enabled = false;
        }

        /// <summary>
        /// Runs on each parameter refresh and is also called directly by the NumberFormat setter
        /// and WriteFinished. For a read-restricted parameter only the label is refreshed from the
        /// text box.
        /// </summary>
        private void ValueUpdated(IUpdateValue parameter)
        {
            if (_valueHasChanged || _parameter == null)
            {
                return;
            }

            if (!_parameter.IsValued)
            {
                IndicateValueUnavailable();

            }
            else if (!_parameter.IsReadRestricted)
            {
                _iconLabel.ImageIndex = -1;
                _toolTip.SetToolTip(_iconLabel, String.Empty);
                
                if (!_firstValidValueRecieved)
                {
                    // This happens once per binding and after each unavailable value. Later
                    // refreshes do not re-enable an editor that a commit has made read-only.
                    _spinEditTextBox.ReadOnly = false;
                    _firstValidValueRecieved = true;
                }

                try
                {
                    // The parameter formats its value with the row's number format, and the
                    // enumeration turns that string into display text; a FormatException from
                    // either step shows the unavailable state.
                    _spinEditTextBox.Text = _enumeration.GetDisplayString(
                        _parameter.ValueAsString(_numberFormat.ToString(), System.Globalization.CultureInfo.CurrentCulture));
                }
                catch (FormatException)
                {
                    IndicateValueUnavailable();
                }
            }

            _valueLabel.Text = _spinEditTextBox.Text;
        }

        /// <summary>
        /// Clearing the first-value flag means the next valid value re-enables editing.
        /// </summary>
        private void IndicateValueUnavailable()
        {
            _spinEditTextBox.Text = "Error";
            _spinEditTextBox.ReadOnly = true;
            _firstValidValueRecieved = false;
            _iconLabel.ImageIndex = 0;
            _toolTip.SetToolTip(_iconLabel, "Value Unavailable");
        }

        //If value is invalid notifies the user and returns false, true otherwise.
        private bool DoCommitAction(string value)
        {
            // Buttons are re-enabled on every commit attempt because KeyPress and KeyDown disable
            // them while the user edits.
            _spinEditTextBox.ButtonsEnabled = true;
            // With no pending edit or no parameter this reports success, so Validating lets focus
            // leave.
            if (!_valueHasChanged || this._parameter == null )
            {
                return true;
            }
            
            _spinEditTextBox.ReadOnly = true; // Disable until the write is complete.
            _spinEditTextBox.SelectAll();
            // Because the flag is cleared here, a rejected entry is not checked again on the next
            // focus change unless the user edits again, and ValueUpdated resumes refreshing.
            _valueHasChanged = false;

            //the string value being written is null or empty
            if (string.IsNullOrEmpty(value))
            {
                NotifyUserOfValueError(value);
                return false;
            }

            Obtanix.Sid.TextValue requestedValue = new Obtanix.Sid.TextValue(value, System.Globalization.CultureInfo.CurrentCulture);

            if (!_parameter.IsValidValue(requestedValue))
            {
                NotifyUserOfValueError(value);
                return false;
            }

            // The text box shows the requested value in the row's format before the write
            // completes; non-numeric parameters show the plain string.
            _spinEditTextBox.Text = _parameter is INumericParameter
                ? ((INumericParameter)_parameter).Format(requestedValue, _numberFormat.ToString(), System.Globalization.CultureInfo.CurrentCulture)
                : requestedValue.AsString();

            try
            {
                // The write completes through WriteFinished, and the text box stays read-only
                // until then.
                _parameter.WriteValue(requestedValue, WriteFinished, null);
            }
            catch (Exception ex)
            {
                // A write that throws at once is reported, and the text box is restored from its
                // undo state.
                MessageBox.Show(ex.Message, "Edit failed",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                ResetSpinEditTextBoxOnError();
                return false;
            }

            return true;
        }

        private void NotifyUserOfValueError(string value)
        {
            // The message includes the parameter's write constraint in the row's number format;
            // _parameter is non-null here because DoCommitAction checked it.
            MessageBox.Show("The value " + value + " is either invalid, incomplete, or out of range. \n\nRange: " +
                _parameter.GetWriteConstraintString(_numberFormat.ToString(), System.Globalization.CultureInfo.CurrentCulture), "Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
            ResetSpinEditTextBoxOnError();
        }

        private void ResetSpinEditTextBoxOnError()
        {
            _spinEditTextBox.SelectAll(); // set undo history to last good value
            _spinEditTextBox.Undo();
            // Re-enables editing that DoCommitAction turned off.
            _spinEditTextBox.ReadOnly = false;
        }

        private void WriteFinished(bool succeeded)
        {
            // The write callback can arrive after the row has been disposed.
            if (IsDisposed)
            {
                return;
            }

            this._spinEditTextBox.ReadOnly = false;
            // On failure the parameter's current value replaces the text that DoCommitAction
            // showed; on success that text stays until the next refresh.
            if (!succeeded)
            {
                ValueUpdated(_parameter);
            }
        }
        #endregion
        #endregion

        #region event handlers

        private void _spinEditTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Keystrokes are ignored while the editor is read-only, which includes the time a
            // write is pending.
            if (_spinEditTextBox.ReadOnly)
            {
                return;
            }

            // The KeyPress for Ctrl+C arrives after KeyDown has set the flag, so it passes through
            // once and the flag is cleared.
            if (_isCopying)
            {
                _isCopying = false;
                return;
            }
            else if (_isPasting || _isCutting)
            {
                _isPasting = false;
                _isCutting = false;
                _valueHasChanged = true;
                return;
            }
            else
            {

                // Typing disables the spin buttons until DoCommitAction or Escape re-enables them.
                _spinEditTextBox.ButtonsEnabled = false;

                // Enter commits the current text instead of being inserted.
                if (e.KeyChar == '\r')
                {
                    e.Handled = true;

                    DoCommitAction(_spinEditTextBox.Text);
                    return;
                }
                else if (e.KeyChar == (char)27)
                {
                    e.Handled = true;
                    _spinEditTextBox.Undo();
                    _spinEditTextBox.ButtonsEnabled = true;
                    _valueHasChanged = false;
                }

                // Builds the text as it would be after this keystroke. For example, "12.5" with
                // "2" selected (start 1, length 1) and key '7' becomes "1.5" and then "17.5".
                string str = _spinEditTextBox.Text.Remove(_spinEditTextBox.SelectionStart, _spinEditTextBox.SelectionLength);
                str = str.Insert(_spinEditTextBox.SelectionStart, e.KeyChar.ToString());

                // The ASCII code for the back space key is 8
                if ((!_parameter.IsValidPartialValue(new Obtanix.Sid.TextValue(str, System.Globalization.CultureInfo.CurrentCulture))) &&
                    (e.KeyChar != 8))
                {
                    e.Handled = true;
                }
                else
                {
                    _valueHasChanged = true;
                }
            }
        }

        private void _spinEditTextBox_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling keeps focus in the text box when the commit is rejected.
            e.Cancel = !DoCommitAction(_spinEditTextBox.Text);
        }

        private void _spinEditTextBox_ButtonClick(object sender, SpinEditButtonClickEventArgs e)
        {
            // Nothing happens with empty text or no bound parameter.
            if (String.IsNullOrEmpty(_spinEditTextBox.Text) || _parameter == null)
            {
                return;
            }

            string incrementedValue = null;
           
            try
            {
                INumericParameter numeric = _parameter as INumericParameter;

                if (e.ButtonClicked == SpinEditButtonClickEventArgs.SpinEditButtons.CoarseUp)
                {
                    // The new value is computed from the parameter with a default NumberFormat and
                    // the percentage step; DoCommitAction then shows it in the row's own format.
                    incrementedValue = numeric.GetIncrementedValue(new NumberFormat().ToString(), System.Globalization.CultureInfo.CurrentCulture, _spinEditTextBox.FastUpdateIncrement);
                }
                else if (e.ButtonClicked == SpinEditButtonClickEventArgs.SpinEditButtons.CoarseDown)
                {
                    incrementedValue = numeric.GetDecrementedValue(new NumberFormat().ToString(), System.Globalization.CultureInfo.CurrentCulture, _spinEditTextBox.FastUpdateIncrement);
                }
                else if (e.ButtonClicked == SpinEditButtonClickEventArgs.SpinEditButtons.FineUp)
                {
                    incrementedValue = numeric.GetIncrementedValue(new NumberFormat().ToString(), System.Globalization.CultureInfo.CurrentCulture, _spinEditTextBox.SlowUpdateIncrement);
                }
                else if (e.ButtonClicked == SpinEditButtonClickEventArgs.SpinEditButtons.FineDown)
                {
                    incrementedValue = numeric.GetDecrementedValue(new NumberFormat().ToString(), System.Globalization.CultureInfo.CurrentCulture, _spinEditTextBox.SlowUpdateIncrement);
                }
            }
            catch (Exception ex)
            {
                // Any exception from computing the step is traced and the click is dropped.
                Trace.WriteLine(ex.Message, "TextRow increment/decrement");
                return;
            }

            // If no button case matched, incrementedValue is still null and DoCommitAction reports
            // it as an invalid value.
            _valueHasChanged = true;
            DoCommitAction(incrementedValue);
        }

        private void _spinEditTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Delete produces no KeyPress, so it is marked as an edit here.
            if (e.KeyCode == Keys.Delete)
            {
                _spinEditTextBox.ButtonsEnabled = false;
                _valueHasChanged = true;
                return;
            }
            else if (e.Control && e.KeyCode == Keys.C)
            {
                _isCopying = true;
                return;
            }
            else if (e.Control && e.KeyCode == Keys.X)
            {
                _isCutting = true;
                return;
            }
            else if (e.Control && e.KeyCode == Keys.V)
            {
                _isPasting = true;
                return;
            }

            // Arrow keys act only when spin buttons are shown, and they go through the same path
            // as a button click.
            if (ShowUpDownButtons == SpinEditTextBox.ShowButtons.None)
            {
                return;
            }

            // click the correct button
            if (e.KeyCode == Keys.Down)
            {
                e.Handled = true;
                if (ShowUpDownButtons == SpinEditTextBox.ShowButtons.SmallInc
                    || ShowUpDownButtons == SpinEditTextBox.ShowButtons.Both)
                {
                    _spinEditTextBox_ButtonClick(sender, new SpinEditButtonClickEventArgs(
                        SpinEditButtonClickEventArgs.SpinEditButtons.FineDown));
                }
                else
                {
                    _spinEditTextBox_ButtonClick(sender, new SpinEditButtonClickEventArgs(
                        SpinEditButtonClickEventArgs.SpinEditButtons.CoarseDown));
                }
            }
            else if (e.KeyCode == Keys.Up)
            {
                e.Handled = true;
                if (ShowUpDownButtons == SpinEditTextBox.ShowButtons.SmallInc
                    || ShowUpDownButtons == SpinEditTextBox.ShowButtons.Both)
                {
                    _spinEditTextBox_ButtonClick(sender, new SpinEditButtonClickEventArgs(
                        SpinEditButtonClickEventArgs.SpinEditButtons.FineUp));
                }
                else
                {
                    _spinEditTextBox_ButtonClick(sender, new SpinEditButtonClickEventArgs(
                       SpinEditButtonClickEventArgs.SpinEditButtons.CoarseUp));
                }
            }
        }

        private void _spinEditTextBox_Enter(object sender, EventArgs e)
        {
            // On entry the parameter's write constraint is published to a service found through
            // the parent, and Leave publishes an empty string.
            IWriteConstraintChangeService serviceProvider = (IWriteConstraintChangeService)GetService(typeof(IWriteConstraintChangeService));
            if (serviceProvider != null && _parameter != null)
            {
                serviceProvider.WriteConstraintChanged(_parameter.GetWriteConstraintString(_numberFormat.ToString(), System.Globalization.CultureInfo.CurrentCulture));
            }
        }

        private void _spinEditTextBox_Leave(object sender, EventArgs e)
        {
            IWriteConstraintChangeService serviceProvider =
                (IWriteConstraintChangeService)GetService(typeof(IWriteConstraintChangeService));
            if (serviceProvider != null)
            {
                serviceProvider.WriteConstraintChanged(string.Empty);
            }
        }

        /// <summary>
        /// Passes the parameter name, its descriptor, the identifier, the displayed units and the
        /// enumeration to a trend service found through the parent; the menu item is disabled in
        /// the error and read-restricted states.
        /// </summary>
        private void AddToTrendClicked(object sender, EventArgs e)
        {
            Obtanix.ToolKit.Tool.Trending.ITrendService trendService = 
                (Obtanix.ToolKit.Tool.Trending.ITrendService)GetService(typeof(Obtanix.ToolKit.Tool.Trending.ITrendService));
            if (trendService != null)
            {
                trendService.Add(this._toolParameterName,
                    this._parameter.Descriptor, Identifier, _displayedUnits,
                    _enumeration);
            }
        }
        #endregion

        #region IServiceProvider methods
        /// <summary>
        /// Services come from the parent control; the result is null when there is no parent or the
        /// parent is not a service provider.
        /// </summary>
        public object GetService(Type serviceType)
        {
            IServiceProvider provider = Parent as IServiceProvider;
            if (provider == null)
            {
                return null;
            }

            return provider.GetService(serviceType);
        }
        #endregion

        private void SetComponentsLayout()
        {
            // Example: with a value edge of 250, a 90-pixel value label, units text measuring 40
            // and a 16-pixel icon, the units label becomes 45 wide at 250+90+5 = 345, the icon
            // goes to 250-5-16 = 229, and the identifier gets 219.
            Graphics graphics = CreateGraphics();
            SizeF unitsSize = graphics.MeasureString(_unitsLabel.Text, _unitsLabel.Font);

            SuspendLayout();
            _unitsLabel.Width = (int)unitsSize.Width + COMPONENT_BUFFER_WIDTH;
            _unitsLabel.Left = _valueComponentLeftEdge + _valueLabel.Width + COMPONENT_BUFFER_WIDTH;
            // The value label is shifted left by the text box's own preferred edge so the text
            // box's value area lines up with the shared edge, and the text box takes the same
            // position.
            _valueLabel.Left = _valueComponentLeftEdge - _spinEditTextBox.PreferredValueComponentLeftEdge;
            _spinEditTextBox.Left = _valueLabel.Left;
            _iconLabel.Left = _valueComponentLeftEdge - COMPONENT_BUFFER_WIDTH - _iconLabel.Width;
            _identifierLabel.Width = _iconLabel.Left - 10;
            ResumeLayout();
        }

        private void TextRow_Layout(object sender, LayoutEventArgs e)
        {
            // Only bounds changes after creation trigger a re-layout.
            if (Created && e.AffectedProperty == "Bounds")
            {
                SetComponentsLayout();
            }
        }

        #region IParameterGroupRow members
        /// <summary>
        /// The list allows duplicates, and Remove drops one occurrence per call.
        /// </summary>
        public void AddRowResizeRequestListener(RowResizeRequestListener listener)
        {
            _rowResizeRequestListeners.Add(listener);
        }

        public void RemoveRowResizeRequestListener(RowResizeRequestListener listener)
        {
            _rowResizeRequestListeners.Remove(listener);
        }

        /// <summary>
        /// Called when UnitsText changes after creation.
        /// </summary>
        private void NotifyRowResizeRequestListeners()
        {
            foreach (RowResizeRequestListener listener in _rowResizeRequestListeners)
            {
                listener();
            }
        }
        #endregion

        internal ICollection<string> VisibleDynamicProperties
        {
            // Names the properties that apply to this configuration: boolean rows get none of the
            // numeric settings, and editable numeric rows add the spin settings. For example, a
            // read-only numeric row with no add-in gives Units and NumberFormat.
            get
            {
                List<string> result = new List<string>();
                if (!IsBooleanDataType)
                {
                    if (!ReadOnly)
                    {
                        result.Add("ShowUpDownButtons");
                        result.Add("FastIncrementPercentage");
                        result.Add("SlowIncrementPercentage");
                    }

                    result.Add("Units");
                    result.Add("NumberFormat");
                }

                if (LocalizationProvider.AddInAssigned && _enumeration.CanLocalize)
                {
                    result.Add("Enumeration");
                }

                return result;
            }
        }

        private delegate bool ValueUpdateDelegate();
    }
}
