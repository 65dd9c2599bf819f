/*
 * Edits the bit names of an integer data type in a grid with one row per bit of the integer's
 * size. The rows are prefilled from the descriptor's names when it already has bit fields. Reading
 * Descriptor turns the grid back into a new BitFieldsDescriptor with the same size and sign.
 */
using System.Windows.Forms;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.SidBuilder.Specification;
using Obtanix.ToolKit.SidBuilder.Specification.Descriptors;

namespace Obtanix.ToolKit.SidBuilder.Editors
{
    /// <summary>
    /// Names the bits of an integer item: one row per bit, a bit left without a name is no field.
    /// </summary>
    internal class BitFieldsPanel : UserControl, IDataTypeDescriptorPanel
    {
        private readonly int _size;
        private readonly bool _isSigned;
        private readonly NameValueGrid _grid = new NameValueGrid("Bit", "Name");

        public BitFieldsPanel(IDataTypeDescriptor descriptor, SidSpecDocument sidSpecDocument)
        {
            var integer = (IntegerDescriptor)descriptor;
            _size = integer.Size;
            _isSigned = integer.IsSigned;
            // For a plain integer, the names come from a fresh BitFieldsDescriptor of the same
            // size and sign. Rows past the end of the names array start empty.
            string[] names = descriptor is BitFieldsDescriptor
                ? ((BitFieldsDescriptor)descriptor).BitFieldNames
                : new BitFieldsDescriptor(_size, _isSigned).BitFieldNames;

            _grid.Dock = DockStyle.Fill;
            for (int i = 0; i < _size; i++)
            {
                _grid.Rows.Add(i, i < names.Length ? names[i] : string.Empty);
            }
            Controls.Add(_grid);
        }

        /// <summary>
        /// The names typed, by bit position.
        /// </summary>
        public string[] BitFieldNames
        {
            get
            {
                var names = new string[_size];
                for (int i = 0; i < _size; i++)
                {
                    names[i] = _grid.ValueText(i);
                }
                return names;
            }
            // Only the first _size rows are set: extra names are dropped and missing ones become
            // empty.
            set
            {
                for (int i = 0; i < _size; i++)
                {
                    _grid.Rows[i].Cells[1].Value = i < value.Length ? value[i] : string.Empty;
                }
            }
        }

        public IDataTypeDescriptor Descriptor
        {
            // Built fresh from the grid's current text on every read.
            get { return new BitFieldsDescriptor(_size, _isSigned, BitFieldNames); }
        }
    }
}
