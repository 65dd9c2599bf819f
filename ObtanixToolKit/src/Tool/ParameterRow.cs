/*
 * A Windows Forms row that lays out an identifier, a status icon, a value control and a units
 * label, with the value control starting at a column edge that its group sets. It connects the
 * value control to one device parameter. A parameter document hands the parameter over through
 * ParametersAvailable; the row checks it, then either polls it continuously or reads it once, and
 * each ValueUpdated event puts the value or an error into the control. Derived rows supply the
 * control and decide compatibility, display and editability. They call WriteValue, whose
 * completion callback shows the new value or asks for a fresh read. ParametersUnavailable, which
 * disposal also runs, undoes all of this.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// What the enumeration and string rows share: the identifier on the left, the value control
    /// from the group's value column on, the units after it and a status icon before it. The row
    /// finds its parameter when the device's document is available, checks that it can show it,
    /// shows its value ("Error" with the reason as a tip when it can't, "Not Authorized" when the
    /// value may not be read) and writes what the user enters, once the parameter accepts it.
    /// </summary>
    [Designer(typeof(RowDesigner))]
    public abstract class ParameterRow : UserControl, IParameterDocumentUser, IServiceProvider, IParameterGroupRow, IDeviceAssociate
    {
        /// <summary>
        /// Gap in pixels between the icon and the value control, and between the value control and
        /// the units.
        /// </summary>
        protected const int ComponentBufferWidth = 5;
        /// <summary>
        /// Fixed width of the value control; MinimumWidth lets the row be narrowed until only half
        /// of it remains.
        /// </summary>
        private const int ValueWidth = 140;

        private readonly OrientableLabel _identifierLabel = new OrientableLabel();
        private readonly Label _unitsLabel = new Label();
        private readonly Label _iconLabel = new Label();
        private readonly ToolTip _toolTip = new ToolTip();
        private readonly ToolParameterName _toolParameterName = new ToolParameterName(null, ParameterName.NullParameterName);
        private LocalizedString _identifier = new LocalizedString(string.Empty);
        private LocalizedString _units = new LocalizedString(string.Empty);
        private bool _updateContinuously = true;
        private bool _readOnly;
        /// <summary>
        /// Left edge of the value column until the group sets ValueComponentLeftEdge, so that all
        /// rows of a group line up.
        /// </summary>
        private int _valueComponentLeftEdge = 230;
        /// <summary>
        /// The group the parameter is polled in, kept so that SecurityLevelChanged and
        /// ParametersUnavailable stop polling in the same group where it was started.
        /// </summary>
        private IParameterPollingGroup _pollingGroup;
        /// <summary>
        /// Multicast delegate built up by the add and remove listener methods. It is called when
        /// the identifier text changes, since that changes PreferredValueComponentLeftEdge.
        /// </summary>
        private RowResizeRequestListener _rowResizeRequested;

        public event EventHandler IdentifierChanged;
        public event EventHandler ParameterNameChanged;
        public event EventHandler DeviceNameChanged;
        public event EventHandler UpdateContinuouslyChanged;
        public event EventHandler ReadOnlyChanged;

        protected ParameterRow()
        {
            _identifierLabel.TextAlign = ContentAlignment.MiddleLeft;
            _identifierLabel.TextFormat = OrientableLabel.StringFormats.NoClip;
            _unitsLabel.TextAlign = ContentAlignment.MiddleLeft;
            _iconLabel.Size = new Size(16, 16);
            _iconLabel.ImageList = ComponentImageList.Singleton;
            Controls.AddRange(new Control[] { _identifierLabel, _unitsLabel, _iconLabel });
            // Default row size: with the default edge of 230, the value spans 230 to 370 and the
            // units get the remaining 85 pixels.
            Size = new Size(460, 27);
            ResizeRedraw = true;
        }

        /// <summary>
        /// The control the value is shown and entered in.
        /// </summary>
        protected abstract Control ValueControl { get; }

        /// <summary>
        /// The parameter shown, while the row can show it.
        /// </summary>
        protected IBasicParameter Parameter { get; private set; }

        public DeviceName DeviceName
        {
            get { return _toolParameterName.DeviceName; }
            set { _toolParameterName.DeviceName = value; DeviceNameChanged?.Invoke(this, EventArgs.Empty); }
        }

        public ParameterName ParameterName
        {
            get { return _toolParameterName.ParameterName; }
            set { _toolParameterName.ParameterName = value; ParameterNameChanged?.Invoke(this, EventArgs.Empty); }
        }

        public LocalizedString Identifier
        {
            get { return _identifier; }
            set
            {
                // A null identifier is kept as empty text, so the getter and the label never see
                // null. The resize request lets the group recompute the shared value column from
                // the new preferred width.
                _identifier = value ?? new LocalizedString(string.Empty);
                _identifierLabel.Text = _identifier.ToString();
                _rowResizeRequested?.Invoke();
                IdentifierChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public LocalizedString UnitsText
        {
            get { return _units; }
            set
            {
                // Units only use the space to the right of the value, so a new layout is enough
                // and no group resize is requested.
                _units = value ?? new LocalizedString(string.Empty);
                _unitsLabel.Text = _units.ToString();
                LayoutRow();
            }
        }

        public bool UpdateContinuously
        {
            get { return _updateContinuously; }
            set { _updateContinuously = value; UpdateContinuouslyChanged?.Invoke(this, EventArgs.Empty); }
        }

        public bool ReadOnly
        {
            get { return _readOnly; }
            set
            {
                _readOnly = value;
                // Editability also depends on the parameter's flags, so the derived row recomputes
                // it instead of using this flag alone.
                UpdateEditable();
                ReadOnlyChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Whether the user may enter a value now.
        /// </summary>
        protected bool IsEditable
        {
            // False whenever no parameter is bound, including after ShowError or
            // ParametersUnavailable, so WriteValue does nothing in those states.
            get { return !_readOnly && Parameter != null && Parameter.IsWriteable && !Parameter.IsReadRestricted && !Parameter.IsWriteRestricted; }
        }

        #region IParameterGroupRow

        public int MinimumWidth
        {
            // With the default edge this is 230 + 140 / 2 = 300 pixels.
            get { return _valueComponentLeftEdge + ValueWidth / 2; }
        }

        public int PreferredWidth
        {
            // Example: with a preferred left edge of 126 and units 30 wide, the result is 126 +
            // 140 + 5 + 30 = 301.
            get { return PreferredValueComponentLeftEdge + ValueWidth + ComponentBufferWidth + _unitsLabel.PreferredWidth; }
        }

        public int ValueComponentLeftEdge
        {
            get { return _valueComponentLeftEdge; }
            set
            {
                _valueComponentLeftEdge = value;
                LayoutRow();
            }
        }

        public int PreferredValueComponentLeftEdge
        {
            // Identifier text width, plus a gap on each side of the icon, plus the icon itself; an
            // identifier 100 wide gives 100 + 10 + 16 = 126.
            get { return _identifierLabel.PreferredWidth + 2 * ComponentBufferWidth + _iconLabel.Width; }
        }

        public void AddRowResizeRequestListener(RowResizeRequestListener listener)
        {
            _rowResizeRequested += listener;
        }

        public void RemoveRowResizeRequestListener(RowResizeRequestListener listener)
        {
            _rowResizeRequested -= listener;
        }

        protected void LayoutRow()
        {
            Control value = ValueControl;
            // The value control comes from the derived row and may not exist yet, for example
            // during a layout raised while the row is still being constructed; nothing is placed
            // until it does.
            if (value == null)
            {
                return;
            }
            // The icon sits just left of the value column and is centred vertically. With the
            // defaults it goes to x = 230 - 5 - 16 = 209 and y = (27 - 16) / 2 = 5.
            _iconLabel.Location = new Point(_valueComponentLeftEdge - ComponentBufferWidth - _iconLabel.Width, (Height - _iconLabel.Height) / 2);
            // The identifier fills from x = 1 up to 2 pixels short of the icon, with its width
            // clamped at zero when the value column is pushed far left.
            _identifierLabel.SetBounds(1, 0, Math.Max(0, _iconLabel.Left - 2), Height);
            value.SetBounds(_valueComponentLeftEdge, (Height - value.Height) / 2, ValueWidth, value.Height);
            // Units take whatever width remains to the right of the value. A row narrower than
            // value.Right + 5 gets a units label of zero width, not a negative one.
            _unitsLabel.SetBounds(value.Right + ComponentBufferWidth, 0, Math.Max(0, Width - value.Right - ComponentBufferWidth), Height);
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            LayoutRow();
        }

        #endregion

        #region IParameterDocumentUser

        public void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroup pollingGroup)
        {
            IBasicParameter parameter = paramDocument.Parameter(_toolParameterName.ParameterName);
            // A hidden parameter is treated the same as one the document lacks.
            if (parameter == null || parameter.IsHidden)
            {
                ShowError("The parameter is not available from the device's application program.");
                return;
            }
            // The derived row's reason, if any, becomes the error tooltip. Parameter stays null,
            // so the row ignores updates and cannot be edited.
            string incompatibility = CheckCompatibility(parameter);
            if (incompatibility != null)
            {
                ShowError(incompatibility);
                return;
            }
            // Parameter is set before BindParameter so the derived row can read it, and before the
            // ValueUpdated subscription so the handler's null check passes.
            Parameter = parameter;
            _pollingGroup = pollingGroup;
            ValueControl.Enabled = true;
            BindParameter(parameter);
            Parameter.ValueUpdated += ValueUpdated;
            // Starts polling, or a single read, for the current security level and sets
            // editability.
            SecurityLevelChanged(pollingGroup);
        }

        public void ParametersUnavailable(IParameterPollingGroup pollingGroup)
        {
            if (Parameter != null)
            {
                Parameter.ValueUpdated -= ValueUpdated;
                // Polling is stopped in the group it was started in; the argument is used only
                // when no group was stored.
                Parameter.RemoveFromPollingGroup(_pollingGroup ?? pollingGroup, this);
                Parameter = null;
            }
            _pollingGroup = null;
            // Clears and disables the control and removes the icon, leaving the row blank until
            // parameters are available again.
            ShowValue(string.Empty);
            ValueControl.Enabled = false;
            ShowIcon(ComponentImageList.Images.NoImage, string.Empty);
        }

        public void SecurityLevelChanged(IParameterPollingGroup pollingGroup)
        {
            if (Parameter == null)
            {
                return;
            }
            if (Parameter.IsReadRestricted)
            {
                // Polling stops while reading is forbidden, and ValueUpdated skips restricted
                // parameters, so the "Not Authorized" text stays in place.
                Parameter.RemoveFromPollingGroup(_pollingGroup, this);
                ShowValue("Not Authorized");
                ShowIcon(ComponentImageList.Images.Restricted, "The current security level does not allow read access to this value.");
            }
            else
            {
                ShowIcon(ComponentImageList.Images.NoImage, string.Empty);
                if (_updateContinuously)
                {
                    // Removing first keeps repeated calls, one per security change, from adding
                    // the row to the polling group twice.
                    Parameter.RemoveFromPollingGroup(_pollingGroup, this);
                    Parameter.AddToPollingGroup(_pollingGroup, this);
                }
                else
                {
                    // Without continuous updates the value is read once, and the resulting
                    // ValueUpdated event shows it.
                    Parameter.UpdateValue();
                }
            }
            // The restriction flags feed IsEditable, so the derived row re-evaluates its editor
            // after every change.
            UpdateEditable();
        }

        public void Register(ParameterDocumentUserRegistry registrationService, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
        {
            registrationService.RegisterParameterDocumentUser(this, pollingGroupProvider);
        }

        public void Unregister(ParameterDocumentUserRegistry registrationService)
        {
            registrationService.UnregisterParameterDocumentUser(this);
        }

        #endregion

        /// <summary>
        /// Why the row can't show the parameter; null when it can.
        /// </summary>
        protected abstract string CheckCompatibility(IBasicParameter parameter);

        /// <summary>
        /// Readies the value control for the parameter found.
        /// </summary>
        protected virtual void BindParameter(IBasicParameter parameter)
        {
        }

        protected abstract void ShowValue(string value);

        protected abstract void UpdateEditable();

        private void ValueUpdated(IUpdateValue parameter)
        {
            // Polled values are ignored while a write is in progress, so they do not replace the
            // value being written. They are also ignored after disposal, because events can still
            // arrive.
            if (Parameter == null || Parameter.IsWriting || Parameter.IsReadRestricted || IsDisposed)
            {
                return;
            }
            if (!Parameter.IsValued)
            {
                ShowValue("Error");
                ShowIcon(ComponentImageList.Images.Error, "Value Unavailable");
                return;
            }
            ShowIcon(ComponentImageList.Images.NoImage, string.Empty);
            // The value is formatted in the current culture, the same culture WriteValue uses to
            // read entered text.
            ShowValue(Parameter.ValueAsString(null, CultureInfo.CurrentCulture));
        }

        /// <summary>
        /// Writes what the user entered, if the parameter accepts it; otherwise tells the user the
        /// parameter's range and shows the device's value again. Returns whether it was written.
        /// </summary>
        protected bool WriteValue(string text)
        {
            if (!IsEditable)
            {
                return false;
            }
            TextValue value = new TextValue(text, CultureInfo.CurrentCulture);
            if (!Parameter.IsValidValue(value))
            {
                MessageBox.Show("The value " + text + " is either invalid, incomplete, or out of range. \n\nRange: " +
                    Parameter.GetWriteConstraintString(null, CultureInfo.CurrentCulture), "Error", MessageBoxButtons.OK, MessageBoxIcon.Information);
                // Puts the device's last value back into the control, replacing the rejected text.
                ValueUpdated(Parameter);
                return false;
            }
            // The outcome is reported later to WriteFinished; returning true here only means the
            // write was started.
            Parameter.WriteValue(value, WriteFinished);
            return true;
        }

        private void WriteFinished(bool succeeded)
        {
            // The row may have been disposed, or may have lost its parameter, while the write was
            // pending.
            if (IsDisposed || Parameter == null)
            {
                return;
            }
            if (succeeded)
            {
                // On success the parameter's value is shown straight away. On failure a fresh read
                // is requested, and its update returns the control to what the device holds.
                ValueUpdated(Parameter);
            }
            else
            {
                Parameter.UpdateValue();
            }
        }

        private void ShowError(string error)
        {
            // Clearing Parameter makes IsEditable false and makes ValueUpdated and WriteFinished
            // ignore late events.
            Parameter = null;
            ShowValue("Error");
            ValueControl.Enabled = false;
            ShowIcon(ComponentImageList.Images.Error, error);
        }

        private void ShowIcon(ComponentImageList.Images image, string toolTip)
        {
            // The enum's numeric value is used as the index into the shared image list.
            _iconLabel.ImageIndex = (int)image;
            _toolTip.SetToolTip(_iconLabel, toolTip);
        }

        public new object GetService(Type serviceType)
        {
            // Services come from the containing control when it provides them; a row without such
            // a parent returns null for every service type.
            IServiceProvider parent = Parent as IServiceProvider;
            return parent != null ? parent.GetService(serviceType) : null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && !IsDisposed)
            {
                // Listeners are dropped first, so nothing reacts to resize requests while the row
                // is torn down.
                _rowResizeRequested = null;
                // Releases the parameter, using the stored polling group when there is one and the
                // null group otherwise.
                ParametersUnavailable(NullParameterPollingGroup.Singleton);
                _toolTip.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
