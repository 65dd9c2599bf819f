using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// A row that shows a string parameter in a text box; the text entered is written when the
    /// user presses Enter or leaves the box.
    /// </summary>
    public class StringRow : ParameterRow
    {
        private readonly TextBox _textBox = new TextBox();
        private bool _edited;

        public StringRow()
        {
            _textBox.KeyDown += (sender, e) =>
            {
                if (e.KeyCode == Keys.Enter)
                {
                    e.SuppressKeyPress = true;
                    Commit();
                }
                else if (e.KeyCode == Keys.Escape)
                {
                    _edited = false;
                    Parameter?.UpdateValue();
                }
            };
            _textBox.TextChanged += (sender, e) => _edited |= _textBox.Focused;
            _textBox.Leave += (sender, e) => Commit();
            Controls.Add(_textBox);
        }

        /// <summary>
        /// Writes the text entered, as Enter does; returns whether it was written.
        /// </summary>
        public bool Commit()
        {
            if (!_edited)
            {
                return false;
            }
            _edited = false;
            return WriteValue(_textBox.Text);
        }

        /// <summary>
        /// Enters a text, as the user does in the box.
        /// </summary>
        public void EnterText(string text)
        {
            _textBox.Text = text;
            _edited = true;
        }

        protected override Control ValueControl
        {
            get { return _textBox; }
        }

        protected override string CheckCompatibility(IBasicParameter parameter)
        {
            return parameter.Descriptor.DataTypeDescriptor is StringDescriptor ? null
                : "The data type of the parameter cannot be displayed in this component.";
        }

        protected override void ShowValue(string value)
        {
            if (!_edited)
            {
                _textBox.Text = value;
            }
        }

        protected override void UpdateEditable()
        {
            _textBox.ReadOnly = !IsEditable;
        }
    }
}
