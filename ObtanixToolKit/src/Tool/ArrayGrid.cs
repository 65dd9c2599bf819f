/*
 * Binds a DataGridView of Rows by Columns cells to an array parameter, which is looked up by name
 * when the parameter document becomes available. ParametersAvailable checks the parameter and
 * subscribes to ValueUpdated. It then either joins the polling group, if updating continuously, or
 * starts one read, and each update redraws the cells through ShowValues. User edits go from
 * GridCellValidating to CommitCellValue, which validates and writes one element; GridCellEndEdit
 * then redraws the cells. ParametersUnavailable, also called by Dispose, undoes the subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ColorRepresentations;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// The cells of an array parameter (or a part of one), row after row: element i is at row
    /// i / Columns, column i % Columns. A cell edited by the user is checked against the element's
    /// limits and written; a key for an operator (= + - * /) over a selection of cells opens the
    /// edit dialog that sets or changes them all. Shows "Error" when the parameter is missing or
    /// too small, "Not Authorized" while its value may not be read.
    /// </summary>
    public class ArrayGrid : UserControl, IParameterDocumentUser
    {
        /// <summary>
        /// Shared instance, also used whenever HighlightColor is set to null.
        /// </summary>
        public static readonly SerializableColor HighlightDefaultColor = new SerializableColor(Color.Yellow);

        /// <summary>
        /// Fixed cell size in pixels. Columns and Rows size the control from it plus 3 pixels; for
        /// example, 4 columns make the control 4*68+3 = 275 wide.
        /// </summary>
        private const int CellWidth = 68;
        private const int CellHeight = 22;

        private readonly DataGridView _grid = new DataGridView();
        /// <summary>
        /// Both are kept at least 1 by their setters. Their product is the number of elements
        /// shown, and the parameter must have at least that many.
        /// </summary>
        private int _columns = 1;
        private int _rows = 1;
        private IArrayParameter _parameter;
        /// <summary>
        /// Set only when the grid joined a polling group, so ParametersUnavailable leaves only a
        /// group this grid actually joined.
        /// </summary>
        private IParameterPollingGroup _pollingGroup;
        private bool _readOnly;
        private bool _updateContinuously;
        /// <summary>
        /// True while cells are filled from code. GridCellValidating ignores events raised during
        /// that time, so they are not taken for user edits.
        /// </summary>
        private bool _updating;
        private NumberFormat _numberFormat = new NumberFormat();
        private SerializableColor _highlightColor = HighlightDefaultColor;
        private CellReference[] _highlightCells = new CellReference[0];
        /// <summary>
        /// The null name means no parameter is configured, and ParametersAvailable then does
        /// nothing.
        /// </summary>
        private ParameterName _parameterName = ParameterName.NullParameterName;

        public ArrayGrid()
        {
            _grid.Dock = DockStyle.Fill;
            _grid.AllowUserToAddRows = false;
            _grid.AllowUserToDeleteRows = false;
            _grid.AllowUserToResizeRows = false;
            _grid.AllowUserToResizeColumns = false;
            _grid.AllowUserToOrderColumns = false;
            _grid.RowHeadersVisible = false;
            _grid.ColumnHeadersVisible = false;
            _grid.ScrollBars = ScrollBars.None;
            _grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            _grid.SelectionMode = DataGridViewSelectionMode.CellSelect;
            _grid.EditMode = DataGridViewEditMode.EditOnKeystrokeOrF2;
            _grid.RowTemplate.Height = CellHeight;
            _grid.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
            _grid.CellValidating += GridCellValidating;
            _grid.CellEndEdit += GridCellEndEdit;
            _grid.KeyDown += GridKeyDown;
            Controls.Add(_grid);
            // Builds the initial one-by-one grid. ShowValues returns at once because no parameter
            // is bound yet.
            Layout();
        }

        #region Properties

        public int Columns
        {
            get { return _columns; }
            set
            {
                // Values below 1 become 1; for example, Columns = 0 gives one column and a width
                // of 71. Layout rebuilds every column and row and redraws the values and
                // highlights.
                _columns = Math.Max(1, value);
                Layout();
                Width = _columns * CellWidth + 3;
            }
        }

        public int Rows
        {
            get { return _rows; }
            set
            {
                _rows = Math.Max(1, value);
                Layout();
                Height = _rows * CellHeight + 3;
            }
        }

        public DeviceName DeviceName { get; set; }

        public ParameterName ParameterName
        {
            get { return _parameterName; }
            set { _parameterName = value ?? ParameterName.NullParameterName; }
        }

        public bool ReadOnly
        {
            get { return _readOnly; }
            set
            {
                _readOnly = value;
                // Recomputes the grid's own ReadOnly from this flag together with the parameter's
                // state.
                UpdateEditable();
            }
        }

        public bool UpdateContinuously
        {
            get { return _updateContinuously; }
            // Read only in ParametersAvailable, so a change takes effect the next time parameters
            // become available.
            set { _updateContinuously = value; }
        }

        public NumberFormat NumberFormat
        {
            get { return _numberFormat; }
            set
            {
                _numberFormat = value ?? new NumberFormat();
                // The cells are reformatted at once when a parameter is bound.
                ShowValues();
            }
        }

        public SerializableColor HighlightColor
        {
            get { return _highlightColor; }
            set
            {
                _highlightColor = value ?? HighlightDefaultColor;
                ShowHighlights();
            }
        }

        public CellReference[] HighlightCells
        {
            get { return _highlightCells; }
            set
            {
                _highlightCells = value ?? new CellReference[0];
                // Highlights are applied at once, and references outside the grid are skipped.
                ShowHighlights();
            }
        }

        public Color GridLineColor
        {
            get { return _grid.GridColor; }
            set { _grid.GridColor = value; }
        }

        /// <summary>
        /// The parameter shown, while it is available.
        /// </summary>
        public IArrayParameter Parameter
        {
            get { return _parameter; }
        }

        /// <summary>
        /// The text of a cell as shown.
        /// </summary>
        public string GetCellText(int row, int column)
        {
            // The cast holds because this class only gives cells string values. The result is null
            // before any value or text has been shown.
            return (string)_grid.Rows[row].Cells[column].Value;
        }

        #endregion

        #region IParameterDocumentUser

        public void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroup pollingGroup)
        {
            // A grid with no configured parameter is left as it is.
            if (_parameterName.Equals(ParameterName.NullParameterName))
            {
                return;
            }
            IArrayParameter parameter = paramDocument.GetArrayParameter(_parameterName);
            // Every cell reads element row*Columns+column, so the parameter needs at least
            // Rows*Columns elements; for example, a 3 by 4 grid needs a Size of 12 or more. A
            // larger array shows only its leading elements.
            if (parameter == null || parameter.IsHidden || parameter.Size < _rows * _columns)
            {
                ShowText("Error");
                return;
            }
            _parameter = parameter;
            // Subscribed before polling or a read is started, so the first update is not missed.
            _parameter.ValueUpdated += ParameterValueUpdated;
            if (_updateContinuously)
            {
                _pollingGroup = pollingGroup;
                _parameter.AddToPollingGroup(pollingGroup, this);
            }
            // Re-enables the control, which ParametersUnavailable disables.
            Enabled = true;
            UpdateSecurity();
            // A continuously updated parameter gets its values from polling. Otherwise one read is
            // started, unless reading is restricted, in which case UpdateSecurity has already
            // shown Not Authorized.
            if (!_updateContinuously && !_parameter.IsReadRestricted)
            {
                _parameter.UpdateValue();
            }
        }

        public void ParametersUnavailable(IParameterPollingGroup pollingGroup)
        {
            if (_parameter != null)
            {
                _parameter.ValueUpdated -= ParameterValueUpdated;
                // The grid leaves the group it joined, not the group passed in.
                if (_pollingGroup != null)
                {
                    _parameter.RemoveFromPollingGroup(_pollingGroup, this);
                }
            }
            _parameter = null;
            _pollingGroup = null;
            // Clears every cell and disables the control until parameters come back.
            ShowText(string.Empty);
            Enabled = false;
        }

        public void SecurityLevelChanged(IParameterPollingGroup pollingGroup)
        {
            if (_parameter == null)
            {
                return;
            }
            UpdateSecurity();
            // After a security change the value is read again, so cells that showed Not Authorized
            // get values once reading is allowed.
            if (!_parameter.IsReadRestricted)
            {
                _parameter.UpdateValue();
            }
        }

        public void Register(ParameterDocumentUserRegistry registrationService, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
        {
            registrationService.RegisterParameterDocumentUser(this, pollingGroupProvider);
        }

        public void Unregister(ParameterDocumentUserRegistry registrationService)
        {
            registrationService.UnregisterParameterDocumentUser(this);
        }

        #endregion

        #region Values

        private void UpdateSecurity()
        {
            // The text stays until a later read reaches ShowValues.
            if (_parameter.IsReadRestricted)
            {
                ShowText("Not Authorized");
            }
            UpdateEditable();
        }

        private void UpdateEditable()
        {
            // Editing is allowed only when the grid is not set read-only and a parameter is bound,
            // writable, and neither read- nor write-restricted.
            _grid.ReadOnly = _readOnly || _parameter == null || !_parameter.IsWriteable || _parameter.IsReadRestricted || _parameter.IsWriteRestricted;
        }

        private void ParameterValueUpdated(IUpdateValue parameter)
        {
            // An update can arrive after the parameter was released or the control was disposed,
            // and both cases are ignored.
            if (_parameter == null || IsDisposed)
            {
                return;
            }
            ShowValues();
        }

        private void ShowValues()
        {
            if (_parameter == null || _parameter.IsReadRestricted)
            {
                return;
            }
            // A parameter without a value shows Error in every cell.
            if (!_parameter.IsValued)
            {
                ShowText("Error");
                return;
            }
            // One formatted string per element, in the current number format and culture.
            string[] values = _parameter.FormattedValues(_numberFormat.ToString(), CultureInfo.CurrentCulture);
            _updating = true;
            try
            {
                for (int row = 0; row < _rows; row++)
                {
                    for (int column = 0; column < _columns; column++)
                    {
                        DataGridViewCell cell = _grid.Rows[row].Cells[column];
                        // A cell being edited keeps the user's text. Its value is refreshed by the
                        // ShowValues call at CellEndEdit.
                        if (!cell.IsInEditMode)
                        {
                            // Row-major lookup: with 4 columns, row 2, column 1 shows element 9.
                            cell.Value = values[GetValueIndex(row, column)];
                        }
                    }
                }
            }
            finally
            {
                _updating = false;
            }
        }

        private void ShowText(string text)
        {
            _updating = true;
            try
            {
                // Writes every cell, whatever the parameter's state.
                foreach (DataGridViewRow row in _grid.Rows)
                {
                    foreach (DataGridViewCell cell in row.Cells)
                    {
                        cell.Value = text;
                    }
                }
            }
            finally
            {
                _updating = false;
            }
        }

        private int GetValueIndex(int row, int column)
        {
            return row * _columns + column;
        }

        /// <summary>
        /// Writes the text entered in a cell, when the element's limits allow it; otherwise tells
        /// the user its range and writes nothing. Returns whether the value was written.
        /// </summary>
        public bool CommitCellValue(int row, int column, string text)
        {
            if (_parameter == null || _grid.ReadOnly)
            {
                return false;
            }
            // The element index as the parameter's methods take it.
            uint valueIndex = (uint)GetValueIndex(row, column);
            // Parsed in the current culture, the same culture ShowValues formats with.
            TextValue value = new TextValue(text, CultureInfo.CurrentCulture);
            // Empty text is refused before the parameter checks it. The message shows the
            // element's write constraint in the current number format.
            if (string.IsNullOrEmpty(text) || !_parameter.IsValidValue(valueIndex, value))
            {
                MessageBox.Show("The value " + text + " is either invalid, incomplete, or out of range. \n\nRange: " +
                    _parameter.GetWriteConstraintString(valueIndex, _numberFormat.ToString(), CultureInfo.CurrentCulture), "Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }
            // Returns true as soon as WriteValues is called, and the outcome reaches
            // WriteFinished.
            _parameter.WriteValues(valueIndex, new[] { value }, WriteFinished);
            return true;
        }

        private void WriteFinished(bool succeeded)
        {
            // After a failed write the value is read again, so ValueUpdated puts the parameter's
            // value back into the cells.
            if (!IsDisposed && _parameter != null && !succeeded)
            {
                _parameter.UpdateValue();
            }
        }

        private void GridCellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            // Skips events raised while cells are filled from code, and events for a cell that is
            // not being edited, such as when the current cell only moves.
            if (_updating || !_grid.IsCurrentCellInEditMode)
            {
                return;
            }
            string text = Convert.ToString(e.FormattedValue, CultureInfo.CurrentCulture);
            // Unchanged text writes nothing.
            if (text == (string)_grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value)
            {
                return;
            }
            if (!CommitCellValue(e.RowIndex, e.ColumnIndex, text))
            {
                // A refused value discards the edit, so the cell returns to its previous text.
                _grid.CancelEdit();
            }
        }

        private void GridCellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            // Redraws every cell after an edit ends, refreshing any values that changed during the
            // edit.
            ShowValues();
        }

        private void GridKeyDown(object sender, KeyEventArgs e)
        {
            // Keypad keys and main-keyboard keys both count: Oemplus for = and +, OemMinus for -,
            // OemQuestion for /, and Shift+8 for *.
            bool operatorKey = e.KeyCode == Keys.Add || e.KeyCode == Keys.Subtract || e.KeyCode == Keys.Multiply || e.KeyCode == Keys.Divide
                || e.KeyCode == Keys.Oemplus || e.KeyCode == Keys.OemMinus || e.KeyCode == Keys.OemQuestion || (e.KeyCode == Keys.D8 && e.Shift);
            // The dialog needs at least two selected cells; a single cell is edited in place
            // instead.
            if (!operatorKey || _grid.ReadOnly || _parameter == null || _grid.SelectedCells.Count < 2)
            {
                return;
            }
            // The key is consumed, so it does not reach the grid or start an edit of the current
            // cell.
            e.Handled = true;
            e.SuppressKeyPress = true;
            using (ArrayGridEditDialog dialog = new ArrayGridEditDialog(_parameter, GetSelectedRange(), _columns))
            {
                // SetOperator receives the key event before the dialog is shown.
                dialog.SetOperator(e);
                dialog.ShowDialog(this);
            }
        }

        /// <summary>
        /// The smallest rectangle of cells holding the selection, in element rows and columns.
        /// </summary>
        public CellSelectionRange GetSelectedRange()
        {
            // The bounds start at extremes so that the first cell sets all four. Example: cells
            // (1,2) and (3,0) give top 1, left 0, bottom 3 and right 2, which is a 3 by 3 range
            // starting at (1,0).
            int top = int.MaxValue, left = int.MaxValue, bottom = -1, right = -1;
            foreach (DataGridViewCell cell in _grid.SelectedCells)
            {
                top = Math.Min(top, cell.RowIndex);
                left = Math.Min(left, cell.ColumnIndex);
                bottom = Math.Max(bottom, cell.RowIndex);
                right = Math.Max(right, cell.ColumnIndex);
            }
            return new CellSelectionRange(new CellReference(top, left), bottom - top + 1, right - left + 1);
        }

        /// <summary>
        /// Selects the cells of a range, as the user does with the mouse.
        /// </summary>
        public void SelectCells(CellSelectionRange range)
        {
            // Clears the selection first so that only the range ends up selected. The range must
            // lie inside the grid, or the row and cell indexers throw.
            _grid.ClearSelection();
            for (int row = 0; row < range.Rows; row++)
            {
                for (int column = 0; column < range.Columns; column++)
                {
                    _grid.Rows[range.LeftUpper.Row + row].Cells[range.LeftUpper.Column + column].Selected = true;
                }
            }
        }

        #endregion

        #region Layout

        /// <summary>
        /// Declared with new, hiding Control's Layout member. Rebuilding every column and row drops
        /// all cell values and styles, which is why values and highlights are redrawn afterwards.
        /// </summary>
        private new void Layout()
        {
            _grid.Columns.Clear();
            for (int column = 0; column < _columns; column++)
            {
                DataGridViewTextBoxColumn gridColumn = new DataGridViewTextBoxColumn();
                gridColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
                _grid.Columns.Add(gridColumn);
            }
            _grid.Rows.Clear();
            if (_rows > 0)
            {
                _grid.Rows.Add(_rows);
            }
            ShowValues();
            ShowHighlights();
        }

        private void ShowHighlights()
        {
            foreach (DataGridViewRow row in _grid.Rows)
            {
                foreach (DataGridViewCell cell in row.Cells)
                {
                    // Clears every background first, so cells no longer listed lose their
                    // highlight.
                    cell.Style.BackColor = Color.Empty;
                }
            }
            foreach (CellReference reference in _highlightCells)
            {
                // References outside the current rows and columns are skipped, for example ones
                // left over after the grid shrank.
                if (reference.Row < _rows && reference.Column < _columns)
                {
                    _grid.Rows[reference.Row].Cells[reference.Column].Style.BackColor = _highlightColor.DrawingColor;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Detaches from the parameter and any polling group on dispose. The null group is
                // enough because ParametersUnavailable uses the group it stored.
                ParametersUnavailable(NullParameterPollingGroup.Singleton);
            }
            base.Dispose(disposing);
        }

        #endregion

        /// <summary>
        /// A cell by its row and column.
        /// </summary>
        public struct CellReference
        {
            public CellReference(int row, int column)
            {
                Row = row;
                Column = column;
            }

            public int Row { get; }

            public int Column { get; }
        }

        /// <summary>
        /// A rectangle of cells: its upper left cell and its size.
        /// </summary>
        public class CellSelectionRange
        {
            public CellSelectionRange(CellReference leftUpper, int rows, int columns)
            {
                LeftUpper = leftUpper;
                Rows = rows;
                Columns = columns;
            }

            public CellReference LeftUpper { get; }

            public int Rows { get; }

            public int Columns { get; }
        }
    }
}
