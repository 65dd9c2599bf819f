using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Tool.LogicManager
{
    /// <summary>
    /// Edits a logic manager's value: three inputs, each chosen from its enumeration and taken as
    /// is, inverted, or replaced by true or false; the two operators that join them left to
    /// right; and the delays before the output turns on and off.
    /// </summary>
    public class LogicManagerConfigPanel : UserControl
    {
        private readonly ComboBox[] _unaryOperators = new ComboBox[3];
        private readonly ComboBox[] _inputs = new ComboBox[3];
        private readonly ComboBox[] _binaryOperators = new ComboBox[2];
        private readonly Label _delayOnLabel = new Label();
        private readonly Label _delayOffLabel = new Label();
        private readonly TextBox _delayOnTextBox = new TextBox();
        private readonly TextBox _delayOffTextBox = new TextBox();
        private readonly Label _delayOnUnitsLabel = new Label();
        private readonly Label _delayOffUnitsLabel = new Label();
        private LogicManagerDescriptor _descriptor;
        private bool _readOnly;
        private bool _showing;

        public event EventHandler ValueChanged;

        public LogicManagerConfigPanel()
        {
            for (int i = 0; i < 3; i++)
            {
                _unaryOperators[i] = NewComboBox(8, 8 + i * 56, 90, "_unaryOperator" + (i + 1));
                _unaryOperators[i].Items.AddRange(new object[] { LogicManagerValue.UnaryOperator.NoOperator, LogicManagerValue.UnaryOperator.Not, LogicManagerValue.UnaryOperator.True, LogicManagerValue.UnaryOperator.False });
                _inputs[i] = NewComboBox(104, 8 + i * 56, 300, "_input" + (i + 1));
                if (i < 2)
                {
                    _binaryOperators[i] = NewComboBox(104, 36 + i * 56, 90, "_binaryOperator" + (i + 1));
                    _binaryOperators[i].Items.AddRange(Array.ConvertAll(Enum.GetValues(typeof(LogicManagerValue.BinaryOperator)) as LogicManagerValue.BinaryOperator[], o => (object)o));
                }
            }
            AddDelay(_delayOnLabel, _delayOnTextBox, _delayOnUnitsLabel, 0, "_delayOnTextBox");
            AddDelay(_delayOffLabel, _delayOffTextBox, _delayOffUnitsLabel, 1, "_delayOffTextBox");
            Size = new Size(632, 192);
        }

        public bool ReadOnly
        {
            get { return _readOnly; }
            set
            {
                _readOnly = value;
                foreach (Control control in Controls)
                {
                    if (control is ComboBox || control is TextBox)
                    {
                        control.Enabled = !value;
                    }
                }
            }
        }

        /// <summary>
        /// The value shown; null while a delay is not a valid number.
        /// </summary>
        public LogicManagerValue Value
        {
            get
            {
                if (_descriptor == null || !ValidateControls())
                {
                    return null;
                }
                var value = new LogicManagerValue(0, 0, Unary(0), Binary(0), Unary(1), Binary(1), Unary(2),
                                                  Input(0), Input(1), Input(2), _descriptor);
                value.SetDelayOn(_delayOnTextBox.Text, CultureInfo.CurrentCulture);
                value.SetDelayOff(_delayOffTextBox.Text, CultureInfo.CurrentCulture);
                return value;
            }
        }

        /// <summary>
        /// Lists each input's elements (by their localized names when given) and shows the
        /// parameter's value.
        /// </summary>
        public void ConfigureValueDisplay(ILogicManagerParameter parameter, LocalizedEnumeration[] inputEnumerations)
        {
            _descriptor = parameter.Descriptor;
            for (int i = 0; i < 3; i++)
            {
                _inputs[i].Items.Clear();
                foreach (EnumerationDescriptor.EnumerationElement element in _descriptor.InputEnumerations[i].Elements)
                {
                    string name = inputEnumerations != null && inputEnumerations[i] != null
                        ? inputEnumerations[i].GetDisplayString(element.Name) : element.Name;
                    _inputs[i].Items.Add(new InputItem(element, name));
                }
            }
            Show((LogicManagerValue)parameter.Value);
        }

        public void ConfigureDelayOnOffText(string delayOnText, string delayOffText, string delayOnUnits, string delayOffUnits)
        {
            _delayOnLabel.Text = delayOnText;
            _delayOffLabel.Text = delayOffText;
            _delayOnUnitsLabel.Text = delayOnUnits;
            _delayOffUnitsLabel.Text = delayOffUnits;
        }

        /// <summary>
        /// Marks the fields whose value differs from the other's.
        /// </summary>
        public void HighlightDifferences(ILogicManagerParameter other)
        {
            var theirs = other.Value as LogicManagerValue;
            LogicManagerValue mine = Value;
            if (theirs == null || mine == null)
            {
                return;
            }
            Mark(_unaryOperators[0], mine.UnaryOperator1 != theirs.UnaryOperator1);
            Mark(_unaryOperators[1], mine.UnaryOperator2 != theirs.UnaryOperator2);
            Mark(_unaryOperators[2], mine.UnaryOperator3 != theirs.UnaryOperator3);
            Mark(_binaryOperators[0], mine.BinaryOperator1 != theirs.BinaryOperator1);
            Mark(_binaryOperators[1], mine.BinaryOperator2 != theirs.BinaryOperator2);
            Mark(_inputs[0], !Equals(mine.InputSelector1, theirs.InputSelector1));
            Mark(_inputs[1], !Equals(mine.InputSelector2, theirs.InputSelector2));
            Mark(_inputs[2], !Equals(mine.InputSelector3, theirs.InputSelector3));
            Mark(_delayOnTextBox, mine.DelayOn != theirs.DelayOn);
            Mark(_delayOffTextBox, mine.DelayOff != theirs.DelayOff);
        }

        /// <summary>
        /// Whether both delays are valid; an invalid one is marked.
        /// </summary>
        public bool ValidateControls()
        {
            bool onValid = LogicManagerValue.IsValidDelay(_delayOnTextBox.Text, CultureInfo.CurrentCulture);
            bool offValid = LogicManagerValue.IsValidDelay(_delayOffTextBox.Text, CultureInfo.CurrentCulture);
            _delayOnTextBox.ForeColor = onValid ? SystemColors.WindowText : Color.Red;
            _delayOffTextBox.ForeColor = offValid ? SystemColors.WindowText : Color.Red;
            return onValid && offValid;
        }

        private void Show(LogicManagerValue value)
        {
            if (value == null)
            {
                return;
            }
            _showing = true;
            _unaryOperators[0].SelectedItem = value.UnaryOperator1;
            _unaryOperators[1].SelectedItem = value.UnaryOperator2;
            _unaryOperators[2].SelectedItem = value.UnaryOperator3;
            _binaryOperators[0].SelectedItem = value.BinaryOperator1;
            _binaryOperators[1].SelectedItem = value.BinaryOperator2;
            Select(_inputs[0], value.InputSelector1);
            Select(_inputs[1], value.InputSelector2);
            Select(_inputs[2], value.InputSelector3);
            _delayOnTextBox.Text = value.DelayOnAsString(null, CultureInfo.CurrentCulture);
            _delayOffTextBox.Text = value.DelayOffAsString(null, CultureInfo.CurrentCulture);
            _showing = false;
        }

        private static void Select(ComboBox inputs, EnumerationDescriptor.EnumerationElement element)
        {
            foreach (InputItem item in inputs.Items)
            {
                if (item.Element.Equals(element))
                {
                    inputs.SelectedItem = item;
                }
            }
        }

        private LogicManagerValue.UnaryOperator Unary(int i) =>
            _unaryOperators[i].SelectedItem is LogicManagerValue.UnaryOperator ? (LogicManagerValue.UnaryOperator)_unaryOperators[i].SelectedItem : LogicManagerValue.UnaryOperator.NoOperator;

        private LogicManagerValue.BinaryOperator Binary(int i) =>
            _binaryOperators[i].SelectedItem is LogicManagerValue.BinaryOperator ? (LogicManagerValue.BinaryOperator)_binaryOperators[i].SelectedItem : LogicManagerValue.BinaryOperator.And;

        private int Input(int i) =>
            _inputs[i].SelectedItem is InputItem ? ((InputItem)_inputs[i].SelectedItem).Element.Value : _descriptor.InputEnumerations[i].DefaultInitialValue.Value;

        private static void Mark(Control control, bool differs)
        {
            control.BackColor = differs ? Color.Yellow : SystemColors.Window;
        }

        private ComboBox NewComboBox(int x, int y, int width, string name)
        {
            var comboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Name = name };
            comboBox.SetBounds(x, y, width, 21);
            comboBox.SelectedIndexChanged += delegate { OnValueChanged(); };
            Controls.Add(comboBox);
            return comboBox;
        }

        private void AddDelay(Label label, TextBox textBox, Label units, int row, string name)
        {
            int y = 8 + row * 28;
            label.SetBounds(420, y + 3, 90, 20);
            textBox.SetBounds(512, y, 70, 20);
            textBox.Name = name;
            textBox.TextChanged += delegate { OnValueChanged(); };
            units.SetBounds(586, y + 3, 44, 20);
            Controls.AddRange(new Control[] { label, textBox, units });
        }

        private void OnValueChanged()
        {
            if (!_showing && ValueChanged != null)
            {
                ValueChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// An input's element, shown by its (localized) name.
        /// </summary>
        private class InputItem
        {
            public InputItem(EnumerationDescriptor.EnumerationElement element, string name)
            {
                Element = element;
                Name = name;
            }

            public EnumerationDescriptor.EnumerationElement Element { get; private set; }

            public string Name { get; private set; }

            public override string ToString() => Name;
        }
    }
}
