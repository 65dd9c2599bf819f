using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Tool.LogicManager
{
    /// <summary>
    /// A logic manager on a page: its title, the logic its parameter holds (inputs, operators and
    /// delays, shown read-only) and Edit..., which opens the logic manager dialog and writes what
    /// is accepted there. A missing parameter or one the security level may not read is shown as
    /// such instead.
    /// </summary>
    [Designer(typeof(LogicManagerDesigner))]
    public class LogicManager : UserControl, IParameterDocumentUser, IParameterDocumentUserRegistryUser, IParameterAssociate
    {
        private readonly Label _titleLabel = new Label();
        private readonly LogicManagerConfigPanel _configPanel = new LogicManagerConfigPanel();
        private readonly Button _editButton = new Button();
        private readonly Label _statusLabel = new Label();
        private readonly Separator _rightSeparator = new Separator();
        private ToolParameterName _toolParameterName = new ToolParameterName(null, ParameterName.NullParameterName);
        private LocalizedString _title = new LocalizedString(string.Empty);
        private LocalizedString _delayOnText = new LocalizedString(string.Empty);
        private LocalizedString _delayOffText = new LocalizedString(string.Empty);
        private LocalizedString _delayOnUnits = new LocalizedString(string.Empty);
        private LocalizedString _delayOffUnits = new LocalizedString(string.Empty);
        private readonly LocalizedEnumeration[] _inputEnumerations =
        {
            LocalizedEnumeration.NullLocalizedEnumeration, LocalizedEnumeration.NullLocalizedEnumeration, LocalizedEnumeration.NullLocalizedEnumeration
        };
        private bool _updateContinuously = true;
        private ILogicManagerParameter _parameter;

        public event EventHandler TitleChanged;
        public event EventHandler ShowRightSeparatorChanged;
        public event EventHandler UpdateContinuouslyChanged;
        public event EventHandler ParameterNameChanged;
        public event EventHandler DeviceNameChanged;
        public event EventHandler DelayOnTextChanged;
        public event EventHandler DelayOffTextChanged;
        public event EventHandler DelayOnUnitsChanged;
        public event EventHandler DelayOffUnitsChanged;

        public LogicManager()
        {
            _titleLabel.Dock = DockStyle.Top;
            _titleLabel.Height = 18;
            _titleLabel.Font = new Font(Font, FontStyle.Bold);
            _rightSeparator.Dock = DockStyle.Right;
            _rightSeparator.Width = 8;
            _rightSeparator.Orientation = Separator.Directions.Vertical;
            _rightSeparator.Visible = false;
            _configPanel.Location = new Point(0, 20);
            _configPanel.ReadOnly = true;
            _configPanel.Enabled = false;
            _editButton.Text = "Edit...";
            _editButton.Location = new Point(8, 216);
            _editButton.Size = new Size(75, 23);
            _editButton.Enabled = false;
            _editButton.Click += EditButtonClicked;
            _statusLabel.AutoSize = true;
            _statusLabel.Location = new Point(90, 221);
            Controls.AddRange(new Control[] { _configPanel, _editButton, _statusLabel, _rightSeparator, _titleLabel });
            Size = new Size(648, 246);
        }

        #region Properties

        [Category("Appearance"), Description("The title over the logic.")]
        public LocalizedString Title
        {
            get { return _title; }
            set
            {
                _title = value;
                _titleLabel.Text = value.ToString();
                TitleChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        [Category("Appearance"), DisplayName("Show Right Separator"), Description("Whether a line is drawn along the right edge.")]
        public bool ShowRightSeparator
        {
            get { return _rightSeparator.Visible; }
            set
            {
                _rightSeparator.Visible = value;
                ShowRightSeparatorChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        [Category("Behavior"), DisplayName("Update Continuously"), Description("If set to True, causes the parameter value to be updated at a predefined rate.")]
        public bool UpdateContinuously
        {
            get { return _updateContinuously; }
            set
            {
                _updateContinuously = value;
                UpdateContinuouslyChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        [Category("Data"), DisplayName("Parameter Name"), Description("The name of the logic manager parameter.")]
        public ParameterName ParameterName
        {
            get { return _toolParameterName.ParameterName; }
            set
            {
                _toolParameterName.ParameterName = value;
                ParameterNameChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        [Category("Data"), DisplayName("Device"), Description("The name of the device that provides the parameter.")]
        [Editor(typeof(DeviceNameEditor), typeof(UITypeEditor))]
        public DeviceName DeviceName
        {
            get { return _toolParameterName.DeviceName; }
            set
            {
                _toolParameterName.DeviceName = value;
                DeviceNameChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        [Category("Appearance"), DisplayName("Delay On Text")]
        public LocalizedString DelayOnText
        {
            get { return _delayOnText; }
            set { _delayOnText = value; ShowDelayTexts(); DelayOnTextChanged?.Invoke(this, EventArgs.Empty); }
        }

        [Category("Appearance"), DisplayName("Delay Off Text")]
        public LocalizedString DelayOffText
        {
            get { return _delayOffText; }
            set { _delayOffText = value; ShowDelayTexts(); DelayOffTextChanged?.Invoke(this, EventArgs.Empty); }
        }

        [Category("Appearance"), DisplayName("Delay On Units")]
        public LocalizedString DelayOnUnits
        {
            get { return _delayOnUnits; }
            set { _delayOnUnits = value; ShowDelayTexts(); DelayOnUnitsChanged?.Invoke(this, EventArgs.Empty); }
        }

        [Category("Appearance"), DisplayName("Delay Off Units")]
        public LocalizedString DelayOffUnits
        {
            get { return _delayOffUnits; }
            set { _delayOffUnits = value; ShowDelayTexts(); DelayOffUnitsChanged?.Invoke(this, EventArgs.Empty); }
        }

        [Category("Appearance"), DisplayName("Input 1 Values")]
        public LocalizedEnumeration Input1Enumeration
        {
            get { return _inputEnumerations[0]; }
            set { _inputEnumerations[0] = value; }
        }

        [Category("Appearance"), DisplayName("Input 2 Values")]
        public LocalizedEnumeration Input2Enumeration
        {
            get { return _inputEnumerations[1]; }
            set { _inputEnumerations[1] = value; }
        }

        [Category("Appearance"), DisplayName("Input 3 Values")]
        public LocalizedEnumeration Input3Enumeration
        {
            get { return _inputEnumerations[2]; }
            set { _inputEnumerations[2] = value; }
        }

        #endregion

        private void ShowDelayTexts()
        {
            _configPanel.ConfigureDelayOnOffText(_delayOnText.ToString(), _delayOffText.ToString(), _delayOnUnits.ToString(), _delayOffUnits.ToString());
        }

        #region IParameterDocumentUser

        public void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroup pollingGroup)
        {
            _parameter = paramDocument.GetLogicManagerParameter(_toolParameterName.ParameterName);
            if (_parameter == null || _parameter.IsHidden)
            {
                _parameter = null;
                ShowState("Error: the parameter is not available from the device's application program.");
                return;
            }
            SecurityLevelChanged(pollingGroup);
        }

        public void ParametersUnavailable(IParameterPollingGroup pollingGroup)
        {
            if (_parameter != null)
            {
                _parameter.ValueUpdated -= ValueUpdated;
                _parameter.RemoveFromPollingGroup(pollingGroup, this);
                _parameter = null;
            }
            ShowState(string.Empty);
        }

        public void SecurityLevelChanged(IParameterPollingGroup pollingGroup)
        {
            if (_parameter == null)
            {
                return;
            }
            _parameter.ValueUpdated -= ValueUpdated;
            _parameter.RemoveFromPollingGroup(pollingGroup, this);
            if (_parameter.IsReadRestricted)
            {
                ShowState("Not Authorized: the current security level does not allow read access to this value.");
                return;
            }
            _parameter.ValueUpdated += ValueUpdated;
            if (_updateContinuously)
            {
                _parameter.AddToPollingGroup(pollingGroup, this);
            }
            else
            {
                _parameter.UpdateValue();
            }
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

        private void ValueUpdated(IUpdateValue parameter)
        {
            if (_parameter == null || !_parameter.IsValued)
            {
                _editButton.Enabled = false;
                return;
            }
            _configPanel.ConfigureValueDisplay(_parameter, _inputEnumerations);
            ShowState(string.Empty);
            _editButton.Enabled = !_parameter.IsWriteRestricted;
        }

        private void ShowState(string text)
        {
            _statusLabel.Text = text;
            _configPanel.Visible = text.Length == 0;
            if (text.Length > 0)
            {
                _editButton.Enabled = false;
            }
        }

        /// <summary>
        /// The dialog edits the value shown; the value accepted there is written.
        /// </summary>
        private void EditButtonClicked(object sender, EventArgs e)
        {
            if (_parameter == null)
            {
                return;
            }
            using (var form = new LogicManagerForm(_parameter, _inputEnumerations, _title.ToString(), _delayOnText.ToString(), _delayOffText.ToString(),
                _delayOnUnits.ToString(), _delayOffUnits.ToString()))
            {
                if (form.ShowDialog(this) == DialogResult.OK)
                {
                    _parameter.Value = form.Value;
                }
            }
        }
    }
}
