/*
 * Keeps an X-Y chart's place, appearance and data series so the chart can be saved, copied and
 * rebuilt. Every appearance setting lives in one dictionary keyed by the name of an
 * XYChartViewModel property. The typed properties read and write that dictionary, serialization
 * writes each entry under its key, and CreateControl copies each entry onto a new chart by
 * reflection. Data series are held as node children rather than in the dictionary. Each change
 * raises PropertyChanged and the node's own change signal, which the design-time BindingCollection
 * of each bound chart relies on.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Obtanix.Localize;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Gradients;
using Obtanix.ToolKit.LineStyles;
using Obtanix.ToolKit.Tool.PlottingData;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool.XYChart
{
    /// <summary>
    /// The saved model of an X-Y chart on a page: its appearance settings (by the names of the
    /// chart's properties, starting at the chart's defaults) and its data series, which are its
    /// children. CreateControl builds the chart (an XYChartViewModel, the Windows Forms host of the
    /// WPF XYChartView); in design mode the chart's edits come back through bindings.
    /// </summary>
    [Serializable]
    public class XYChartViewDescriptor : Node, IControlDescriptor, INotifyPropertyChanged
    {
        /// <summary>
        /// Serialized under "Bounds" rather than in _settings; Location and Size edit it in place,
        /// which works because this is a field and not a property returning a copy.
        /// </summary>
        private Rectangle _bounds = new Rectangle(0, 0, 400, 300);
        /// <summary>
        /// The field initializer runs before any constructor body, including the deserializing one,
        /// so every instance starts with its own full set of defaults. No code path adds a key, so
        /// the set of keys stays the one DefaultSettings returns.
        /// </summary>
        private readonly Dictionary<string, object> _settings = DefaultSettings();
        /// <summary>
        /// Holds one BindingCollection per chart created in design mode, keyed by that chart; an
        /// entry leaves when the chart is disposed, when a DeepCopy takes it over, or when this
        /// descriptor is disposed.
        /// </summary>
        private readonly Dictionary<Control, BindingCollection> _bindings = new Dictionary<Control, BindingCollection>();

        public event PropertyChangedEventHandler PropertyChanged;

        public XYChartViewDescriptor(IServiceProvider serviceProvider)
        {
            ServiceProvider = serviceProvider;
        }

        /// <summary>
        /// Bounds is a struct, so it is copied by value. Each LocalizedString passes through its
        /// own copy constructor, while every other setting value, gradients included, is assigned
        /// as it stands. Bindings and event handlers are not carried over.
        /// </summary>
        private XYChartViewDescriptor(XYChartViewDescriptor other)
        {
            ServiceProvider = other.ServiceProvider;
            _bounds = other._bounds;
            foreach (KeyValuePair<string, object> setting in other._settings)
            {
                // Overwrites the default that the field initializer already placed under the same
                // key.
                _settings[setting.Key] = setting.Value is LocalizedString ? new LocalizedString((LocalizedString)setting.Value) : setting.Value;
            }
            foreach (DataSeries dataSeries in other.Children.OfType<DataSeries>())
            {
                // Each series is rebuilt through the DataSeries copy constructor, so the copy gets
                // its own child objects.
                AddChild(new DataSeries(dataSeries));
            }
        }

        /// <summary>
        /// A setting missing from the file keeps its default.
        /// </summary>
        protected XYChartViewDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // SerializationInfo.GetValue throws when the name is absent, so a file without
            // "Bounds" cannot be read.
            _bounds = (Rectangle)info.GetValue("Bounds", typeof(Rectangle));
            // Entries written by the base class, or under names that are no longer settings, fail
            // the ContainsKey test and are skipped. Values are stored without a type check; a type
            // mismatch only surfaces later, when Get<T> casts the value.
            foreach (SerializationEntry entry in info)
            {
                if (_settings.ContainsKey(entry.Name))
                {
                    _settings[entry.Name] = entry.Value;
                }
            }
        }

        /// <summary>
        /// The base data is written first, then "Bounds", then each setting under its key. AddValue
        /// rejects a repeated name, so no setting key may equal "Bounds" or a name the base writes.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Bounds", _bounds);
            foreach (KeyValuePair<string, object> setting in _settings)
            {
                info.AddValue(setting.Key, setting.Value);
            }
        }

        /// <summary>
        /// Each key must name a public settable XYChartViewModel property whose type matches the
        /// value, because CreateControl sets the values by that name. Each default interval is the
        /// default range split into the default number of divisions; for example, a range of 0 to
        /// 100 with 5 divisions gives 20.
        /// </summary>
        private static Dictionary<string, object> DefaultSettings()
        {
            return new Dictionary<string, object>
            {
                { "LegendPosition", XYChartViewModel.LegendDefaultPosition },
                { "LegendTextColor", XYChartViewModel.LegendTextDefaultColor },
                { "LegendTextSize", XYChartViewModel.LegendTextDefaultSize },
                { "LegendBorderColor", XYChartViewModel.LegendBorderDefaultColor },
                { "LegendBackgroundFill", XYChartViewModel.LegendBackgroundDefaultFill },
                { "BackgroundFill", XYChartViewModel.BackgroundDefaultFill },
                { "BorderFill", XYChartViewModel.BorderDefaultFill },
                { "BorderThickness", XYChartViewModel.BorderDefaultThickness },
                { "GridBorderColor", XYChartViewModel.GridBorderDefaultColor },
                { "GridBorderThickness", XYChartViewModel.GridBorderDefaultThickness },
                { "GridBorderStyle", XYChartViewModel.GridBorderStyleDefault },
                { "GridBackgroundFill", XYChartViewModel.GridBackgroundDefaultFill },
                { "GridLineColor", XYChartViewModel.GridLineDefaultColor },
                { "GridLineThickness", XYChartViewModel.GridLineDefaultThickness },
                { "GridLineStyle", XYChartViewModel.GridLineStyleDefault },
                { "Title", new LocalizedString("X-Y Chart") },
                { "TitleColor", XYChartViewModel.TitleDefaultColor },
                { "TitleSize", XYChartViewModel.TitleDefaultSize },
                { "AxisTitleSize", XYChartViewModel.AxisTitlelDefaultSize },
                { "HorizontalAxisTitle", new LocalizedString(string.Empty) },
                { "HorizontalAxisMin", XYChartViewModel.HorizontalAxisMinDefault },
                { "HorizontalAxisMax", XYChartViewModel.HorizontalAxisMaxDefault },
                { "HorizontalAxisInterval", (XYChartViewModel.HorizontalAxisMaxDefault - XYChartViewModel.HorizontalAxisMinDefault) / XYChartViewModel.HorizontalAxisDivisionsDefault },
                { "HorizontalAxisColor", XYChartViewModel.HorizontalAxisDefaultColor },
                { "HorizontalAxisMarkerLength", XYChartViewModel.HorizontalMarkerDefaultLength },
                { "HorizontalAxisMarkerThickness", XYChartViewModel.HorizontalMarkerDefaultThickness },
                { "HorizontalAxisNumberFormat", XYChartViewModel.HorizontalAxisDefaultNumberFormat },
                { "HorizontalAxisTextSize", XYChartViewModel.HorizontalTextDefaultSize },
                { "ShowHorizontalAxisLine", XYChartViewModel.HorizontalLineDefault },
                { "VerticalAxisTitle", new LocalizedString(string.Empty) },
                { "VerticalAxisMin", XYChartViewModel.VerticalAxisMinDefault },
                { "VerticalAxisMax", XYChartViewModel.VerticalAxisMaxDefault },
                { "VerticalAxisInterval", (XYChartViewModel.VerticalAxisMaxDefault - XYChartViewModel.VerticalAxisMinDefault) / XYChartViewModel.VerticalAxisDivisionsDefault },
                { "VerticalAxisColor", XYChartViewModel.VerticalAxisDefaultColor },
                { "VerticalAxisMarkerLength", XYChartViewModel.VerticalMarkerDefaultLength },
                { "VerticalAxisMarkerThickness", XYChartViewModel.VerticalMarkerDefaultThickness },
                { "VerticalAxisNumberFormat", XYChartViewModel.VerticalAxisDefaultNumberFormat },
                { "VerticalAxisTextSize", XYChartViewModel.VerticalTextDefaultSize },
                { "ShowVerticalAxisLine", XYChartViewModel.VerticalLineDefault },
            };
        }

        /// <summary>
        /// The Disposed handlers are detached first, so a chart disposed later does not call
        /// RemoveBindings for an entry that is already gone. The entries are cleared after the
        /// loop, because removing them while enumerating the dictionary would throw.
        /// </summary>
        public override void Dispose()
        {
            foreach (KeyValuePair<Control, BindingCollection> pair in _bindings)
            {
                pair.Key.Disposed -= ChartDisposed;
                pair.Value.Dispose();
            }
            _bindings.Clear();
            base.Dispose();
        }

        #region Properties

        public Point Location
        {
            get { return _bounds.Location; }
            set { _bounds.Location = value; SignalPropertyChanged("Location"); }
        }

        public Size Size
        {
            get { return _bounds.Size; }
            set { _bounds.Size = value; SignalPropertyChanged("Size"); }
        }

        /// <summary>
        /// Get&lt;T&gt; unboxes the stored object, so it must be exactly T; for example, an int
        /// stored under a double setting throws InvalidCastException. Every setter notifies even
        /// when the value is unchanged.
        /// </summary>
        public LegendPosition LegendPosition { get { return Get<LegendPosition>("LegendPosition"); } set { Set("LegendPosition", value); } }
        public SerializableColor LegendTextColor { get { return Get<SerializableColor>("LegendTextColor"); } set { Set("LegendTextColor", value); } }
        public double LegendTextSize { get { return Get<double>("LegendTextSize"); } set { Set("LegendTextSize", value); } }
        public SerializableColor LegendBorderColor { get { return Get<SerializableColor>("LegendBorderColor"); } set { Set("LegendBorderColor", value); } }
        public SerializableGradient LegendBackgroundFill { get { return Get<SerializableGradient>("LegendBackgroundFill"); } set { Set("LegendBackgroundFill", value); } }
        public SerializableGradient BackgroundFill { get { return Get<SerializableGradient>("BackgroundFill"); } set { Set("BackgroundFill", value); } }
        public SerializableGradient BorderFill { get { return Get<SerializableGradient>("BorderFill"); } set { Set("BorderFill", value); } }
        public double BorderThickness { get { return Get<double>("BorderThickness"); } set { Set("BorderThickness", value); } }
        public SerializableColor GridBorderColor { get { return Get<SerializableColor>("GridBorderColor"); } set { Set("GridBorderColor", value); } }
        public double GridBorderThickness { get { return Get<double>("GridBorderThickness"); } set { Set("GridBorderThickness", value); } }
        public SerializableLineStyle GridBorderStyle { get { return Get<SerializableLineStyle>("GridBorderStyle"); } set { Set("GridBorderStyle", value); } }
        public SerializableGradient GridBackgroundFill { get { return Get<SerializableGradient>("GridBackgroundFill"); } set { Set("GridBackgroundFill", value); } }
        public SerializableColor GridLineColor { get { return Get<SerializableColor>("GridLineColor"); } set { Set("GridLineColor", value); } }
        public double GridLineThickness { get { return Get<double>("GridLineThickness"); } set { Set("GridLineThickness", value); } }
        public SerializableLineStyle GridLineStyle { get { return Get<SerializableLineStyle>("GridLineStyle"); } set { Set("GridLineStyle", value); } }
        public LocalizedString Title { get { return Get<LocalizedString>("Title"); } set { Set("Title", value); } }
        public SerializableColor TitleColor { get { return Get<SerializableColor>("TitleColor"); } set { Set("TitleColor", value); } }
        public double TitleSize { get { return Get<double>("TitleSize"); } set { Set("TitleSize", value); } }
        public double AxisTitleSize { get { return Get<double>("AxisTitleSize"); } set { Set("AxisTitleSize", value); } }
        public LocalizedString HorizontalAxisTitle { get { return Get<LocalizedString>("HorizontalAxisTitle"); } set { Set("HorizontalAxisTitle", value); } }
        public double HorizontalAxisMin { get { return Get<double>("HorizontalAxisMin"); } set { Set("HorizontalAxisMin", value); } }
        public double HorizontalAxisMax { get { return Get<double>("HorizontalAxisMax"); } set { Set("HorizontalAxisMax", value); } }
        public double HorizontalAxisInterval { get { return Get<double>("HorizontalAxisInterval"); } set { Set("HorizontalAxisInterval", value); } }
        public SerializableColor HorizontalAxisColor { get { return Get<SerializableColor>("HorizontalAxisColor"); } set { Set("HorizontalAxisColor", value); } }
        public double HorizontalAxisMarkerLength { get { return Get<double>("HorizontalAxisMarkerLength"); } set { Set("HorizontalAxisMarkerLength", value); } }
        public double HorizontalAxisMarkerThickness { get { return Get<double>("HorizontalAxisMarkerThickness"); } set { Set("HorizontalAxisMarkerThickness", value); } }
        public NumberFormat HorizontalAxisNumberFormat { get { return Get<NumberFormat>("HorizontalAxisNumberFormat"); } set { Set("HorizontalAxisNumberFormat", value); } }
        public double HorizontalAxisTextSize { get { return Get<double>("HorizontalAxisTextSize"); } set { Set("HorizontalAxisTextSize", value); } }
        public bool ShowHorizontalAxisLine { get { return Get<bool>("ShowHorizontalAxisLine"); } set { Set("ShowHorizontalAxisLine", value); } }
        public LocalizedString VerticalAxisTitle { get { return Get<LocalizedString>("VerticalAxisTitle"); } set { Set("VerticalAxisTitle", value); } }
        public double VerticalAxisMin { get { return Get<double>("VerticalAxisMin"); } set { Set("VerticalAxisMin", value); } }
        public double VerticalAxisMax { get { return Get<double>("VerticalAxisMax"); } set { Set("VerticalAxisMax", value); } }
        public double VerticalAxisInterval { get { return Get<double>("VerticalAxisInterval"); } set { Set("VerticalAxisInterval", value); } }
        public SerializableColor VerticalAxisColor { get { return Get<SerializableColor>("VerticalAxisColor"); } set { Set("VerticalAxisColor", value); } }
        public double VerticalAxisMarkerLength { get { return Get<double>("VerticalAxisMarkerLength"); } set { Set("VerticalAxisMarkerLength", value); } }
        public double VerticalAxisMarkerThickness { get { return Get<double>("VerticalAxisMarkerThickness"); } set { Set("VerticalAxisMarkerThickness", value); } }
        public NumberFormat VerticalAxisNumberFormat { get { return Get<NumberFormat>("VerticalAxisNumberFormat"); } set { Set("VerticalAxisNumberFormat", value); } }
        public double VerticalAxisTextSize { get { return Get<double>("VerticalAxisTextSize"); } set { Set("VerticalAxisTextSize", value); } }
        public bool ShowVerticalAxisLine { get { return Get<bool>("ShowVerticalAxisLine"); } set { Set("ShowVerticalAxisLine", value); } }

        /// <summary>
        /// The data series (a new collection of the same series on each read).
        /// </summary>
        public ObservableCollection<DataSeries> Data
        {
            // Adding to or removing from the returned collection leaves the children unchanged;
            // changes only take effect when a collection is assigned back.
            get { return new ObservableCollection<DataSeries>(Children.OfType<DataSeries>()); }
            set
            {
                // The new list is materialized first, so the value may be a collection this getter
                // built earlier. A null value throws here.
                List<DataSeries> kept = value.ToList();
                // ToList snapshots the series to remove before any removal, so Children is not
                // changed while the query is still reading it.
                foreach (DataSeries dataSeries in Children.OfType<DataSeries>().Where(series => !kept.Contains(series)).ToList())
                {
                    RemoveChild(dataSeries);
                }
                // AddChild is called for every kept series, including series that were already
                // children.
                foreach (DataSeries dataSeries in kept)
                {
                    AddChild(dataSeries);
                }
                SignalPropertyChanged("Data");
            }
        }

        #endregion

        /// <summary>
        /// Throws KeyNotFoundException for a name that is not in DefaultSettings.
        /// </summary>
        private T Get<T>(string name)
        {
            return (T)_settings[name];
        }

        private void Set(string name, object value)
        {
            _settings[name] = value;
            SignalPropertyChanged(name);
        }

        /// <summary>
        /// Bound listeners hear the change first, and the node's change signal follows.
        /// </summary>
        private void SignalPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            NotifyChanged();
        }

        #region IControlDescriptor

        /// <summary>
        /// The copy is unbound: no chart edits reach it until a chart is created from it in design
        /// mode.
        /// </summary>
        public IControlDescriptor DeepCopy()
        {
            return new XYChartViewDescriptor(this);
        }

        /// <summary>
        /// When the control is bound to this descriptor, its bindings move to the copy. From then
        /// on the control's edits change the copy, and this descriptor no longer receives them. For
        /// a control that is not bound, this is a plain DeepCopy.
        /// </summary>
        public IControlDescriptor DeepCopy(Control control)
        {
            var copy = new XYChartViewDescriptor(this);
            if (_bindings.ContainsKey(control))
            {
                RemoveBindings(control);
                copy.AddBindings(control);
            }
            return copy;
        }

        /// <summary>
        /// The chart is a Windows Forms control hosting the WPF view, whose data context is the
        /// chart itself.
        /// </summary>
        public Control CreateControl(bool isInDesignMode, IServiceProvider serviceProvider)
        {
            // Tag lets code holding the chart find the descriptor that built it.
            var chart = new XYChartViewModel { Tag = this, Bounds = _bounds };
            foreach (KeyValuePair<string, object> setting in _settings)
            {
                // The lookup is by key. A key with no matching public property makes GetProperty
                // return null and the call throw, and a value of the wrong type makes SetValue
                // throw. Reference values are shared with this descriptor, not copied.
                typeof(XYChartViewModel).GetProperty(setting.Key).SetValue(chart, setting.Value, null);
            }
            // The chart receives a fresh collection that holds the same series objects as the
            // children.
            chart.Data = Data;
            chart.ServiceProvider = serviceProvider;
            chart.Child = new XYChartView { DataContext = chart };
            // Bindings exist only in design mode, so at run time chart changes never reach this
            // descriptor.
            if (isInDesignMode)
            {
                AddBindings(chart);
            }
            return chart;
        }

        /// <summary>
        /// The bound names are Location, Size and Data plus every setting key. Dictionary.Add
        /// throws if the same chart is bound twice.
        /// </summary>
        private void AddBindings(Control chart)
        {
            chart.Disposed += ChartDisposed;
            _bindings.Add(chart, new BindingCollection(this, chart, new[] { "Location", "Size", "Data" }.Concat(_settings.Keys).ToArray()));
        }

        /// <summary>
        /// The chart must have an entry in _bindings, or the lookup throws. The handler is detached
        /// before the entry is disposed and removed, so the entry is dropped only once.
        /// </summary>
        private void RemoveBindings(Control chart)
        {
            chart.Disposed -= ChartDisposed;
            _bindings[chart].Dispose();
            _bindings.Remove(chart);
        }

        /// <summary>
        /// Dropping the entry when the chart is disposed keeps the descriptor from holding dead
        /// controls.
        /// </summary>
        private void ChartDisposed(object sender, EventArgs e)
        {
            RemoveBindings((Control)sender);
        }

        #endregion
    }
}
