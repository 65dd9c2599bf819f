/*
 * Shows a device's lookup table parameter as one grid per index array plus one grid for the output
 * array. The base class finds the table by ParameterName when the parameter document becomes
 * available, checks that it has exactly one index array fewer than there are grids, and then binds
 * each grid to its array by name; otherwise it hides the grids and shows a red "Error" label.
 * Highlight colour, read-only state, polling-group changes and disposal are passed on to every
 * grid. LookupTable2D supplies an index grid and an output grid of one column each, with a caption
 * above each one.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Settings;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// What the lookup table controls share: the table parameter by name, found in the device's
    /// parameter document, whose index and output arrays are shown (and edited) in array grids.
    /// Shows "Error" when the device has no such table.
    /// </summary>
    public abstract class LookupTableControl : UserControl, IParameterDocumentUser, ILookupTableControl, IDeviceAssociate, IServiceProvider
    {
        /// <summary>
        /// Height in pixels of the caption row that the subclasses place above their grids.
        /// </summary>
        protected const int LabelHeight = 18;
        /// <summary>
        /// Hidden until ParametersAvailable finds no table, or finds one whose index array count
        /// does not match the grids.
        /// </summary>
        private readonly Label _errorLabel = new Label();
        /// <summary>
        /// Holds the device name and the parameter name together; it starts with a null device and
        /// the null parameter name.
        /// </summary>
        private readonly ToolParameterName _toolParameterName = new ToolParameterName(null, ParameterName.NullParameterName);
        private SerializableColor _highlightColor = ArrayGrid.HighlightDefaultColor;
        private bool _readOnly;

        public event EventHandler ParameterNameChanged;
        public event EventHandler DeviceNameChanged;
        public event EventHandler HighlightColorChanged;

        protected LookupTableControl()
        {
            _errorLabel.Text = "Error";
            _errorLabel.ForeColor = Color.Red;
            _errorLabel.AutoSize = true;
            _errorLabel.Visible = false;
            Controls.Add(_errorLabel);
        }

        /// <summary>
        /// The grids of the index arrays, then the grid of the output array.
        /// </summary>
        protected abstract ArrayGrid[] Grids { get; }

        /// <summary>
        /// The setter raises ParameterNameChanged on every assignment, even when the name is
        /// unchanged, and does not rebind the grids; that happens at the next ParametersAvailable.
        /// </summary>
        public ParameterName ParameterName
        {
            get { return _toolParameterName.ParameterName; }
            set
            {
                _toolParameterName.ParameterName = value;
                ParameterNameChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public DeviceName DeviceName
        {
            get { return _toolParameterName.DeviceName; }
            set
            {
                _toolParameterName.DeviceName = value;
                DeviceNameChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Setting this pushes the colour to every grid; HighlightDifferences later sets the grids
        /// to yellow without changing this stored value.
        /// </summary>
        public SerializableColor HighlightColor
        {
            get { return _highlightColor; }
            set
            {
                _highlightColor = value;
                foreach (ArrayGrid grid in Grids)
                {
                    grid.HighlightColor = value;
                }
                HighlightColorChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool IsRangeIndexing { get; set; }

        public bool ReadOnly
        {
            get { return _readOnly; }
            set
            {
                _readOnly = value;
                foreach (ArrayGrid grid in Grids)
                {
                    grid.ReadOnly = value;
                }
            }
        }

        /// <summary>
        /// The number format of the output cells (the settings editor's one format).
        /// </summary>
        public abstract NumberFormat NumberFormat { get; set; }

        /// <summary>
        /// Allows two 18-pixel cells plus the 3D border for each grid; with two grids and a border
        /// width of 2 this gives 2 * 2 * 20 = 80.
        /// </summary>
        public int GetMinimumTableWidth()
        {
            return Grids.Length * 2 * (18 + SystemInformation.Border3DSize.Width);
        }

        /// <summary>
        /// Appends the units in parentheses only when they are non-empty, so ("Speed", "rpm") gives
        /// "Speed (rpm)" and ("Speed", "") gives "Speed".
        /// </summary>
        protected static string Caption(LocalizedString label, LocalizedString units)
        {
            return units == null || string.IsNullOrEmpty(units.ToString()) ? Convert.ToString(label) : string.Format("{0} ({1})", label, units);
        }

        /// <summary>
        /// Marks the cells where this table differs from the other, in each of its arrays.
        /// </summary>
        public void HighlightDifferences(LookupTableParameter otherTable)
        {
            // Grid i is compared with the other table's index array i, and the last grid is
            // compared with its output array, so otherTable must not be null. A grid with no bound
            // parameter is skipped.
            ArrayGrid[] grids = Grids;
            for (int i = 0; i < grids.Length; i++)
            {
                IArrayParameter array = grids[i].Parameter;
                IArrayParameter other = i < otherTable.IndexArrays.Length ? otherTable.IndexArrays[i] : otherTable.OutputArray;
                if (array == null)
                {
                    continue;
                }
                List<ArrayGrid.CellReference> cells = new List<ArrayGrid.CellReference>();
                foreach (int index in array.GetDifferenceIndexes(other))
                {
                    // Turns the flat array index into a cell by the grid's column count; with 4
                    // columns, index 9 becomes row 2, column 1.
                    cells.Add(new ArrayGrid.CellReference(index / grids[i].Columns, index % grids[i].Columns));
                }
                // The colour is set before the cells; it overrides any colour given through
                // HighlightColor for this grid.
                grids[i].HighlightColor = new SerializableColor(Color.Yellow);
                grids[i].HighlightCells = cells.ToArray();
            }
        }

        public void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroup pollingGroup)
        {
            // The table is looked up by the control's ParameterName; the last grid is always the
            // output array, so the table needs exactly Grids.Length - 1 index arrays.
            LookupTableParameter table = paramDocument.GetTableParameter(ParameterName);
            ArrayGrid[] grids = Grids;
            if (table == null || table.IndexArrays.Length != grids.Length - 1)
            {
                // On a mismatch the grids are not rebound and keep whatever parameter names they
                // had before.
                ShowError(true);
                return;
            }
            ShowError(false);
            for (int i = 0; i < grids.Length; i++)
            {
                // Each grid gets its array's name before it receives the document, because the
                // grid resolves its own parameter from that name.
                grids[i].ParameterName = i < table.IndexArrays.Length ? table.IndexArrays[i].Name : table.OutputArray.Name;
                grids[i].ParametersAvailable(paramDocument, pollingGroup);
            }
        }

        public void ParametersUnavailable(IParameterPollingGroup pollingGroup)
        {
            // Every grid is released, including those that were never bound because of an error.
            foreach (ArrayGrid grid in Grids)
            {
                grid.ParametersUnavailable(pollingGroup);
            }
        }

        public void SecurityLevelChanged(IParameterPollingGroup pollingGroup)
        {
            foreach (ArrayGrid grid in Grids)
            {
                grid.SecurityLevelChanged(pollingGroup);
            }
        }

        /// <summary>
        /// Registration hands this control and the polling-group provider to the registry, which is
        /// what later calls ParametersAvailable and ParametersUnavailable.
        /// </summary>
        public void Register(ParameterDocumentUserRegistry registrationService, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
        {
            registrationService.RegisterParameterDocumentUser(this, pollingGroupProvider);
        }

        public void Unregister(ParameterDocumentUserRegistry registrationService)
        {
            registrationService.UnregisterParameterDocumentUser(this);
        }

        /// <summary>
        /// BringToFront keeps the label above the grids whenever the error state changes.
        /// </summary>
        private void ShowError(bool error)
        {
            _errorLabel.Visible = error;
            _errorLabel.BringToFront();
            foreach (ArrayGrid grid in Grids)
            {
                grid.Visible = !error;
            }
        }

        /// <summary>
        /// Hides Component.GetService and answers for IServiceProvider by asking the parent
        /// control; it returns null when the parent is not a service provider or there is no
        /// parent.
        /// </summary>
        public new object GetService(Type serviceType)
        {
            IServiceProvider parent = Parent as IServiceProvider;
            return parent != null ? parent.GetService(serviceType) : null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The grids are released from polling with the null polling group before the base
                // class disposes the child controls.
                ParametersUnavailable(NullParameterPollingGroup.Singleton);
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// A lookup table of one index array: each row holds an index and the output for it.
    /// </summary>
    public class LookupTable2D : LookupTableControl
    {
        /// <summary>
        /// Width in pixels of each of the two columns: the index column on the left and the output
        /// column beside it.
        /// </summary>
        private const int ColumnWidth = 90;
        private readonly Label _indexLabel = new Label();
        private readonly Label _outputLabel = new Label();
        private readonly ArrayGrid _indexGrid = new ArrayGrid();
        private readonly ArrayGrid _outputGrid = new ArrayGrid();
        private LocalizedString _indexLabelText = new LocalizedString("Index");
        private LocalizedString _outputLabelText = new LocalizedString("Output");
        /// <summary>
        /// Empty units leave the captions without parentheses.
        /// </summary>
        private LocalizedString _indexUnits = new LocalizedString(string.Empty);
        private LocalizedString _outputUnits = new LocalizedString(string.Empty);

        public event EventHandler IndexLabelChanged;
        public event EventHandler OutputLabelChanged;
        public event EventHandler IndexNumberFormatChanged;
        public event EventHandler OutputNumberFormatChanged;
        public event EventHandler UpdateIndexContinuouslyChanged;
        public event EventHandler UpdateOutputContinuouslyChanged;

        /// <summary>
        /// Both captions sit in the top row, side by side; setting Rows lays out the grids below
        /// them and sizes the control, and UpdateLabels fills in the caption text.
        /// </summary>
        public LookupTable2D()
        {
            _indexLabel.SetBounds(0, 0, ColumnWidth, LabelHeight);
            _outputLabel.SetBounds(ColumnWidth, 0, ColumnWidth, LabelHeight);
            Controls.AddRange(new Control[] { _indexLabel, _outputLabel, _indexGrid, _outputGrid });
            Rows = 8;
            UpdateLabels();
        }

        /// <summary>
        /// The table is found by the output array's name, and the row count is taken from the
        /// output array's size; the cast fails when that data type is not an array descriptor.
        /// </summary>
        public LookupTable2D(LookupTableDescriptor descriptor)
            : this()
        {
            ParameterName = descriptor.OutputArrayDescriptor.Name;
            IsRangeIndexing = descriptor.IsRangeIndexing;
            Rows = ((IArrayDescriptor)descriptor.OutputArrayDescriptor.DataTypeDescriptor).Size;
        }

        protected override ArrayGrid[] Grids
        {
            // A new array is built on each call, in the table's order: the index grid, then the
            // output grid.
            get { return new[] { _indexGrid, _outputGrid }; }
        }

        public int Rows
        {
            get { return _indexGrid.Rows; }
            set
            {
                // Both grids always share one row count and exactly one column, so row n pairs
                // index n with output n.
                _indexGrid.Rows = _outputGrid.Rows = value;
                _indexGrid.Columns = _outputGrid.Columns = 1;
                _indexGrid.SetBounds(0, LabelHeight, ColumnWidth, _indexGrid.Height);
                _outputGrid.SetBounds(ColumnWidth, LabelHeight, ColumnWidth, _outputGrid.Height);
                // Reads the index grid's height after its rows are set; the control is two columns
                // plus 2 pixels wide (182) and caption plus grid plus 2 pixels high.
                Size = new Size(2 * ColumnWidth + 2, LabelHeight + _indexGrid.Height + 2);
            }
        }

        public LocalizedString IndexLabel
        {
            get { return _indexLabelText; }
            set { _indexLabelText = value; UpdateLabels(); IndexLabelChanged?.Invoke(this, EventArgs.Empty); }
        }

        public LocalizedString OutputLabel
        {
            get { return _outputLabelText; }
            set { _outputLabelText = value; UpdateLabels(); OutputLabelChanged?.Invoke(this, EventArgs.Empty); }
        }

        public LocalizedString IndexUnitsText
        {
            get { return _indexUnits; }
            set { _indexUnits = value; UpdateLabels(); }
        }

        public LocalizedString OutputUnitsText
        {
            get { return _outputUnits; }
            set { _outputUnits = value; UpdateLabels(); }
        }

        public NumberFormat IndexNumberFormat
        {
            get { return _indexGrid.NumberFormat; }
            set { _indexGrid.NumberFormat = value; IndexNumberFormatChanged?.Invoke(this, EventArgs.Empty); }
        }

        public NumberFormat OutputNumberFormat
        {
            get { return _outputGrid.NumberFormat; }
            set { _outputGrid.NumberFormat = value; OutputNumberFormatChanged?.Invoke(this, EventArgs.Empty); }
        }

        /// <summary>
        /// Reads the output grid's format but sets both grids, so both change events are raised.
        /// </summary>
        public override NumberFormat NumberFormat
        {
            get { return OutputNumberFormat; }
            set { IndexNumberFormat = value; OutputNumberFormat = value; }
        }

        public bool UpdateIndexContinuously
        {
            get { return _indexGrid.UpdateContinuously; }
            set { _indexGrid.UpdateContinuously = value; UpdateIndexContinuouslyChanged?.Invoke(this, EventArgs.Empty); }
        }

        public bool UpdateOutputContinuously
        {
            get { return _outputGrid.UpdateContinuously; }
            set { _outputGrid.UpdateContinuously = value; UpdateOutputContinuouslyChanged?.Invoke(this, EventArgs.Empty); }
        }

        internal ArrayGrid IndexGrid
        {
            get { return _indexGrid; }
        }

        internal ArrayGrid OutputGrid
        {
            get { return _outputGrid; }
        }

        /// <summary>
        /// Recomputes both captions from the stored label and units, so each label or units setter
        /// calls this.
        /// </summary>
        private void UpdateLabels()
        {
            _indexLabel.Text = Caption(_indexLabelText, _indexUnits);
            _outputLabel.Text = Caption(_outputLabelText, _outputUnits);
        }
    }
}
