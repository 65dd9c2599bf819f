/*
 * Shows a modal dialog for editing a logic-manager parameter through an embedded
 * LogicManagerConfigPanel. The constructor fills the panel from the parameter, records the
 * parameter's value at that moment, and subscribes to the panel's ValueChanged and the parameter's
 * ValueUpdated. Both events lead to one check, which enables OK only while the parameter has a
 * value, the panel's controls validate, and the panel's value differs from the recorded one.
 * Dispose removes the parameter subscription. Setting ReadOnly hides the OK and Cancel buttons and
 * the separator.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Localize;

namespace Obtanix.ToolKit.Tool.LogicManager
{
    public class LogicManagerForm : System.Windows.Forms.Form
    {
        private Panel _panel1;
        private Separator _topSeparator;
        private Button _cancelButton;
        private System.Windows.Forms.Button _okButton;
        private LogicManagerConfigPanel _logicManagerConfigPanel;
        private System.ComponentModel.Container _components = null;

        /// <summary>
        /// This is the original value of the hooked parameter's value.  This is used to determine if a user
        /// has modified the value at all.  We can compare the original value to SelectedResult to determine
        /// whether to enable the Ok button or not
        /// </summary>
        private readonly LogicManagerValue _originalValue;

        private ILogicManagerParameter _parameter;


        /// <summary>
        /// This convenience overload takes the label and delay texts from the parameter's
        /// descriptor. It passes the same DelayUnits string for both the on-units and off-units
        /// arguments.
        /// </summary>
        public LogicManagerForm(ILogicManagerParameter parameter, LocalizedEnumeration[] inputEnumerations) : this(parameter, inputEnumerations, 
            parameter.Descriptor.Name.DisplayName, parameter.Descriptor.DelayOnText, 
            parameter.Descriptor.DelayOffText, parameter.Descriptor.DelayUnits, parameter.Descriptor.DelayUnits)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public LogicManagerForm(ILogicManagerParameter parameter, LocalizedEnumeration[] inputEnumerations, string label, string delayOnText, 
            string delayOffText, string delayOnUnits, string delayOffUnits)
        {
            // InitializeComponent must run first, because it creates the config panel used by the
            // lines below.
            InitializeComponent();


            this._parameter = parameter;
            this._logicManagerConfigPanel.ConfigureValueDisplay(parameter, inputEnumerations);
            _logicManagerConfigPanel.ConfigureDelayOnOffText(delayOnText, delayOffText, delayOnUnits, delayOffUnits);

            // InitializeComponent sets Text to "LogicsManager", so a label of "Pump" produces the
            // caption "Pump - LogicsManager".
            Text = label + " - " + this.Text;

            // A null value stays null. A non-null value of any other type makes this cast throw
            // InvalidCastException.
            _originalValue = (LogicManagerValue)parameter.Value;

            _logicManagerConfigPanel.ValueChanged += (_logicManagerConfigPanel_ValueChanged);
            // The parameter lives outside this form, so this handler has to be removed in Dispose.
            // Otherwise the parameter keeps a reference to the form and keeps calling into it
            // after it closes.
            _parameter.ValueUpdated += _parameter_ValueUpdated;

            
        }


        protected override void Dispose(bool disposing)
        {
            // The IsDisposed check means cleanup only happens while the form is still alive.
            if (!IsDisposed)
            {
                if (disposing)
                {
                    if (_components != null)
                    {
                        _components.Dispose();
                    }
                    if (_parameter != null)
                    {
                        _parameter.ValueUpdated -= _parameter_ValueUpdated;
                        // Clearing the field means a second pass through this branch does not
                        // unsubscribe again.
                        _parameter = null;
                    }
                }
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this._logicManagerConfigPanel = new LogicManagerConfigPanel();
            this._panel1 = new System.Windows.Forms.Panel();
            this._topSeparator = new Obtanix.ToolKit.Tool.Separator();
            this._cancelButton = new System.Windows.Forms.Button();
            this._okButton = new System.Windows.Forms.Button();
            this._panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // _logicManagerConfigPanel
            // 
            this._logicManagerConfigPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._logicManagerConfigPanel.Location = new System.Drawing.Point(4, 16);
            this._logicManagerConfigPanel.Name = "_logicManagerConfigPanel";
            this._logicManagerConfigPanel.ReadOnly = false;
            this._logicManagerConfigPanel.Size = new System.Drawing.Size(632, 192);
            this._logicManagerConfigPanel.TabIndex = 0;
            // 
            // _panel1
            // 
            this._panel1.Controls.Add(this._topSeparator);
            this._panel1.Controls.Add(this._cancelButton);
            this._panel1.Controls.Add(this._okButton);
            this._panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this._panel1.Location = new System.Drawing.Point(0, 232);
            this._panel1.Name = "panel1";
            this._panel1.Size = new System.Drawing.Size(640, 57);
            this._panel1.TabIndex = 1;
            // 
            // _topSeparator
            // 
            this._topSeparator.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._topSeparator.LineColor = System.Drawing.SystemColors.ControlDark;
            this._topSeparator.Location = new System.Drawing.Point(5, 9);
            this._topSeparator.Name = "_topSeparator";
            this._topSeparator.Size = new System.Drawing.Size(630, 10);
            this._topSeparator.TabIndex = 29;
            this._topSeparator.TabStop = false;
            // 
            // _cancelButton
            // 
            this._cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._cancelButton.CausesValidation = false;
            this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._cancelButton.Location = new System.Drawing.Point(551, 24);
            this._cancelButton.Name = "_cancelButton";
            this._cancelButton.Size = new System.Drawing.Size(75, 23);
            this._cancelButton.TabIndex = 28;
            this._cancelButton.Text = "&Cancel";
            // 
            // _okButton
            // 
            this._okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._okButton.Enabled = false;
            this._okButton.Location = new System.Drawing.Point(463, 24);
            this._okButton.Name = "_okButton";
            this._okButton.Size = new System.Drawing.Size(75, 23);
            this._okButton.TabIndex = 27;
            this._okButton.Text = "&OK";
            // 
            // LogicManagerForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(640, 289);
            this.ControlBox = false;
            this.Controls.Add(this._panel1);
            this.Controls.Add(this._logicManagerConfigPanel);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(500, 305);
            this.Name = "LogicManagerForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "LogicsManager";
            this._panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Returns the value currently edited in the panel, not the parameter's value. It is hidden
        /// from the property grid.
        /// </summary>
        [Browsable(false)]
        public LogicManagerValue Value
        {
            get
            {
                return _logicManagerConfigPanel.Value;
            }
        }

        /// <summary>
        /// Gets or sets whether or not this form is Read only.
        /// </summary>
        public bool ReadOnly
        {
            get
            {
                return _logicManagerConfigPanel.ReadOnly;
            }
            set
            {
                _logicManagerConfigPanel.ReadOnly = value;
                if (value)
                {
                    // Shrinks the form by the separator's Top offset inside the bottom panel. With
                    // the designer layout that is 9 pixels, so a height of 328 becomes 319.
                    Size = new Size(Width, Height - _topSeparator.Top);
                }
                _okButton.Visible = !value;
                _cancelButton.Visible = !value;
                _topSeparator.Visible = !value;
            }
        }

        public void HighlightDifferences(ILogicManagerParameter other)
        {
            _logicManagerConfigPanel.HighlightDifferences(other);
        }

        protected override void OnLoad(EventArgs e)
        {
            // Validation runs once at load so the panel shows its state before the user edits
            // anything. The result is ignored here, and OK stays disabled as the designer set it.
            _logicManagerConfigPanel.ValidateControls();
            base.OnLoad(e);
        }

        private void SetOkButtonEnabled()
        {
            // Each condition must hold: the parameter has a value, the panel validates, and the
            // edit differs from the recorded value. object.Equals handles a null on either side
            // and otherwise uses LogicManagerValue's own Equals.
            _okButton.Enabled = _parameter.Value != null && _logicManagerConfigPanel.ValidateControls() && !object.Equals(_originalValue, Value);
        }

        private void _logicManagerConfigPanel_ValueChanged(object sender, EventArgs e)
        {
            SetOkButtonEnabled();
        }
        /// <summary>
        /// An outside update to the parameter also re-runs the check. For example, if the
        /// parameter's value becomes null, OK is disabled.
        /// </summary>
        private void _parameter_ValueUpdated(IUpdateValue parameter)
        {
            SetOkButtonEnabled();
        }
    }


}
