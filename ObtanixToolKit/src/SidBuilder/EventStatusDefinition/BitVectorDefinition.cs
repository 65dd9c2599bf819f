/*
 * Edits a bit vector type: a size of 8, 16 or 32 bits, a signed flag and a grid with one name row
 * per bit. Changing the size rebuilds the grid and keeps the names already typed for bits that
 * still exist. InitializeBitVectorList loads a stored size, sign and set of names. BitNameList
 * reads the grid back as ParameterNames, with null where a row is empty.
 */
using System.Windows.Forms;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.SidBuilder.EventStatusDefinition
{
    /// <summary>
    /// The bit vector choice of an event attribute's type: its size, its sign and a name for each
    /// bit (a bit left without a name has none).
    /// </summary>
    public class BitVectorDefinition : UserControl
    {
        private readonly ComboBox _sizeComboBox = new ComboBox();
        private readonly CheckBox _signedCheckBox = new CheckBox();
        private readonly NameValueGrid _grid = new NameValueGrid("Bit", "Name");

        public BitVectorDefinition()
        {
            var sizeLabel = new Label { Text = "Size:", AutoSize = true, Location = new System.Drawing.Point(3, 6) };
            _sizeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            _sizeComboBox.Items.AddRange(new object[] { 8, 16, 32 });
            _sizeComboBox.SetBounds(45, 3, 60, 21);
            // Passing the current BitNameList keeps the existing names across a size change. Going
            // from 16 to 8 bits keeps bits 0 to 7; going from 8 to 16 keeps those eight and adds
            // eight empty rows.
            _sizeComboBox.SelectedIndexChanged += delegate { SetRows(BitVectorSize, BitNameList); };
            _signedCheckBox.Text = "Signed";
            _signedCheckBox.SetBounds(120, 3, 80, 21);
            _grid.SetBounds(3, 30, 200, 110);
            _grid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            Controls.AddRange(new Control[] { sizeLabel, _sizeComboBox, _signedCheckBox, _grid });
            // Setting the size raises SelectedIndexChanged, which builds the first eight empty
            // rows.
            _sizeComboBox.SelectedItem = 8;
        }

        public void InitializeBitVectorList(int size, bool signed, ParameterName[] bitNames)
        {
            _signedCheckBox.Checked = signed;
            _sizeComboBox.SelectedItem = size;
            // When the size equals the current selection, no change event fires, so the rows are
            // rebuilt here explicitly with the given names.
            SetRows(size, bitNames);
        }

        public int BitVectorSize
        {
            // Falls back to 8 bits while nothing is selected.
            get { return _sizeComboBox.SelectedItem == null ? 8 : (int)_sizeComboBox.SelectedItem; }
        }

        public bool IsSigned
        {
            get { return _signedCheckBox.Checked; }
        }

        /// <summary>
        /// One entry per bit of the size chosen, null where no name was given.
        /// </summary>
        public ParameterName[] BitNameList
        {
            get
            {
                var names = new ParameterName[BitVectorSize];
                for (int i = 0; i < names.Length && i < _grid.Rows.Count; i++)
                {
                    string name = _grid.ValueText(i);
                    names[i] = name.Length == 0 ? null : new ParameterName(name);
                }
                return names;
            }
        }

        private void SetRows(int size, ParameterName[] bitNames)
        {
            _grid.Rows.Clear();
            for (int i = 0; i < size; i++)
            {
                ParameterName name = bitNames != null && i < bitNames.Length ? bitNames[i] : null;
                _grid.Rows.Add(i, name == null ? string.Empty : name.EscapedName);
            }
        }
    }
}
