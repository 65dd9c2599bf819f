using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Utility;
using System.Globalization;

namespace Obtanix.ToolKit.Tool
{
    public class ArrayGridEditDialog : Form
    {
        private Button _okButton;
        private Button _cancelButton;
        private TextBox _valueTextBox;
        private Label _valueLabel;
        private IArrayParameter _arrayParam;
        private ArrayGrid.CellSelectionRange _selectedCellRange;
        private int _numberOfColumns;
        private ComboBox _operatorComboBox;
        private Container _components;
        private NumberFormat _numberFormat = new NumberFormat();
        private bool _allowClose = true;

        /// <summary>
        /// Creates a new ArrayGridEditDialog.
        /// </summary>
        /// <param name="arrayParam">The array parameter.</param>
        /// <param name="selectedCellRange">The range of selected cells.</param>
        /// <param name="numberOfColumns">The number of columns in the table.</param>
        public ArrayGridEditDialog(IArrayParameter arrayParam, ArrayGrid.CellSelectionRange selectedCellRange, int numberOfColumns)
        {
            InitializeComponent();
            _arrayParam = arrayParam;
            _selectedCellRange = selectedCellRange;
            _numberOfColumns = numberOfColumns;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (_components != null))
            {
                _components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and lays out the controls of the dialog.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ArrayGridEditDialog));
            this._okButton = new System.Windows.Forms.Button();
            this._cancelButton = new System.Windows.Forms.Button();
            this._valueTextBox = new System.Windows.Forms.TextBox();
            this._valueLabel = new System.Windows.Forms.Label();
            this._operatorComboBox = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // _okButton
            // 
            this._okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._okButton.Enabled = false;
            this._okButton.Location = new System.Drawing.Point(42, 60);
            this._okButton.Name = "_okButton";
            this._okButton.Size = new System.Drawing.Size(75, 23);
            this._okButton.TabIndex = 1;
            this._okButton.Text = "&OK";
            this._okButton.Click += new System.EventHandler(this._okButton_Click);
            // 
            // _cancelButton
            // 
            this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._cancelButton.Location = new System.Drawing.Point(126, 60);
            this._cancelButton.Name = "_cancelButton";
            this._cancelButton.Size = new System.Drawing.Size(75, 23);
            this._cancelButton.TabIndex = 2;
            this._cancelButton.Text = "&Cancel";
            this._cancelButton.Click += new System.EventHandler(this._cancelButton_Click);
            // 
            // _valueTextBox
            // 
            this._valueTextBox.Location = new System.Drawing.Point(116, 13);
            this._valueTextBox.Name = "_valueTextBox";
            this._valueTextBox.Size = new System.Drawing.Size(100, 20);
            this._valueTextBox.TabIndex = 0;
            this._valueTextBox.TextChanged += new System.EventHandler(this._valueTextBox_TextChanged);
            this._valueTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this._valueTextBox_KeyPress);
            // 
            // _valueLabel
            // 
            this._valueLabel.Location = new System.Drawing.Point(24, 12);
            this._valueLabel.Name = "_valueLabel";
            this._valueLabel.Size = new System.Drawing.Size(40, 23);
            this._valueLabel.TabIndex = 5;
            this._valueLabel.Text = "Value";
            this._valueLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // _operatorComboBox
            // 
            this._operatorComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._operatorComboBox.Items.AddRange(new object[] {
            "=",
            "+",
            "-",
            "*",
            "/"});
            this._operatorComboBox.Location = new System.Drawing.Point(64, 13);
            this._operatorComboBox.Name = "_operatorComboBox";
            this._operatorComboBox.Size = new System.Drawing.Size(40, 21);
            this._operatorComboBox.TabIndex = 3;
            // 
            // ArrayGridEditDialog
            // 
            this.AcceptButton = this._okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._cancelButton;
            this.ClientSize = new System.Drawing.Size(242, 103);
            this.Controls.Add(this._operatorComboBox);
            this.Controls.Add(this._valueLabel);
            this.Controls.Add(this._valueTextBox);
            this.Controls.Add(this._cancelButton);
            this.Controls.Add(this._okButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ArrayGridEditDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Edit Values";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.ArrayGridEditDialog_Closing);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Sets the initial value for the operator based on constant keystrokes.
        /// </summary>
        /// <param name="e"></param>
        public void SetOperator(KeyEventArgs e)
        {
            // KeyCode returns only the char hit and not the string representation.  When the user
            // hits the keys for a '+', the KeyCode will be Add if the numpad is hit or Oemplus if shifted
            if ((e.KeyCode == Keys.Add) || ((e.KeyCode == Keys.Oemplus) && e.Shift))
            {
                // These indices follow the order of the combo box items "=", "+", "-", "*", "/".
                // Reordering the items changes which operator each key selects.
                _operatorComboBox.SelectedIndex = 1;
            }
            else if ((e.KeyCode == Keys.Subtract) || (e.KeyCode == Keys.OemMinus))
            {
                _operatorComboBox.SelectedIndex = 2;
            }
            else if ((e.KeyCode == Keys.Multiply) || ((e.KeyCode == Keys.D8) && e.Shift))
            {
                // D8 counts as '*' only when shifted, so an unshifted 8 does not select
                // multiply.
                _operatorComboBox.SelectedIndex = 3;
            }
            else if ((e.KeyCode == Keys.Divide) || (e.KeyCode == Keys.OemQuestion))
            {
                _operatorComboBox.SelectedIndex = 4;
            }
            else
            {
                _operatorComboBox.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Validates the given value against the valid range for the parameter.
        /// </summary>
        /// <param name="valueIndex">The parameter value index to validate.</param>
        /// <param name="value">The parameter value to validate.</param>
        /// <returns>True if the value is valid.</returns>
        private bool IsValidValue(uint valueIndex, TextValue value)
        {
            if (!_arrayParam.IsValidValue(valueIndex, value))
            {
                MessageBox.Show("The value " + value + " is either invalid, incomplete, or out of range. " + 
                    "\n\nRange: " + _arrayParam.GetWriteConstraintString(valueIndex, _numberFormat.ToString(), CultureInfo.CurrentCulture), "Error", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Handles the act of committing the changes to the device.
        /// </summary>
        private void DoCommitAction()
        {
            string[,] newValues = new string[_selectedCellRange.Rows, _selectedCellRange.Columns];
            uint valueIndex = 0;
            _allowClose = true;

            // Determine the new values before attempting to change and validate them all
            try
            {
                for (int i = 0; i < _selectedCellRange.Rows; i++)
                {
                    for (int j = 0; j < _selectedCellRange.Columns; j++)
                    {
                        // Cells are numbered row-major across the whole table. Row 2, column 3 in
                        // a 5-column table gives 2*5+3 = 13.
                        valueIndex = GetValueIndex(_selectedCellRange.LeftUpper.Row + i, _selectedCellRange.LeftUpper.Column + j);

                        // SelectedItem is null until an operator is chosen, either by SetOperator
                        // or in the combo box. A null here throws, and the outer catch reports it
                        // as an invalid value.
                        if (_operatorComboBox.SelectedItem.Equals("="))
                        {
                            newValues[i, j] = _valueTextBox.Text;
                        }
                        else if (_operatorComboBox.SelectedItem.Equals("+"))
                        {
                            newValues[i, j] = _arrayParam.GetAddedValue(valueIndex, new TextValue(_valueTextBox.Text, CultureInfo.CurrentCulture), _numberFormat.ToString(), CultureInfo.CurrentCulture);
                        }
                        else if (_operatorComboBox.SelectedItem.Equals("-"))
                        {
                            newValues[i, j] = _arrayParam.GetSubtractedValue(valueIndex, new TextValue(_valueTextBox.Text, CultureInfo.CurrentCulture), _numberFormat.ToString(), CultureInfo.CurrentCulture);
                        }
                        else if (_operatorComboBox.SelectedItem.Equals("*"))
                        {
                            newValues[i, j] = _arrayParam.GetMultipliedValue(valueIndex, new TextValue(_valueTextBox.Text, CultureInfo.CurrentCulture), _numberFormat.ToString(), CultureInfo.CurrentCulture);
                        }
                        else
                        {
                            newValues[i, j] = _arrayParam.GetDividedValue(valueIndex, new TextValue(_valueTextBox.Text, CultureInfo.CurrentCulture), _numberFormat.ToString(), CultureInfo.CurrentCulture);
                        }

                        // Every cell is computed and validated before anything is written. One
                        // out-of-range result stops the whole edit, so the device never receives a
                        // partial block.
                        if (!IsValidValue(valueIndex, new TextValue(newValues[i, j], CultureInfo.CurrentCulture)))
                        {
                            _valueTextBox.SelectAll();
                            // This keeps the dialog open after an OK click. The OK button's
                            // DialogResult would otherwise close the dialog even though nothing
                            // was written.
                            _allowClose = false;
                            return;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // valueIndex still holds the index of the cell being processed when the exception
                // occurred, so the range shown is for that cell.
                MessageBox.Show("The value " + _valueTextBox.Text.ToString(CultureInfo.CurrentCulture) + " is either invalid, incomplete, or out of range. " + 
                    "\n\nRange: " + _arrayParam.GetWriteConstraintString(valueIndex, _numberFormat.ToString(),CultureInfo.CurrentCulture), "Error", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                _valueTextBox.SelectAll();
                _allowClose = false;
                return;
            }

            // Write the new values to the device
            try
            {
                // One write is issued per selected row, starting at the row's leftmost selected
                // cell. This relies on the columns of a row having consecutive indices.
                for (int i = 0; i < _selectedCellRange.Rows; i++)
                {
                    TextValue[] temp = new TextValue[_selectedCellRange.Columns];
                    for (int j = 0; j < _selectedCellRange.Columns; j++)
                    {
                        temp[j] = new TextValue(newValues[i, j], CultureInfo.CurrentCulture);
                    }
                    _arrayParam.WriteValues(GetValueIndex(_selectedCellRange.LeftUpper.Row + i, _selectedCellRange.LeftUpper.Column), temp, new WriteFinishedDelegate(WriteFinished), null);
                }
            }
            catch (Exception ex)
            {
                // A write that throws is traced and reported to the operator. The dialog stays open
                // so the operator can retry.
                Trace.WriteLine(string.Format("Value edit failed: {0}", ex.Message));
                MessageBox.Show("Unable to write changes to the device.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                _valueTextBox.SelectAll();
                _allowClose = false;
                return;
            }
        }

        /// <summary>
        /// Gets called to report the result of the write operation.
        /// </summary>
        /// <param name="succeeded">False if the write operation failed.</param>
        private void WriteFinished(bool succeeded)
        {
            // On failure the dialog closes after the message. _allowClose is only reset to true
            // afterwards, so if it is still false at that point, the Closing handler cancels this
            // Close.
            if (!succeeded)
            {
                MessageBox.Show("Unable to write changes to the device.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                Close();
            }
            _allowClose = true;
        }

        /// <summary>
        /// Returns the parameter value index for the given row and column.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <param name="column">The column.</param>
        /// <returns>The parameter value index of the cell.</returns>
        private uint GetValueIndex(int row, int column)
        {
            // row * _numberOfColumns is int arithmetic. A negative or overflowing result wraps
            // when cast to uint.
            return (uint)((row * _numberOfColumns) + column);
        }

        /// <summary>
        /// Handles validating the value of the control as the user is entering it.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _valueTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            // If the key is the Enter key, then assume the user is committing the change
            if (e.KeyChar == '\r')
            {
                // Handling Enter here stops the default beep. Enter still commits through the same
                // path as OK, so validation failure keeps the dialog open the same way.
                e.Handled = true;
                DoCommitAction();
                return;
            }

            // Get the current input string in the control
            string partialString = _valueTextBox.Text.Remove(_valueTextBox.SelectionStart, _valueTextBox.SelectionLength);
            // The text is rebuilt as it would look after the keystroke: the selection is replaced
            // by the typed character. Only that candidate is checked as a partial value.
            partialString = partialString.Insert(_valueTextBox.SelectionStart, e.KeyChar.ToString());

            // Validate the partial string
            bool result = _arrayParam.IsValidPartialValue(new TextValue(partialString, CultureInfo.CurrentCulture));

            // Ignore the keystroke and do not modify the text if the partial string is not valid (and not a backspace key)
            if (!result && e.KeyChar != (char)(Keys.Back))
            {
                // Backspace is always let through, even when the candidate string fails the
                // partial check. This lets the operator delete back out of an invalid state.
                e.Handled = true;
            }

            // OK follows the partial-value result, but TextChanged runs after accepted keys and
            // sets it again from the text length alone.
            _okButton.Enabled = result;
        }

        /// <summary>
        /// Handles user committing the edit.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _okButton_Click(object sender, EventArgs e)
        {
            DoCommitAction();
        }

        /// <summary>
        /// Handles user canceling the edit.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _cancelButton_Click(object sender, EventArgs e)
        {
            this._allowClose = true;
        }

        /// <summary>
        /// Handles closing the dialog.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ArrayGridEditDialog_Closing(object sender, CancelEventArgs e)
        {
            // This is the single gate for closing. Any path that sets _allowClose to false before
            // the close keeps the dialog on screen.
            e.Cancel = !_allowClose;
        }

        /// <summary>
        /// Handles text box changing as a result of using the context menu commands to set the value.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _valueTextBox_TextChanged(object sender, EventArgs e)
        {
            // Paste or context-menu edits bypass the KeyPress check, so here only non-empty text
            // is required. Full validation happens at commit.
            _okButton.Enabled = _valueTextBox.Text.Length > 0;
        }
    }
}
