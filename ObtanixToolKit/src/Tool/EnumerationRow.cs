/*
 * Shows an enumerated integer parameter as a row. BindParameter reads the enumeration's element
 * names and fills both a drop-down list and a set of radio buttons with their localized texts.
 * ShowValue selects the element whose name equals the value without writing it. A user choice in
 * either control goes through Choose, which writes the element's name. VisibleControlType decides
 * which of the two controls is shown.
 */
using System;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// A row that shows an enumerated parameter by its element names, in a drop-down list or as
    /// radio buttons; choosing an element writes it.
    /// </summary>
    public class EnumerationRow : ParameterRow
    {
        public enum ControlType
        {
            ComboBox,
            RadioButtons
        }

        private readonly ComboBox _comboBox = new ComboBox();
        private readonly FlowLayoutPanel _radioButtons = new FlowLayoutPanel();
        private ControlType _visibleControlType = ControlType.ComboBox;
        private LocalizedEnumeration _enumeration = LocalizedEnumeration.NullLocalizedEnumeration;
        private string[] _elementNames = new string[0];
        /// <summary>
        /// Set while ShowValue changes the selection, so that the events it triggers do not write
        /// the value back.
        /// </summary>
        private bool _showing;

        public event EventHandler VisibleControlTypeChanged;

        public EnumerationRow()
        {
            _comboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            // SelectionChangeCommitted is raised only for choices made by the user, not when
            // SelectedIndex is set in code.
            _comboBox.SelectionChangeCommitted += (sender, e) => Choose(_comboBox.SelectedIndex);
            _radioButtons.WrapContents = false;
            _radioButtons.AutoSize = true;
            _radioButtons.Visible = false;
            Controls.Add(_comboBox);
            Controls.Add(_radioButtons);
        }

        /// <summary>
        /// A row for the parameter of the descriptor (as the settings editor makes its rows).
        /// </summary>
        public EnumerationRow(ParameterDescriptor descriptor, LocalizedString identifier, bool updateContinuously, bool readOnly)
            : this()
        {
            // Only the descriptor's name is kept; the parameter itself is bound later through
            // BindParameter.
            ParameterName = descriptor.Name;
            Identifier = identifier;
            UpdateContinuously = updateContinuously;
            ReadOnly = readOnly;
        }

        public ControlType VisibleControlType
        {
            get { return _visibleControlType; }
            set
            {
                _visibleControlType = value;
                _comboBox.Visible = value == ControlType.ComboBox;
                _radioButtons.Visible = value == ControlType.RadioButtons;
                // Lays the row out again because the value control changes with the type.
                LayoutRow();
                VisibleControlTypeChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The element shown, by its index in the enumeration; -1 when none.
        /// </summary>
        public int SelectedIndex
        {
            // Taken from the drop-down list, which ShowValue keeps in step with the radio buttons.
            get { return _comboBox.SelectedIndex; }
        }

        /// <summary>
        /// Chooses an element, as the user does; returns whether it was written.
        /// </summary>
        public bool Choose(int index)
        {
            // Rejects a choice while a value is being shown, and any index outside the element
            // names.
            if (_showing || index < 0 || index >= _elementNames.Length)
            {
                return false;
            }
            return WriteValue(_elementNames[index]);
        }

        protected override Control ValueControl
        {
            get { return _visibleControlType == ControlType.ComboBox ? (Control)_comboBox : _radioButtons; }
        }

        protected override string CheckCompatibility(IBasicParameter parameter)
        {
            return parameter.Descriptor.DataTypeDescriptor is EnumeratedIntegerDescriptor ? null
                : "The data type of the parameter cannot be displayed in this component.";
        }

        protected override void BindParameter(IBasicParameter parameter)
        {
            EnumerationDescriptor enumeration = ((EnumeratedIntegerDescriptor)parameter.Descriptor.DataTypeDescriptor).Enumeration;
            // Builds the localized enumeration from the parameter's descriptor, starting from the
            // current one.
            _enumeration = LocalizedEnumeration.Get(_enumeration, parameter.Descriptor);
            _elementNames = new string[enumeration.Elements.Count];
            _comboBox.Items.Clear();
            _radioButtons.Controls.Clear();
            for (int i = 0; i < _elementNames.Length; i++)
            {
                _elementNames[i] = enumeration.Elements[i].Name;
                string text = _enumeration.GetDisplayString(_elementNames[i]);
                _comboBox.Items.Add(text);
                // The Tag holds the element's index for the CheckedChanged handler.
                RadioButton button = new RadioButton { Text = text, AutoSize = true, Tag = i };
                button.CheckedChanged += (sender, e) =>
                {
                    RadioButton checkedButton = (RadioButton)sender;
                    // Unchecking a button also raises CheckedChanged, so only the button that
                    // becomes checked writes.
                    if (checkedButton.Checked)
                    {
                        Choose((int)checkedButton.Tag);
                    }
                };
                _radioButtons.Controls.Add(button);
            }
        }

        protected override void ShowValue(string value)
        {
            _showing = true;
            try
            {
                int index = Array.IndexOf(_elementNames, value);
                // A value that is not an element name is shown alone in the list, and the element
                // names are cleared so that Choose rejects any index. Example: "7" with elements
                // "Off" and "On" shows "7". A null or empty value gives index −1, so nothing is
                // selected.
                if (index < 0 && !string.IsNullOrEmpty(value))
                {
                    _comboBox.Items.Clear();
                    _comboBox.Items.Add(value);
                    _elementNames = new string[0];
                    index = 0;
                }
                _comboBox.SelectedIndex = index;
                // Checks only the button at the shown index, and none when the index is −1.
                for (int i = 0; i < _radioButtons.Controls.Count; i++)
                {
                    ((RadioButton)_radioButtons.Controls[i]).Checked = i == index;
                }
            }
            finally
            {
                _showing = false;
            }
        }

        protected override void UpdateEditable()
        {
            // Both controls follow IsEditable, whichever of them is visible.
            _comboBox.Enabled = _radioButtons.Enabled = IsEditable;
        }
    }
}
