/*
 * A user control for choosing an integer width of 8, 16 or 32 bits and whether it is signed. The
 * three width radio buttons share one group box, so checking one clears the others; IntegerSize
 * reads or sets the width through them, while IsSigned maps straight to the check box.
 */
using System;
using System.Windows.Forms;
using Obtanix.ToolKit.SidBuilder.Specification.Descriptors;

namespace Obtanix.ToolKit.SidBuilder.EventStatusDefinition
{
    public partial class IntegerDefinition : UserControl
    {
        public IntegerDefinition()
        {
            InitializeComponent();
            // Starts at 8 bit so IntegerSize returns a real width before the user picks one.
            _rb8Bit.Checked = true;
        }

        public int IntegerSize
        {
            get
            {
                bool is8Bit = _rb8Bit.Checked;
                if (is8Bit.Equals(true))
                {
                    return 8;
                }
                bool is16Bit = _rb16Bit.Checked;
                if (is16Bit.Equals(true))
                {
                    return 16;
                }
                if (_rb32Bit.Checked.Equals(true))
                {
                    return 32;
                }
                // 0 means no width button is checked.
                return 0;
            }
            set
            {
                // Any value other than 8, 16 or 32 leaves the current selection unchanged.
                if (value == 8)
                {
                    _rb8Bit.Checked = true;
                    return;
                } 
                if (value == 16)
                {
                    _rb16Bit.Checked = true;
                    return;
                } 
                if (value == 32)
                {
                    _rb32Bit.Checked = true;
                }
            }
        }

        public bool IsSigned
        {
            get { return _checkBoxSigned.Checked; }
            set { _checkBoxSigned.Checked = value; }
        }
    }
}
