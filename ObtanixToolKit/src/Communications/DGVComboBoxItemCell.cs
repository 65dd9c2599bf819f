using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Obtanix.ToolKit.Communications
{
    /// <summary>
    /// Custom DataGridViewCell that allows a DataGridViewComboBoxCell's DataSource item's 
    /// DisplayMember to be displayed, while having the item itself as the cell's value.
    /// </summary>
    public class DGVComboBoxItemCell : DataGridViewComboBoxCell
    {
        #region Fields

        private PropertyDescriptor _displayProp;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Gets the CurrencyManager for this cell's list.
        /// </summary>
        private CurrencyManager ListManager
        {
            get
            {
                // BindingPath is the part of DisplayMember before the last dot. For example,
                // "Items.Name" gives the path "Items" and the field "Name".
                BindingMemberInfo dataMember = new BindingMemberInfo(this.DisplayMember);
                if (this.DataGridView != null)
                {
                    return (CurrencyManager)DataGridView.BindingContext[this.DataSource, dataMember.BindingPath];
                }

                // Outside a grid there is no list, so DisplayProp must only be read once the cell
                // belongs to a grid.
                return null;
            }
        }

        /// <summary>
        /// Gets the PropertyDescriptor for this cell's DisplayMember.
        /// </summary>
        private PropertyDescriptor DisplayProp
        {
            get
            {
                if (_displayProp == null)
                {
                    // The descriptor is looked up once, ignoring case, and cached. It is not
                    // refreshed if DisplayMember or DataSource change later.
                    _displayProp = ListManager.GetItemProperties().Find(new BindingMemberInfo(this.DisplayMember).BindingField, true);
                }
                return _displayProp;
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Gets the data that is to be displayed for the item.
        /// </summary>
        protected override object GetFormattedValue
        (
            object value,
            int rowIndex,
            ref System.Windows.Forms.DataGridViewCellStyle cellStyle,
            System.ComponentModel.TypeConverter valueTypeConverter,
            System.ComponentModel.TypeConverter formattedValueTypeConverter,
            System.Windows.Forms.DataGridViewDataErrorContexts context
        )
        {
            // Null values, or the style's null value, display as empty text.
            if (value == null || value == cellStyle.DataSourceNullValue)
            {
                return String.Empty;
            }

            // The cell value is the item itself; only its display property is formatted.
            return base.GetFormattedValue
            (
                DisplayProp.GetValue(value),
                rowIndex,
                ref cellStyle,
                valueTypeConverter,
                formattedValueTypeConverter,
                context
            );
        }

        /// <summary>
        /// Gets the value of the cell given its display value.
        /// </summary>
        public override object ParseFormattedValue
        (
            object formattedValue,
            DataGridViewCellStyle cellStyle,
            TypeConverter formattedValueTypeConverter,
            TypeConverter valueTypeConverter
        )
        {
            // The first item whose display text matches wins, so items with equal display texts
            // always parse to the first. With no match, the base parsing applies.
            foreach (object comboBoxObject in this.ListManager.List)
            {
                if (DisplayProp.GetValue(comboBoxObject).ToString() == (string)formattedValue)
                {
                    return comboBoxObject;
                }
            }

            return base.ParseFormattedValue(formattedValue, cellStyle, formattedValueTypeConverter, valueTypeConverter);
        }

        #endregion Methods
    }
}
