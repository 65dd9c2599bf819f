using System.Windows.Forms;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.SidBuilder.Specification;

namespace Obtanix.ToolKit.SidBuilder.Editors
{
    /// <summary>
    /// The plain integer choice of the data type editor: the item stays an integer of its size and
    /// sign, without enumeration or bit fields.
    /// </summary>
    internal class IntegerPanel : UserControl, IDataTypeDescriptorPanel
    {
        private readonly int _size;
        private readonly bool _isSigned;

        public IntegerPanel(IDataTypeDescriptor descriptor)
        {
            var integer = (IntegerDescriptor)descriptor;
            _size = integer.Size;
            _isSigned = integer.IsSigned;
            var label = new Label
            {
                Dock = DockStyle.Fill,
                Text = string.Format("The item is a {0}-bit {1} integer.", _size, _isSigned ? "signed" : "unsigned")
            };
            Controls.Add(label);
        }

        public IDataTypeDescriptor Descriptor
        {
            get { return new IntegerDescriptor(_size, _isSigned); }
        }
    }
}
