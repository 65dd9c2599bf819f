using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ColorRepresentations;

namespace Obtanix.ToolKit.Tool
{
    [Designer(typeof(ToggleButtonDesigner))]
    public class ToggleButton : UserControl, IParameterDocumentUser, IParameterDocumentUserRegistryUser, IDeviceAssociate
    {
        public ToggleButton()
        {
            InitializeComponent();
            InitializeSecurityComponents();
        }

        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                if (disposing)
                {
                    if (_components != null)
                    {
                        _components.Dispose();
                    }

                    // Unsubscribes from the parameter and leaves polling. Otherwise the parameter
                    // would keep calling back into a disposed control.
                    ParametersUnavailable(NullParameterPollingGroup.Singleton);
                }
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this._checkBox = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // _checkBox
            // 
            this._checkBox.Appearance = System.Windows.Forms.Appearance.Button;
            this._checkBox.AutoEllipsis = true;
            this._checkBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this._checkBox.Enabled = false;
            this._checkBox.FlatAppearance.BorderColor = System.Drawing.SystemColors.ButtonShadow;
            this._checkBox.FlatAppearance.CheckedBackColor = System.Drawing.SystemColors.Control;
            this._checkBox.FlatAppearance.MouseDownBackColor = System.Drawing.SystemColors.Control;
            this._checkBox.FlatAppearance.MouseOverBackColor = System.Drawing.SystemColors.Control;
            this._checkBox.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this._checkBox.Location = new System.Drawing.Point(0, 0);
            this._checkBox.Name = "_checkBox";
            this._checkBox.Size = new System.Drawing.Size(113, 23);
            this._checkBox.TabIndex = 0;
            this._checkBox.Text = "Toggle";
            this._checkBox.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this._checkBox.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this._checkBox.UseMnemonic = false;
            this._checkBox.Click += new System.EventHandler(this._checkBox_Click);
            this._checkBox.CheckedChanged += new System.EventHandler(this._checkBox_CheckedChanged);
            this.Controls.Add(this._checkBox);
            this.Name = "ToggleButton";
            this.Size = new System.Drawing.Size(113, 23);
            this.ResumeLayout(false);

        }

        private const string TrueImageKey = "TrueImage";
        private const string FalseImageKey = "FalseImage";
        private const string ErrorImageKey = "ErrorImage";
        private const string RestrictedImageKey = "RestrictedImage";

        private LocalizedString _falseButtonText;
        private LocalizedString _trueButtonText;
        private SerializableColor _trueButtonColor = RunButton.BackColorDefault;
        private SerializableColor _falseButtonColor = RunButton.BackColorDefault;
        private SerializableColor _trueTextColor = RunButton.ForeColorDefault;
        private SerializableColor _falseTextColor = RunButton.ForeColorDefault;
        private readonly Dictionary<string, Image> _images = new Dictionary<string, Image>();
        private IBasicParameter _parameter;
        private IParameterPollingGroup _pollingGroup;
        private readonly ToolParameterName _toolParameterName = new ToolParameterName(null, ParameterName.NullParameterName);
        private bool _reverseLogic;
        private bool _updateContinuously;

        /// <summary>
        /// Maps the checkbox state back to the parameter value through ReverseLogic. For example,
        /// Checked=true with ReverseLogic=true gives false.
        /// </summary>
        private bool IsValueTrue
        {
            get
            {
                if (_checkBox.Checked)
                {
                    return !_reverseLogic;
                }
                return _reverseLogic;
            }
        }

        /// <summary>
        /// Side effect: if the button is enabled but has no parameter, or the parameter is
        /// read-restricted, this getter switches the button into the error or restricted display
        /// and returns false. Callers then leave text, colors and image alone, so those states are
        /// not overwritten.
        /// </summary>
        private bool CanSetProperties
        {
            get
            {
                // Enabled is set to true at the start of ParametersAvailable. So a null parameter
                // only counts as an error after the device has been connected. At design time, or
                // while parameters are unavailable, a null parameter is normal.
                if ((_parameter == null) && (_checkBox.Enabled))
                {
                    SetInErrorState("This parameter could not be found.");
                    return false;
                }
                if ((_parameter != null) && (_parameter.IsReadRestricted))
                {
                    SetReadRestrictedState();
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// <para>The name of the device that provides the parameter.</para>
        /// </summary>
        /// <value>
        /// <para>The name of the device that provides the parameter.</para>
        /// </value>
        [Category("Data"), DisplayName("Device"), Description("The name of the device that provides the parameter."), Editor(typeof(DeviceNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public DeviceName DeviceName
        {
            get { return _toolParameterName.DeviceName; }
            set
            {
                _toolParameterName.DeviceName = value;
                if (DeviceNameChanged != null)
                {
                    DeviceNameChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// <para>The name of the parameter associated with this component.  The name is hiearchical and the parts of the name are separated with a period ('.').  Periods within a name are represented with two periods ('..').  Parameter names are defined by the device application.</para>
        /// </summary>
        /// <value>
        /// <para>The name of the parameter associated with this component.  The name is hiearchical and the parts of the name are separated with a period ('.').  Periods within a name are represented with two periods ('..').  Parameter names are defined by the device application.</para>
        /// </value>
        /// <remarks>
        /// <para>
        /// This property displays the elements of the name separated by periods.  For example, the name <C>ScheduledMaintenance..PulsesPerRevolution</C> would display like this: <C>ScheduledMaintenance.PulsesPerRevolution</C>.  
        /// </para>
        /// <para>
        /// Note that periods that are part of the name are represented with two periods.  For example, the name <C>ScheduledMaintenance..PulsesPerRevolution</C> would actually contain these three parts: <C>ScheduledMaintenance</C>, <C></C> (empty string), and <C>PulsesPerRevolutions</C>.
        /// </para></remarks>
        [Category("Data"), DisplayName("Parameter Name"), Description("The name of the parameter associated with this component. The name is hiearchical and the parts of the name are separated with a period ('.').  Periods within a name are represented with two periods ('..'). Parameter names are defined by the device application.")]
        public ParameterName ParameterName
        {
            get { return _toolParameterName.ParameterName; }
            set
            {
                _toolParameterName.ParameterName = value;
                if (ParameterNameChanged != null)
                {
                    ParameterNameChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// <para>The font point size for the text on the button.</para>
        /// </summary>
        /// <value>
        /// <para>The font point size for the text on the button.</para>
        /// </value>
        [DisplayName("Font Size"), Category("Appearance"), Description("The font point size for the text on the button."), DefaultValue(8.25f)]
        public float FontSize
        {
            get
            {
                return _checkBox.Font.Size;
            }
            set
            {
                // Creates a new Font that keeps the family, and only the size changes. Style is
                // not carried over.
                _checkBox.Font = new Font(_checkBox.Font.FontFamily, value);
                if (FontSizeChanged != null)
                {
                    FontSizeChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// <para>The image to display on the button when the underlying value is <C>true</C>.</para>
        /// </summary>
        /// <value>
        /// <para>The image to display on the button when the underlying value is <C>true</C>.</para>
        /// </value>
        [Category("Appearance"), DisplayName("True Image"), Description("The image to display on the button when the underlying value is true."),Editor(typeof(ImagePropertyEditor),typeof(System.Drawing.Design.UITypeEditor))]
        public Image TrueImage
        {
            get
            {

                Image image;
                _images.TryGetValue(TrueImageKey, out image);
                return image;
            }
            set
            {
                // Removing the old entry before adding keeps Add from throwing on a duplicate key.
                // Assigning null simply clears the image.
                if (_images.ContainsKey(TrueImageKey))
                {
                    _images.Remove(TrueImageKey);
                }

                if (value != null)
                {
                    _images.Add(TrueImageKey, value);
                }

                SetImage();
                if (TrueImageChanged != null)
                {
                    TrueImageChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// <para>Text for the button when the underlying value is <C>true</C>.</para>
        /// </summary>
        /// <value>
        /// <para>Text for the button when the underlying value is <C>true</C>.</para>
        /// </value>
        [Category("Appearance"), DisplayName("True Text"), Description("Text for the button when the underlying value is true.")]
        public LocalizedString TrueText
        {
            get
            {
                return _trueButtonText;
            }
            set
            {
                _trueButtonText = value;
                SetCheckBoxProperties();
                if (TrueTextChanged != null)
                {
                    TrueTextChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// <para>Color of the button text when the underlying value is <C>true</C>.</para>
        /// </summary>
        /// <value>
        /// <para>Color of the button text when the underlying value is <C>true</C>.</para>
        /// </value>
        [Category("Appearance"), DisplayName("True Text Color"), Description("Color of the button text when the underlying value is true."), SystemColorName(KnownColor.ControlText)]
        public SerializableColor TrueTextColor
        {
            get
            {
                return _trueTextColor;
            }

            set
            {
                _trueTextColor = value;
                SetCheckBoxProperties();
                if (TrueTextColorChanged != null)
                {
                    TrueTextColorChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// <para>Color of the button when the underlying value is <C>true</C>.</para>
        /// </summary>
        /// <value>
        /// <para>Color of the button when the underlying value is <C>true</C>.</para>
        /// </value>
        [Category("Appearance"), DisplayName("True Button Color"), Description("Color of the button when the underlying value is true."), SystemColorName(KnownColor.Control)]
        public SerializableColor TrueButtonColor
        {
            get
            {
                return _trueButtonColor;
            }

            set
            {
                _trueButtonColor = value;
                SetCheckBoxProperties();
                if (TrueButtonColorChanged != null)
                {
                    TrueButtonColorChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// <para>The image to display on the button when the underlying value is <C>false</C>.</para>
        /// </summary>
        /// <value>
        /// <para>The image to display on the button when the underlying value is <C>false</C>.</para>
        /// </value>
        [Category("Appearance"), DisplayName("False Image"), Description("The image to display on the button when the underlying value is false."),Editor(typeof(ImagePropertyEditor),typeof(System.Drawing.Design.UITypeEditor))]
        public Image FalseImage
        {
            get
            {
                Image image;
                _images.TryGetValue(FalseImageKey, out image);
                return image;
            }
            set
            {
                if (_images.ContainsKey(FalseImageKey))
                {
                    _images.Remove(FalseImageKey);
                }

                if (value != null)
                {
                    _images.Add(FalseImageKey, value);
                }

                SetImage();
                if (FalseImageChanged != null)
                {
                    FalseImageChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// <para>Text for the button when the underlying value is <C>false</C>.</para>
        /// </summary>
        /// <value>
        /// <para>Text for the button when the underlying value is <C>false</C>.</para>
        /// </value>
        [Category("Appearance"), DisplayName("False Text"), Description("Text for the button when the underlying value is false.")]
        public LocalizedString FalseText
        {
            get
            {
                return _falseButtonText;
            }
            set
            {
                _falseButtonText = value;
                SetCheckBoxProperties();
                if (FalseTextChanged != null)
                {
                    FalseTextChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// <para>Color of the button text when the underlying value is <C>false</C>.</para>
        /// </summary>
        /// <value>
        /// <para>Color of the button text when the underlying value is <C>false</C>.</para>
        /// </value>
        [Category("Appearance"), DisplayName("False Text Color"), Description("Color of the button text when the underlying value is false."), SystemColorName(KnownColor.ControlText)]
        public SerializableColor FalseTextColor
        {
            get
            {
                return _falseTextColor;
            }

            set
            {
                _falseTextColor = value;
                SetCheckBoxProperties();
                if (FalseTextColorChanged != null)
                {
                    FalseTextColorChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// <para>Color of the button when the underlying value is <C>false</C>.</para>
        /// </summary>
        /// <value>
        /// <para>Color of the button when the underlying value is <C>false</C>.</para>
        /// </value>
        [Category("Appearance"), DisplayName("False Button Color"), Description("Color of the button when the underlying value is false."), SystemColorName(KnownColor.Control)]
        public SerializableColor FalseButtonColor
        {
            get
            {
                return _falseButtonColor;
            }

            set
            {
                _falseButtonColor = value;
                SetCheckBoxProperties();
                if (FalseButtonColorChanged != null)
                {
                    FalseButtonColorChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// <para>If set to True, pressed means false and normal means true.</para>
        /// </summary>
        /// <value>
        /// <para>A <C>bool</C> value.</para>
        /// </value>
        [Category("Behavior"), DefaultValue(false), DisplayName("Reverse Logic"), Description("If set to True, pressed means false and normal means true.")]
        public bool ReverseLogic
        {
            get
            {
                return _reverseLogic;
            }
            set
            {
                // An assignment with the same value returns here, so it neither flips the box nor
                // raises the event.
                if (value == _reverseLogic)
                {
                    return;
                }
                // With a bound parameter, the display is rebuilt from the device value under the
                // new mapping. Without one, flipping Checked keeps the same logical value shown,
                // and CheckedChanged then redraws.
                _reverseLogic = value;
                if (_parameter != null)
                {
                    _parameter.UpdateValue();
                }
                else
                {
                    _checkBox.Checked = !_checkBox.Checked;
                    SetCheckBoxProperties();
                }
                if (ReverseLogicChanged != null)
                {
                    ReverseLogicChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// <para>If set to <see langword="true"/>, causes the parameter value to be updated at a predefined rate.</para>
        /// </summary>
        /// <value>
        /// <para>A <see cref="System.Boolean">Boolean</see> value.</para>
        /// </value>
        [DefaultValue(false), Category("Behavior"), Description("If set to True, causes the parameter value to be updated at a predefined rate.")]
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

        /// <summary>
        /// <para>Raised when the value of the <see cref="TrueText"/> property is changed.</para>
        /// </summary>
        /// <remarks>
        /// <para>
        /// This event is raised after the value of the <see cref="TrueText"/> property is changed.
        /// </para></remarks>
        public event EventHandler TrueTextChanged;

        /// <summary>
        /// <para>Raised when the value of the <see cref="FalseText"/> property is changed.</para>
        /// </summary>
        /// <remarks>
        /// <para>
        /// This event is raised after the value of the <see cref="FalseText"/> property is changed.
        /// </para></remarks>
        public event EventHandler FalseTextChanged;

        /// <summary>
        /// <para>Raised when the value of the <see cref="TrueTextColor"/> property is changed.</para>
        /// </summary>
        /// <remarks>
        /// <para>
        /// This event is raised after the value of the <see cref="TrueTextColor"/> property is changed.
        /// </para></remarks>
        public event EventHandler TrueTextColorChanged;

        /// <summary>
        /// <para>Raised when the value of the <see cref="FalseTextColor"/> property is changed.</para>
        /// </summary>
        /// <remarks>
        /// <para>
        /// This event is raised after the value of the <see cref="FalseTextColor"/> property is changed.
        /// </para></remarks>
        public event EventHandler FalseTextColorChanged;

        /// <summary>
        /// <para>Raised when the value of the <see cref="TrueButtonColor"/> property is changed.</para>
        /// </summary>
        /// <remarks>
        /// <para>
        /// This event is raised after the value of the <see cref="TrueButtonColor"/> property is changed.
        /// </para></remarks>
        public event EventHandler TrueButtonColorChanged;

        /// <summary>
        /// <para>Raised when the value of the <see cref="FalseButtonColor"/> property is changed.</para>
        /// </summary>
        /// <remarks>
        /// <para>
        /// This event is raised after the value of the <see cref="FalseButtonColor"/> property is changed.
        /// </para></remarks>
        public event EventHandler FalseButtonColorChanged;

        /// <summary>
        /// <para>Raised when the value of the <see cref="FontSize"/> property is changed.</para>
        /// </summary>
        /// <remarks>
        /// <para>
        /// This event is raised after the value of the <see cref="FontSize"/> property is changed.
        /// </para></remarks>
        public event EventHandler FontSizeChanged;

        /// <summary>
        /// <para>Raised when the value of the <see cref="ParameterName"/> property is changed.</para>
        /// </summary>
        /// <remarks>
        /// <para>
        /// This event is raised after the value of the <see cref="ParameterName"/> property is changed.
        /// </para></remarks>
        public event EventHandler ParameterNameChanged;

        /// <summary>
        /// <para>Raised when the value of the <see cref="DeviceName"/> property is changed.</para>
        /// </summary>
        /// <remarks>
        /// <para>
        /// This event is raised after the value of the <see cref="DeviceName"/> property is changed.
        /// </para></remarks>
        public event EventHandler DeviceNameChanged;

        /// <summary>
        /// <para>Raised when the value of the <see cref="TrueImage"/> property is changed.</para>
        /// </summary>
        /// <remarks>
        /// <para>
        /// This event is raised after the value of the <see cref="TrueImage"/> property is changed.
        /// </para></remarks>
        public event EventHandler TrueImageChanged;

        /// <summary>
        /// <para>Raised when the value of the <see cref="FalseImage"/> property is changed.</para>
        /// </summary>
        /// <remarks>
        /// <para>
        /// This event is raised after the value of the <see cref="FalseImage"/> property is changed.
        /// </para></remarks>
        public event EventHandler FalseImageChanged;

        /// <summary>
        /// <para>Raised when the <see cref="ReverseLogic"/> property changes.</para>
        /// </summary>
        public event EventHandler ReverseLogicChanged;

        /// <summary>
        /// <para>Raised when the <see cref="UpdateContinuously"/> property changes.</para>
        /// </summary>
        public event EventHandler UpdateContinuouslyChanged;

        #region Device initialize and polling/security fields/methods

        private void InitializeSecurityComponents()
        {
            if (_components == null)
            {
                _components = new Container();
            }

            _toolTip = new ToolTip(_components);
            _toolTip.ShowAlways = true;

            // The error and restricted images sit in the same dictionary as the user images.
            // SetInaccessibleState looks them up by key, so these two entries must exist before
            // any error state is shown.
            _images.Add(ErrorImageKey, ComponentImageList.Singleton.Images[0]);
            _images.Add(RestrictedImageKey, ComponentImageList.Singleton.Images[1]);  
        }

        /// <summary>
        /// <para>The available parameters are provided by the parameter document.</para>
        /// </summary>
        /// <param name="paramDocument">The parameter document that provides the updated parameter references.</param>
        /// <param name="pollingGroup">The polling group to use when requesting periodic polling of the parameter.</param>
        public void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroup pollingGroup)
        {
            // Enabled has to be set before any SetInErrorState call. CanSetProperties relies on
            // Enabled to tell a missing parameter apart from "not connected yet".
            _checkBox.Enabled = true;
            _parameter = paramDocument.Parameter(_toolParameterName.ParameterName);

            // Each failed check puts the button into the error state and returns. The parameter is
            // then never subscribed or polled.
            if ((_parameter == null) || _parameter.IsHidden)
            {
                SetInErrorState("The parameter is not available from the device's application program.");
                return;
            }
            if (!ParameterIsCompatible)
            {
                SetInErrorState("The parameter is not compatible with this component.");
                return;
            }
            if (!_parameter.IsWriteable)
            {
                SetInErrorState("This parameter is read-only.");
                return;
            }
            // Subscribing, and polling or a one-time read, is handled in one place, so that
            // security changes and first connection follow the same path.
            SecurityLevelChanged(pollingGroup);
        }

        /// <summary>
        /// Parameters are not available and will not be available for a while.
        /// </summary>
        public void ParametersUnavailable(IParameterPollingGroup pollingGroup)
        {
            if (_parameter != null)
            {
                _parameter.ValueUpdated -= ValueUpdated;
                _parameter.RemoveFromPollingGroup(pollingGroup, this);
                _parameter = null;
            }
            // AutoCheck is turned off before SetNormalState, so the button can't be toggled until
            // a value arrives and ValueUpdated allows it.
            _checkBox.AutoCheck = false;
            _checkBox.Enabled = false;
            SetNormalState();
        }

        /// <summary>
        /// <para>Change polling and value update properties when security levels change.</para>
        /// </summary>
        /// <param name="pollingGroup">The polling group to use when requesting periodic polling of the parameter.</param>
        public void SecurityLevelChanged(IParameterPollingGroup pollingGroup)
        {
            // Nothing to do when no parameter is bound, including after an error state cleared it.
            if (_parameter == null)
            {
                return;
            }
            _pollingGroup = pollingGroup;

            if (_parameter.IsReadRestricted)
            {
                SetReadRestrictedState();
                // A restricted parameter is unsubscribed and removed from polling, so no values
                // arrive while access is not allowed.
                _parameter.ValueUpdated -= ValueUpdated;
                _parameter.RemoveFromPollingGroup(pollingGroup, this);
                return;
            }

            SetNormalState();
            // This handler can run again on each security change. Polling is left first, so
            // repeated calls join it once; the parameter ignores a handler it already holds.
            _parameter.RemoveFromPollingGroup(pollingGroup, this);
            _parameter.ValueUpdated += ValueUpdated;
            // With continuous updates the polling group keeps refreshing the value. Otherwise a
            // single read fills in the current value.
            if (_updateContinuously)
            {
                _parameter.AddToPollingGroup(pollingGroup, this);
            }
            else
            {
                _parameter.UpdateValue();
            }
        }

        /// <summary>
        /// <para>Register with a <see cref="ParameterDocumentUserRegistry"/>.</para>
        /// </summary>
        /// <param name="registrationService"><see cref="ParameterDocumentUserRegistry"/> used by an owner <see cref="Control">Control</see> for registering <see cref="IParameterDocumentUserRegistryUser">IParameterDocumentUserRegistryUsers</see>.</param>
        /// <param name="pollingGroupProvider"><see cref="Obtanix.DataAccess.ParameterDocumentUserRegistry.PollingGroupProviderDelegate">PollingGroupProviderDelegate</see> used by the <see cref="ParameterDocumentUserRegistry"/> to retrieve an <see cref="IParameterDocumentUserRegistryUser"/>'s <see cref="IParameterPollingGroup"/>.</param>
        public void Register(ParameterDocumentUserRegistry registrationService, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
        {
            registrationService.RegisterParameterDocumentUser(this, pollingGroupProvider);
        }

        /// <summary>
        /// <para>Remove the registration of this <see cref="IParameterDocumentUserRegistryUser"/>.</para>
        /// </summary>
        /// <param name="registrationService"><see cref="ParameterDocumentUserRegistry"/> used by an owner <see cref="Control">Control</see> for registering IParameterDocumentUsers.</param>
        public void Unregister(ParameterDocumentUserRegistry registrationService)
        {
            registrationService.UnregisterParameterDocumentUser(this);
        }

        /// <summary>
        /// <para>Determine if a parameter is compatible with this component. <see langword="false"/>, otherwise.</para>
        /// </summary>
        /// <value>
        /// <para>A <see cref="Boolean"/> value that indicates whether the parameter and the component are compatible.</para>
        /// </value>
        private bool ParameterIsCompatible
        {
            get
            {
                return (((_parameter.Descriptor.DataTypeDescriptor is BooleanDescriptor)
                         && (_parameter.IsWriteable)));
            }
        }

        private void SetNormalState()
        {
            _toolTip.SetToolTip(_checkBox, string.Empty);
            _checkBox.FlatStyle = FlatStyle.Standard;
            SetCheckBoxProperties();
        }

        private void SetInaccessibleState(string buttonText, string toolTipText, string imageKey)
        {
            _checkBox.FlatStyle = FlatStyle.Flat;
            _checkBox.ImageAlign = ContentAlignment.MiddleLeft;
            _checkBox.Image = _images[imageKey];
            _checkBox.AutoCheck = false;
            _checkBox.Text = buttonText;
            _checkBox.BackColor = SystemColors.Control;
            _checkBox.ForeColor = SystemColors.ControlText;
            _checkBox.UseVisualStyleBackColor = true;
            _toolTip.SetToolTip(_checkBox, toolTipText);
        }

        private void SetInErrorState(string error)
        {
            // Clearing _parameter makes later ValueUpdated calls do nothing and disables writes,
            // until ParametersAvailable runs again.
            _parameter = null;
            SetInaccessibleState("Error", error, ErrorImageKey);
        }

        private void SetReadRestrictedState()
        {
            SetInaccessibleState("Not Authorized", "The current security level does not allow read access to this value.", RestrictedImageKey);
        }

        private CheckBox _checkBox;
        private ToolTip _toolTip;

        // Fields are needed by InitializeSecurityComponents();
        private IContainer _components;

        #endregion

        #region Device communication and UI update methods

        private void SetCheckBoxProperties()
        {
            if (!CanSetProperties)
            {
                return;
            }
            // When neither state has any text, the image is centered. If either state has text, it
            // stays left-aligned so the images line up in both states.
            if (((_trueButtonText == null) || String.IsNullOrEmpty(_trueButtonText.ToString()))
                && ((_falseButtonText == null) || String.IsNullOrEmpty(_falseButtonText.ToString())))
            {
                // no text so center image
                _checkBox.ImageAlign = ContentAlignment.MiddleCenter;
            }
            else
            {
                _checkBox.ImageAlign = ContentAlignment.MiddleLeft;
            }

            if (IsValueTrue)
            {
                _checkBox.Text = _trueButtonText != null ? _trueButtonText.ToString() : null;
                _checkBox.ForeColor = _trueTextColor.DrawingColor;
                _checkBox.BackColor = _trueButtonColor.DrawingColor;
            }
            else
            {
                _checkBox.Text = _falseButtonText != null ? _falseButtonText.ToString() : null;
                _checkBox.ForeColor = _falseTextColor.DrawingColor;
                _checkBox.BackColor = _falseButtonColor.DrawingColor;
            }

            // UseVisualStyleBackColor is only ever set to true here, never back to false. The
            // default back color then draws with visual styles.
            if ((_checkBox.BackColor.Equals(Color.Empty)) || (_checkBox.BackColor.Equals(SystemColors.Control)))
            {
                _checkBox.UseVisualStyleBackColor = true;
            }

            SetImage();
        }

        private void SetImage()
        {
            if (!CanSetProperties)
            {
                return;
            }
            Image image = null;

            if (IsValueTrue)
            {
                if (_images.ContainsKey(TrueImageKey))
                {
                    image = _images[TrueImageKey];
                }
            }
            else
            {
                if (_images.ContainsKey(FalseImageKey))
                {
                    image = _images[FalseImageKey];
                }
            }
            _checkBox.Image = image;
        }

        /// <summary>
        /// <para>Called when the library has finished writing the button value to the device.</para>
        /// </summary>
        /// <param name="succeeded"><see langword="true"/> if the write operation succeeded.  <see langword="false"/> if the write operation failed. </param>
        public void WriteFinished(bool succeeded)
        {
            // The write callback can arrive after the control has been disposed. Touching
            // _checkBox at that point would fail, so the call returns early.
            if (IsDisposed)
            {
                return;
            }
            _checkBox.Enabled = true;
            // read value if write operation failed... so we don't
            // have a bad value represented locally.
            if (!succeeded)
            {
                // A failed write leaves the box showing the value the user clicked. Reading the
                // parameter again puts the checkbox back to the device's real value.
                ValueUpdated(_parameter);
            }
        }

        private void ValueUpdated(IUpdateValue parameter)
        {
            // Updates that arrive while the control's own write is still in progress are ignored.
            // This keeps a stale read from flipping the box back before WriteFinished runs.
            if ((_parameter == null) || _parameter.IsWriting)
            {
                return;
            }
            if (!_parameter.IsValued)
            {
                _parameter.ValueUpdated -= ValueUpdated;
                _parameter.RemoveFromPollingGroup(_pollingGroup, this);
                SetInErrorState("Value Unavailable");
                return;
            }

            // The user may only toggle when both read and write are allowed. When AutoCheck is
            // false, Click does nothing (see _checkBox_Click).
            _checkBox.AutoCheck = !(_parameter.IsReadRestricted || _parameter.IsWriteRestricted);

            // Only an exact match with Boolean.TrueString ("True") counts as true. Any other text,
            // including "true" in lower case, is read as false.
            var b = _parameter.ValueAsString(null, null).Equals(Boolean.TrueString);
            // Checked holds the displayed state, not the raw value. With ReverseLogic, a device
            // value of true leaves the box unchecked. IsValueTrue reverses this mapping.
            _checkBox.Checked = _reverseLogic ? !b : b;

            SetNormalState();
        }

        #endregion
        
        protected override void OnCreateControl()
        {
            base.OnCreateControl();
        }

        private void _checkBox_CheckedChanged(object sender, EventArgs e)
        {
            SetCheckBoxProperties();
        }

        private void _checkBox_Click(object sender, EventArgs e)
        {
            if (!_checkBox.AutoCheck)
            {
                return;
            }

            // Disabled so a second click can't start a write while one is still pending.
            // WriteFinished turns the button back on; if WriteValue throws, the catch below turns
            // it back on instead.
            _checkBox.Enabled = false;     // will be re-enabled when this method called back with value having been written if successful.

            try
            {
                // By the time Click fires, the CheckBox has already flipped Checked, so
                // IsValueTrue gives the new value the user asked for. The value is sent as the
                // text of a bool, read in the current culture.
                _parameter.WriteValue(new TextValue(IsValueTrue.ToString(), CultureInfo.CurrentCulture), WriteFinished, null);
            }
            catch (Exception exception)
            {
                MessageBox.Show(ParentForm, exception.Message, "Edit failed", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                _checkBox.Enabled = true;
            }
        }
    }
}
