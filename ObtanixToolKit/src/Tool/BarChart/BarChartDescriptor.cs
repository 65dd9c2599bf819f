/*
 * Holds the saved settings of a bar chart, while its bars, thresholds and reference lines are
 * child nodes of this node. Each property setter goes through SignalPropertyChanged, which informs
 * both the bindings and the node tree. Bars, Thresholds and ReferenceLines are built from the
 * children by type on each read, and their setters replace only children of that kind.
 * CreateControl copies every setting onto a new BarChart in an order the chart's own checks need.
 * In design mode it also ties the chart to this descriptor with a BindingCollection, which is
 * removed when the chart or the descriptor is disposed or moved to a copy by DeepCopy(control).
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Obtanix.Localize;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool.BarChart
{
    /// <summary>
    /// The saved model of a bar chart on a page: its titles, scale, grids, colour and number
    /// format; its bars, thresholds and reference lines are its children. CreateControl builds the
    /// BarChart; in design mode the chart's edits come back through bindings.
    /// </summary>
    [Serializable]
    internal class BarChartDescriptor : Node, IControlDescriptor, INotifyPropertyChanged
    {
        /// <summary>
        /// A new chart starts at the origin, 396 by 315 pixels.
        /// </summary>
        private Rectangle _bounds = new Rectangle(0, 0, 396, 315);
        private LocalizedString _chartTitle = new LocalizedString("Bar Chart");
        private LocalizedString _gridAxisTitle = new LocalizedString(string.Empty);
        private LocalizedString _parameterNameAxisTitle = new LocalizedString(string.Empty);
        private SerializableColor _barColor = new SerializableColor(Color.LightBlue);
        private NumberFormat _numberFormat = new NumberFormat();
        private float _lowValue;
        /// <summary>
        /// The default scale runs from 0 to 100 with 4 major and no minor grid lines.
        /// </summary>
        private float _highValue = 100;
        private int _majorGrid = 4;
        private int _minorGrid;
        private ChartOrientation _orientation = ChartOrientation.Vertical;
        private bool _displayChartValues = true;
        /// <summary>
        /// One binding set per chart created in design mode, keyed by that chart so it can be found
        /// again on disposal or copy.
        /// </summary>
        private readonly Dictionary<Control, BindingCollection> _bindings = new Dictionary<Control, BindingCollection>();

        public event PropertyChangedEventHandler PropertyChanged;

        public BarChartDescriptor()
        {
        }

        /// <summary>
        /// Titles get new LocalizedString copies; the colour and number format are assigned as they
        /// are. Any child that is not a Bar is cast to Threshold, and bindings are not copied.
        /// </summary>
        private BarChartDescriptor(BarChartDescriptor other)
        {
            _bounds = other._bounds;
            _chartTitle = new LocalizedString(other._chartTitle);
            _gridAxisTitle = new LocalizedString(other._gridAxisTitle);
            _parameterNameAxisTitle = new LocalizedString(other._parameterNameAxisTitle);
            _barColor = other._barColor;
            _numberFormat = other._numberFormat;
            _lowValue = other._lowValue;
            _highValue = other._highValue;
            _majorGrid = other._majorGrid;
            _minorGrid = other._minorGrid;
            _orientation = other._orientation;
            _displayChartValues = other._displayChartValues;
            foreach (Node child in other.Children)
            {
                AddChild(child is Bar ? (Node)((Bar)child).DeepCopy() : ((Threshold)child).DeepCopy());
            }
        }

        /// <summary>
        /// The bounds are saved under "Bounds" and the rest under their field names; these keys
        /// must match GetObjectData for saved files to load.
        /// </summary>
        protected BarChartDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            _bounds = (Rectangle)info.GetValue("Bounds", typeof(Rectangle));
            _chartTitle = (LocalizedString)info.GetValue("_chartTitle", typeof(LocalizedString));
            _gridAxisTitle = (LocalizedString)info.GetValue("_gridAxisTitle", typeof(LocalizedString));
            _parameterNameAxisTitle = (LocalizedString)info.GetValue("_parameterNameAxisTitle", typeof(LocalizedString));
            _barColor = (SerializableColor)info.GetValue("_barColor", typeof(SerializableColor));
            _numberFormat = (NumberFormat)info.GetValue("_numberFormat", typeof(NumberFormat));
            _lowValue = info.GetSingle("_lowValue");
            _highValue = info.GetSingle("_highValue");
            _majorGrid = info.GetInt32("_majorGrid");
            _minorGrid = info.GetInt32("_minorGrid");
            _orientation = (ChartOrientation)info.GetValue("_orientation", typeof(ChartOrientation));
            _displayChartValues = info.GetBoolean("_displayChartValues");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Bounds", _bounds);
            info.AddValue("_chartTitle", _chartTitle);
            info.AddValue("_gridAxisTitle", _gridAxisTitle);
            info.AddValue("_parameterNameAxisTitle", _parameterNameAxisTitle);
            info.AddValue("_barColor", _barColor);
            info.AddValue("_numberFormat", _numberFormat);
            info.AddValue("_lowValue", _lowValue);
            info.AddValue("_highValue", _highValue);
            info.AddValue("_majorGrid", _majorGrid);
            info.AddValue("_minorGrid", _minorGrid);
            info.AddValue("_orientation", _orientation);
            info.AddValue("_displayChartValues", _displayChartValues);
        }

        /// <summary>
        /// Each chart's Disposed handler is removed before its bindings are disposed, so a later
        /// chart disposal does not reach this descriptor.
        /// </summary>
        public override void Dispose()
        {
            foreach (KeyValuePair<Control, BindingCollection> pair in _bindings)
            {
                pair.Key.Disposed -= BarChartDisposed;
                pair.Value.Dispose();
            }
            _bindings.Clear();
            base.Dispose();
        }

        #region Properties

        public Point Location
        {
            get { return _bounds.Location; }
            // _bounds is a struct field, so setting its Location changes the stored bounds
            // directly.
            set { _bounds.Location = value; SignalPropertyChanged("Location"); }
        }

        public Size Size
        {
            get { return _bounds.Size; }
            set { _bounds.Size = value; SignalPropertyChanged("Size"); }
        }

        public LocalizedString ChartTitle
        {
            get { return _chartTitle; }
            set { _chartTitle = value; SignalPropertyChanged("ChartTitle"); }
        }

        public LocalizedString GridAxisTitle
        {
            get { return _gridAxisTitle; }
            set { _gridAxisTitle = value; SignalPropertyChanged("GridAxisTitle"); }
        }

        public LocalizedString ParameterNameAxisTitle
        {
            get { return _parameterNameAxisTitle; }
            set { _parameterNameAxisTitle = value; SignalPropertyChanged("ParameterNameAxisTitle"); }
        }

        public SerializableColor BarColor
        {
            get { return _barColor; }
            set { _barColor = value; SignalPropertyChanged("BarColor"); }
        }

        public NumberFormat NumberFormat
        {
            get { return _numberFormat; }
            set { _numberFormat = value; SignalPropertyChanged("NumberFormat"); }
        }

        public float LowValue
        {
            get { return _lowValue; }
            set { _lowValue = value; SignalPropertyChanged("LowValue"); }
        }

        public float HighValue
        {
            get { return _highValue; }
            set { _highValue = value; SignalPropertyChanged("HighValue"); }
        }

        public int MajorGrid
        {
            get { return _majorGrid; }
            set { _majorGrid = value; SignalPropertyChanged("MajorGrid"); }
        }

        public int MinorGrid
        {
            get { return _minorGrid; }
            set { _minorGrid = value; SignalPropertyChanged("MinorGrid"); }
        }

        public ChartOrientation Orientation
        {
            get { return _orientation; }
            set { _orientation = value; SignalPropertyChanged("Orientation"); }
        }

        public bool DisplayChartValues
        {
            get { return _displayChartValues; }
            set { _displayChartValues = value; SignalPropertyChanged("DisplayChartValues"); }
        }

        /// <summary>
        /// The bars (a new collection of the same bars on each read).
        /// </summary>
        public BarCollection Bars
        {
            get
            {
                // A new collection of the same Bar nodes is built on each read; adding to or
                // removing from it changes nothing until it is assigned back.
                var bars = new BarCollection();
                foreach (Bar bar in Children.OfType<Bar>())
                {
                    bars.Add(bar);
                }
                return bars;
            }
            set
            {
                // Only Bar children are replaced; threshold and reference line children are left
                // as they are.
                ReplaceChildren(Children.OfType<Bar>().ToList<Node>(), value.Cast<Node>());
                // As the chart does, the first bar's units title the grid axis.
                Bar first = Children.OfType<Bar>().FirstOrDefault();
                // The units are used only while the grid axis title's default text is empty: with
                // no title and a first bar whose descriptor has units, the title becomes those
                // units; a title already set is kept.
                if (first != null && first.Descriptor != null && first.Descriptor.Units != null && string.IsNullOrEmpty(_gridAxisTitle.DefaultText))
                {
                    _gridAxisTitle = new LocalizedString(first.Descriptor.Units);
                }
                SignalPropertyChanged("Bars");
            }
        }

        public ThresholdCollection Thresholds
        {
            get { return GetThresholds(Threshold.ThresholdDisplayType.ThresholdLine); }
            set { SetThresholds(Threshold.ThresholdDisplayType.ThresholdLine, value, "Thresholds"); }
        }

        public ThresholdCollection ReferenceLines
        {
            get { return GetThresholds(Threshold.ThresholdDisplayType.ReferenceLine); }
            set { SetThresholds(Threshold.ThresholdDisplayType.ReferenceLine, value, "ReferenceLines"); }
        }

        #endregion

        /// <summary>
        /// Thresholds and reference lines are both Threshold children, told apart only by
        /// DisplayType.
        /// </summary>
        private ThresholdCollection GetThresholds(Threshold.ThresholdDisplayType displayType)
        {
            var thresholds = new ThresholdCollection();
            foreach (Threshold threshold in Children.OfType<Threshold>().Where(t => t.DisplayType == displayType))
            {
                thresholds.Add(threshold);
            }
            return thresholds;
        }

        /// <summary>
        /// The chart gives no collection while it has no bars; the lines stay as they are then.
        /// </summary>
        private void SetThresholds(Threshold.ThresholdDisplayType displayType, ThresholdCollection value, string propertyName)
        {
            if (value == null)
            {
                return;
            }
            ReplaceChildren(Children.OfType<Threshold>().Where(t => t.DisplayType == displayType).ToList<Node>(), value.Cast<Node>());
            SignalPropertyChanged(propertyName);
        }

        /// <summary>
        /// Old nodes also found among the replacements are not removed; the others are removed
        /// before every replacement is added in the order given.
        /// </summary>
        private void ReplaceChildren(List<Node> old, IEnumerable<Node> replacements)
        {
            var kept = replacements.ToList();
            foreach (Node node in old.Where(node => !kept.Contains(node)))
            {
                RemoveChild(node);
            }
            foreach (Node node in kept)
            {
                AddChild(node);
            }
        }

        /// <summary>
        /// PropertyChanged feeds the design mode bindings; NotifyChanged marks the node tree as
        /// changed.
        /// </summary>
        private void SignalPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            NotifyChanged();
        }

        #region IControlDescriptor

        public IControlDescriptor DeepCopy()
        {
            return new BarChartDescriptor(this);
        }

        /// <summary>
        /// When the chart is bound to this descriptor, its binding moves to the copy, so further
        /// edits in the designer go to the copy.
        /// </summary>
        public IControlDescriptor DeepCopy(Control control)
        {
            var copy = new BarChartDescriptor(this);
            if (_bindings.ContainsKey(control))
            {
                RemoveBindings((BarChart)control);
                copy.AddBindings((BarChart)control);
            }
            return copy;
        }

        public Control CreateControl(bool isInDesignMode, IServiceProvider serviceProvider)
        {
            var barChart = new BarChart { Tag = this, Bounds = _bounds };
            barChart.ChartTitle = _chartTitle;
            barChart.BarColor = _barColor;
            barChart.NumberFormat = _numberFormat;
            barChart.ParameterNameAxisTitle = _parameterNameAxisTitle;
            barChart.Orientation = _orientation;
            barChart.DisplayChartValues = _displayChartValues;
            barChart.MajorGrid = _majorGrid;
            barChart.MinorGrid = _minorGrid;
            // Each end of the scale is checked against the other as it is set.
            if (_lowValue > barChart.HighValue)
            {
                barChart.HighValue = _highValue;
                barChart.LowValue = _lowValue;
            }
            else
            {
                barChart.LowValue = _lowValue;
                barChart.HighValue = _highValue;
            }
            // The grid axis title is checked against the bars' units once there are bars.
            barChart.GridAxisTitle = _gridAxisTitle;
            // Bars are set after the grid axis title, then each bar gets the chart's number
            // format, which bars do not save themselves.
            barChart.Bars = Bars;
            foreach (Bar bar in barChart.Bars)
            {
                bar.NumberFormat = _numberFormat;
            }
            // Set after the bars, since the chart gives no collection while it has no bars.
            barChart.Thresholds = Thresholds;
            barChart.ReferenceLines = ReferenceLines;
            if (isInDesignMode)
            {
                AddBindings(barChart);
            }
            return barChart;
        }

        private void AddBindings(BarChart barChart)
        {
            barChart.Disposed += BarChartDisposed;
            // These names must match this descriptor's property names, as each is bound to the
            // chart's property of the same name.
            _bindings.Add(barChart, new BindingCollection(this, barChart, "Location", "Size", "ChartTitle", "GridAxisTitle", "ParameterNameAxisTitle",
                "BarColor", "NumberFormat", "LowValue", "HighValue", "MajorGrid", "MinorGrid", "Orientation", "DisplayChartValues", "Bars", "Thresholds", "ReferenceLines"));
        }

        private void RemoveBindings(BarChart barChart)
        {
            barChart.Disposed -= BarChartDisposed;
            _bindings[barChart].Dispose();
            _bindings.Remove(barChart);
        }

        private void BarChartDisposed(object sender, EventArgs e)
        {
            // Drops the binding of a chart disposed by its form, so the descriptor keeps no
            // reference to it.
            RemoveBindings((BarChart)sender);
        }

        #endregion

        public override void Specify(IGraphRenderer formatter)
        {
            // Location and Size come from the saved bounds; IsShared is passed on from the node.
            formatter.RenderBarChart(_chartTitle, _barColor.DrawingColor, _numberFormat, _gridAxisTitle, _parameterNameAxisTitle, _lowValue, _highValue,
                _minorGrid, _majorGrid, _orientation, _displayChartValues, Location, Size, IsShared);
        }
    }
}
