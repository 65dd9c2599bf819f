/*
 * A dialog for editing an event's constant values, with one grid row per constant attribute. Row i
 * always belongs to _attributes[i]. OK checks every edited value against its attribute's data type
 * before it writes any of them back into the caller's dictionary. Cancel closes the dialog and
 * leaves the dictionary untouched.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Obtanix.Sid;
using Obtanix.ToolKit.SidBuilder.Specification.Descriptors;

namespace Obtanix.ToolKit.SidBuilder.EventStatusDefinition
{
    /// <summary>
    /// Edits an event's constant values, one row per constant attribute. OK writes the values into
    /// the dictionary it was given; a value the attribute's type cannot take is refused.
    /// </summary>
    public class EventStatusConstantDefinition : Form
    {
        private readonly IDictionary<EventConstantAttributeDescriptor, string> _constants;
        /// <summary>
        /// A fixed copy of the keys. The grid's row order comes from it, and Accept relies on that
        /// order. NameValueGrid lets no rows be added or deleted, so the two never drift apart.
        /// </summary>
        private readonly List<EventConstantAttributeDescriptor> _attributes;
        private readonly NameValueGrid _grid = new NameValueGrid("Attribute", "Value");

        public EventStatusConstantDefinition(IDictionary<EventConstantAttributeDescriptor, string> constants, ISite site)
        {
            _constants = constants;
            _attributes = new List<EventConstantAttributeDescriptor>(constants.Keys);
            Site = site;
            Text = "Event Constants";
            ClientSize = new Size(360, 240);
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;

            _grid.SetBounds(8, 8, 344, 192);
            _grid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            foreach (EventConstantAttributeDescriptor attribute in _attributes)
            {
                _grid.Rows.Add(attribute.Name, constants[attribute]);
            }

            var okButton = new Button { Text = "OK", Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
            okButton.SetBounds(196, 208, 75, 23);
            // OK has no DialogResult of its own, so the dialog stays open when Accept refuses a
            // value. Accept sets DialogResult only after every row has passed.
            okButton.Click += delegate { Accept(); };
            var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
            cancelButton.SetBounds(277, 208, 75, 23);
            Controls.AddRange(new Control[] { _grid, okButton, cancelButton });
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }

        private void Accept()
        {
            for (int i = 0; i < _attributes.Count; i++)
            {
                string value = _grid.ValueText(i);
                // An attribute without a data type accepts any text, including an empty one.
                if (_attributes[i].DataTypeDescriptor != null && !_attributes[i].DataTypeDescriptor.CanParse(new TextValue(value)))
                {
                    MessageBox.Show(this, "\"" + value + "\" is not a value of " + _attributes[i].Name + ".", Text,
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }
            // The values are written in a second pass, after all rows have passed. A refused value
            // therefore leaves the dictionary exactly as it was.
            for (int i = 0; i < _attributes.Count; i++)
            {
                _constants[_attributes[i]] = _grid.ValueText(i);
            }
            DialogResult = DialogResult.OK;
        }
    }
}
