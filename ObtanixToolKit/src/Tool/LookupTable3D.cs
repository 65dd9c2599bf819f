/*
 * Lays out a lookup table of two index arrays around a grid of outputs, on the base class's
 * binding of grids to table arrays. The vertical index grid has one column and shares its row
 * count with the output grid, and the horizontal index grid has one row and shares its column
 * count with the output grid. Each change to Rows or Columns recomputes the layout through
 * Arrange, which stacks the horizontal caption, horizontal grid and output caption above the
 * vertical and output grids and resizes the control to fit.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// A lookup table of two index arrays: the vertical index down the left, the horizontal index
    /// across the top, and the output for each pair in the cells between (a row of outputs per
    /// vertical index).
    /// </summary>
    public class LookupTable3D : LookupTableControl
    {
        /// <summary>
        /// Width in pixels of the vertical index column and of each output column.
        /// </summary>
        private const int ColumnWidth = 68;
        private readonly Label _verticalLabel = new Label();
        private readonly Label _horizontalLabel = new Label();
        private readonly Label _outputLabel = new Label();
        private readonly ArrayGrid _verticalGrid = new ArrayGrid();
        private readonly ArrayGrid _horizontalGrid = new ArrayGrid();
        private readonly ArrayGrid _outputGrid = new ArrayGrid();
        private LocalizedString _verticalIndexLabel = new LocalizedString("Vertical Index");
        private LocalizedString _horizontalIndexLabel = new LocalizedString("Horizontal Index");
        private LocalizedString _outputLabelText = new LocalizedString("Output");
        private LocalizedString _verticalUnits = new LocalizedString(string.Empty);
        private LocalizedString _horizontalUnits = new LocalizedString(string.Empty);
        private LocalizedString _outputUnits = new LocalizedString(string.Empty);

        public event EventHandler HorizontalIndexLabelChanged;
        public event EventHandler VerticalIndexLabelChanged;
        public event EventHandler OutputLabelChanged;
        public event EventHandler HorizontalIndexNumberFormatChanged;
        public event EventHandler VerticalIndexNumberFormatChanged;
        public event EventHandler OutputNumberFormatChanged;
        public event EventHandler UpdateHorizontalIndexContinuouslyChanged;
        public event EventHandler UpdateVerticalIndexContinuouslyChanged;
        public event EventHandler UpdateOutputContinuouslyChanged;

        /// <summary>
        /// The index grids' fixed dimensions are set first; Rows and Columns then each lay out the
        /// control, giving a 4 by 4 table by default.
        /// </summary>
        public LookupTable3D()
        {
            Controls.AddRange(new Control[] { _verticalLabel, _horizontalLabel, _outputLabel, _verticalGrid, _horizontalGrid, _outputGrid });
            _verticalGrid.Columns = 1;
            _horizontalGrid.Rows = 1;
            Rows = 4;
            Columns = 4;
            UpdateLabels();
        }

        /// <summary>
        /// Rows comes from the first index array's size and Columns from the second; the output
        /// array's size is not read, and each cast fails if the data type is not an array
        /// descriptor.
        /// </summary>
        public LookupTable3D(LookupTableDescriptor descriptor)
            : this()
        {
            ParameterName = descriptor.OutputArrayDescriptor.Name;
            IsRangeIndexing = descriptor.IsRangeIndexing;
            Rows = ((IArrayDescriptor)descriptor.IndexArrayDescriptors[0].DataTypeDescriptor).Size;
            Columns = ((IArrayDescriptor)descriptor.IndexArrayDescriptors[1].DataTypeDescriptor).Size;
        }

        /// <summary>
        /// In the order of the table's index arrays: vertical, horizontal; then the output.
        /// </summary>
        protected override ArrayGrid[] Grids
        {
            // The base class pairs grid i with index array i, so the table's first index array
            // fills the vertical grid and its second fills the horizontal one.
            get { return new[] { _verticalGrid, _horizontalGrid, _outputGrid }; }
        }

        public int Rows
        {
            get { return _verticalGrid.Rows; }
            set
            {
                // Row n of the output grid belongs to vertical index n.
                _verticalGrid.Rows = _outputGrid.Rows = value;
                Arrange();
            }
        }

        public int Columns
        {
            get { return _horizontalGrid.Columns; }
            set
            {
                // Column m of the output grid belongs to horizontal index m.
                _horizontalGrid.Columns = _outputGrid.Columns = value;
                Arrange();
            }
        }

        public LocalizedString HorizontalIndexLabel
        {
            get { return _horizontalIndexLabel; }
            set { _horizontalIndexLabel = value; UpdateLabels(); HorizontalIndexLabelChanged?.Invoke(this, EventArgs.Empty); }
        }

        public LocalizedString VerticalIndexLabel
        {
            get { return _verticalIndexLabel; }
            set { _verticalIndexLabel = value; UpdateLabels(); VerticalIndexLabelChanged?.Invoke(this, EventArgs.Empty); }
        }

        public LocalizedString OutputLabel
        {
            get { return _outputLabelText; }
            set { _outputLabelText = value; UpdateLabels(); OutputLabelChanged?.Invoke(this, EventArgs.Empty); }
        }

        public LocalizedString HorizontalIndexUnitsText
        {
            get { return _horizontalUnits; }
            set { _horizontalUnits = value; UpdateLabels(); }
        }

        public LocalizedString VerticalIndexUnitsText
        {
            get { return _verticalUnits; }
            set { _verticalUnits = value; UpdateLabels(); }
        }

        public LocalizedString OutputUnitsText
        {
            get { return _outputUnits; }
            set { _outputUnits = value; UpdateLabels(); }
        }

        public NumberFormat HorizontalIndexNumberFormat
        {
            get { return _horizontalGrid.NumberFormat; }
            set { _horizontalGrid.NumberFormat = value; HorizontalIndexNumberFormatChanged?.Invoke(this, EventArgs.Empty); }
        }

        public NumberFormat VerticalIndexNumberFormat
        {
            get { return _verticalGrid.NumberFormat; }
            set { _verticalGrid.NumberFormat = value; VerticalIndexNumberFormatChanged?.Invoke(this, EventArgs.Empty); }
        }

        public NumberFormat OutputNumberFormat
        {
            get { return _outputGrid.NumberFormat; }
            set { _outputGrid.NumberFormat = value; OutputNumberFormatChanged?.Invoke(this, EventArgs.Empty); }
        }

        /// <summary>
        /// Reads the output format but sets all three grids, raising the three change events in
        /// turn.
        /// </summary>
        public override NumberFormat NumberFormat
        {
            get { return OutputNumberFormat; }
            set { HorizontalIndexNumberFormat = value; VerticalIndexNumberFormat = value; OutputNumberFormat = value; }
        }

        public bool UpdateHorizontalIndexContinuously
        {
            get { return _horizontalGrid.UpdateContinuously; }
            set { _horizontalGrid.UpdateContinuously = value; UpdateHorizontalIndexContinuouslyChanged?.Invoke(this, EventArgs.Empty); }
        }

        public bool UpdateVerticalIndexContinuously
        {
            get { return _verticalGrid.UpdateContinuously; }
            set { _verticalGrid.UpdateContinuously = value; UpdateVerticalIndexContinuouslyChanged?.Invoke(this, EventArgs.Empty); }
        }

        public bool UpdateOutputContinuously
        {
            get { return _outputGrid.UpdateContinuously; }
            set { _outputGrid.UpdateContinuously = value; UpdateOutputContinuouslyChanged?.Invoke(this, EventArgs.Empty); }
        }

        internal ArrayGrid OutputGrid
        {
            get { return _outputGrid; }
        }

        private void Arrange()
        {
            // With 4 columns the output area is 4 * 68 = 272 pixels wide; the horizontal caption,
            // horizontal grid and output caption all span it, starting after the 68-pixel vertical
            // column.
            int outputWidth = _outputGrid.Columns * ColumnWidth;
            _horizontalLabel.SetBounds(ColumnWidth, 0, outputWidth, LabelHeight);
            _verticalLabel.SetBounds(0, LabelHeight, ColumnWidth, LabelHeight);
            _horizontalGrid.SetBounds(ColumnWidth, LabelHeight, outputWidth, _horizontalGrid.Height);
            _outputLabel.SetBounds(ColumnWidth, LabelHeight + _horizontalGrid.Height, outputWidth, LabelHeight);
            // The vertical and output grids start below two caption rows and the horizontal grid,
            // so their rows line up; the control becomes 68 + 272 + 2 = 342 pixels wide in the
            // example.
            int top = 2 * LabelHeight + _horizontalGrid.Height;
            _verticalGrid.SetBounds(0, top, ColumnWidth, _verticalGrid.Height);
            _outputGrid.SetBounds(ColumnWidth, top, outputWidth, _outputGrid.Height);
            Size = new Size(ColumnWidth + outputWidth + 2, top + _outputGrid.Height + 2);
        }

        /// <summary>
        /// Called by every label and units setter, so the captions always show the stored text and
        /// units.
        /// </summary>
        private void UpdateLabels()
        {
            _verticalLabel.Text = Caption(_verticalIndexLabel, _verticalUnits);
            _horizontalLabel.Text = Caption(_horizontalIndexLabel, _horizontalUnits);
            _outputLabel.Text = Caption(_outputLabelText, _outputUnits);
        }
    }
}
