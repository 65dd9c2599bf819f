/*
 * Lets the user choose a boolean size of 1 or 8 bits with two radio buttons and reads or sets that
 * choice as an integer. 8 bits is selected at construction.
 */
#region Using Directives

using System;
using System.Windows.Forms;

#endregion

namespace Obtanix.ToolKit.SidBuilder.EventStatusDefinition
{
    public partial class BooleanDefinition : UserControl
    {
        public BooleanDefinition()
        {
            InitializeComponent();
            _rb8Bit.Checked = true; //Boolean8_Default
        }

        /// <summary>
        /// The getter returns 1 or 8 for whichever button is checked, and 0 if neither is. Setting
        /// any value other than 1 or 8 leaves the current selection unchanged.
        /// </summary>
        public int BooleanSize
        {
            get
            {
                if (_rb1Bit.Checked.Equals(true))
                {
                    return 1;// Boolean1
                }
                if (_rb8Bit.Checked.Equals(true))
                {
                    return 8;//Boolean8
                }
                return 0;//None
            }
            set
            {
                switch (value)
                {
                    case 1:
                        _rb1Bit.Checked = true;
                        break;
                    case 8:
                        _rb8Bit.Checked = true;
                        break;
                }
            }
        }
    }
}
