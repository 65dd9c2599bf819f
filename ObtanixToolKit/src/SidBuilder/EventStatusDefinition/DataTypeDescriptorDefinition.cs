/*
 * Lets the user pick one of four data types, edit its settings, and then builds the matching
 * data-type descriptor. The constructor fills the combo box and, for an existing descriptor,
 * selects its type and copies its settings into the matching editor control. Selecting a type
 * swaps that editor into the display panel. When OK is clicked, a new descriptor is built from the
 * current selection and editor values and exposed through SelectedDataTypeDescriptor.
 */
using System;
using System.Windows.Forms;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.SidBuilder.EventStatusDefinition
{
    public partial class DataTypeDescriptorDefinition : Form
    {
        #region strings

        /// <summary>
        /// The combo box items and the comparisons in PresentDefinition and _sbOK_Click all use
        /// these same strings, so they must stay identical.
        /// </summary>
        private const string Integer = "Integer";
        private const string Boolean = "Boolean";
        private const string String = "String";
        private const string BitVector = "BitVector";
        
        #endregion

        /// <summary>
        /// One editor per type is created once and reused, so values entered survive switching the
        /// type away and back.
        /// </summary>
        private IntegerDefinition _integerDefinition = new IntegerDefinition();
        private BooleanDefinition _booleanDefinition = new BooleanDefinition();
        private BitVectorDefinition _bitVectorDefinition = new BitVectorDefinition();
        private IDataTypeDescriptor _dataTypeDescriptor;      

        public DataTypeDescriptorDefinition(IDataTypeDescriptor dataTypeDescriptor)
        {
            InitializeComponent();
            _cbDataType.Items.Add(Integer);
            _cbDataType.Items.Add(Boolean);
            _cbDataType.Items.Add(String);
            _cbDataType.Items.Add(BitVector);
            DefineCurrentDefinition(dataTypeDescriptor);
        }
        
        #region properties

        /// <summary>
        /// Holds the descriptor passed in until OK builds a new one, so after Cancel it still
        /// returns the original, or null.
        /// </summary>
        public IDataTypeDescriptor SelectedDataTypeDescriptor 
        { 
            get
            {
                return _dataTypeDescriptor;
            }
        }

        #endregion  
      
        #region private methods

        private void DefineCurrentDefinition(IDataTypeDescriptor dataTypeDescriptor)
        {
            if (dataTypeDescriptor != null)
            {
                _dataTypeDescriptor = dataTypeDescriptor;

                // This is an exact type comparison, so a subclass of these descriptor types
                // matches no branch; the combo then stays blank while _dataTypeDescriptor keeps
                // the passed-in object.
                if (dataTypeDescriptor.GetType().Equals(typeof(IntegerDescriptor)))
                {
                    // Setting Text to an item's text selects that item, which raises
                    // SelectedIndexChanged and shows the editor through PresentDefinition.
                    _cbDataType.Text = Integer;
                    _integerDefinition.IntegerSize = ((IntegerDescriptor)dataTypeDescriptor).Size;
                    _integerDefinition.IsSigned = ((IntegerDescriptor)dataTypeDescriptor).IsSigned;
                }
                else if (dataTypeDescriptor.GetType().Equals(typeof(BooleanDescriptor)))
                {
                    _cbDataType.Text = Boolean;
                    _booleanDefinition.BooleanSize = ((BooleanDescriptor)dataTypeDescriptor).Size;
                }
                else if (dataTypeDescriptor.GetType().Equals(typeof(StringDescriptor)))
                {
                    _cbDataType.Text = String;
                }
                else if (dataTypeDescriptor.GetType().Equals(typeof(BitVectorDescriptor)))
                {
                    _cbDataType.Text = BitVector;
                    BitVectorDescriptor bitVectorDescriptor = dataTypeDescriptor as BitVectorDescriptor;
                    _bitVectorDefinition.InitializeBitVectorList(bitVectorDescriptor.Size, bitVectorDescriptor.IsSigned, bitVectorDescriptor.BitNames);
                }
            }            
        }

        private void PresentDefinition()
        {            
            // Text typed into the combo that matches no item is cleared, and the panel keeps what
            // it already showed.
            if (_cbDataType.SelectedItem == null)
            {
                _cbDataType.Text = string.Empty;
                return;
            }
            
            // String has no editor, so choosing it leaves the panel empty.
            _displayPanel.Controls.Clear();

            if (_cbDataType.Text.Equals(DataTypeDescriptorDefinition.Integer))
            {               
                _displayPanel.Controls.Add(_integerDefinition);
            }
            else if (_cbDataType.Text.Equals(DataTypeDescriptorDefinition.Boolean))
            {
                _displayPanel.Controls.Add(_booleanDefinition);
            }
            else if (_cbDataType.Text.Equals(DataTypeDescriptorDefinition.BitVector))
            {
                _displayPanel.Controls.Add(_bitVectorDefinition);
            }
        }

        #endregion

        #region event handlers

        private void _cbDataType_SelectedIndexChanged(object sender, EventArgs e)
        {
            PresentDefinition();
        }

        private void _sbOK_Click(object sender, EventArgs e)
        {
            // The OK button's DialogResult closes the form after this handler runs; text that
            // matches no type keeps the previous descriptor.
            if (_cbDataType.Text.Equals(DataTypeDescriptorDefinition.Integer))
            {
                this._dataTypeDescriptor = new IntegerDescriptor(_integerDefinition.IntegerSize, _integerDefinition.IsSigned);
            }
            else if (_cbDataType.Text.Equals(DataTypeDescriptorDefinition.Boolean))
            {
                this._dataTypeDescriptor = new BooleanDescriptor(_booleanDefinition.BooleanSize);
            }
            else if (_cbDataType.Text.Equals(DataTypeDescriptorDefinition.String))
            {
                // String has no editable settings, so it always gets UTF-8 and these fixed
                // arguments.
                this._dataTypeDescriptor = new StringDescriptor(EncodingMap.GetEncoding("UTF-8"), 128);
            }
            else if (_cbDataType.Text.Equals(DataTypeDescriptorDefinition.BitVector))
            {
                this._dataTypeDescriptor = new BitVectorDescriptor(_bitVectorDefinition.BitVectorSize, _bitVectorDefinition.IsSigned, _bitVectorDefinition.BitNameList);
            }            
        }

        #endregion                           
    }
}
