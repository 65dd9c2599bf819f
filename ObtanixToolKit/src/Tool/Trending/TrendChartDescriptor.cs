/*
 * Describes a trend chart in a document graph: it keeps the chart's bounds, time window, legend
 * height and plotting style, and owns a data log whose parameter value logs back the Plot nodes
 * held as its children. CreateControl registers that data log with a data log provider, builds a
 * TrendChart control from the current settings and ties the control to this descriptor through a
 * BindingCollection stored per control. Property setters raise PropertyChanged and then call
 * NotifyChanged. Bindings are dropped when the control is disposed, when the descriptor is
 * disposed, or when DeepCopy(Control) moves them to a copy.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Search;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Obtanix.ToolKit.Tool.Trending
{
    [Serializable]
    class TrendChartDescriptor : Node, IControlDescriptor, ISearchable, INotifyPropertyChanged, ITrendChartDescriptor
    {
        /// <summary>
        /// Default bounds of 625 by 479 at the origin, used until set or deserialized.
        /// </summary>
        private Rectangle _bounds = new Rectangle(0, 0, 625, 479);
        /// <summary>
        /// Default 20 second window; _zoomTimeSpan starts equal to it and is reset to it whenever
        /// TimeSpan is set.
        /// </summary>
        private TimeSpan _timeSpan = new TimeSpan(0, 0, 20);
        private TimeSpan _zoomTimeSpan = new TimeSpan(0, 0, 20);
        private int _legendHeight = 107;
        private PlottingStyle _plottingStyle = PlottingStyle.StripChart;
        /// <summary>
        /// Maps each bound TrendChart to the bindings linking it to this descriptor; entries are
        /// removed by RemoveBindings or cleared by Dispose.
        /// </summary>
        private readonly Dictionary<Control, BindingCollection> _bindings = new Dictionary<Control, BindingCollection>();
        /// <summary>
        /// Holds one ParameterValueLog per plot; it is registered with the provider in
        /// CreateControl and removed from it in RemoveParent when the node is not shared.
        /// </summary>
        private DataLogging.DataLog _dataLog;
        /// <summary>
        /// May stay null until SetDataLogProvider is called or CreateControl fetches it from the
        /// service provider.
        /// </summary>
        private DataLogging.DataLogProvider _dataLogProvider;

        /// <summary>
        /// A copy constructor.
        /// </summary>
        private TrendChartDescriptor(TrendChartDescriptor other)
        {
            // Rectangle and TimeSpan are structs, so these assignments copy the values.
            this._bounds = other._bounds;
            this._timeSpan = other._timeSpan;
            this._zoomTimeSpan = other._zoomTimeSpan;

            // The copy gets its own DataLog instead of sharing the source's, and the provider is
            // not copied, so CreateControl looks it up again for the copy.
            this._dataLog = new DataLogging.DataLog();
            this._dataLog.SampleRate = other.SampleRate;
            this._legendHeight = other._legendHeight;
            this._plottingStyle = other._plottingStyle;

            DataLogging.ParameterValueLog log;
            foreach(Plot plot in other.Plots)
            {
                // Each plot is rebuilt against a new log carrying the same name, label, units,
                // descriptor and enumeration, so the copy records samples separately from the
                // source.
                log = this._dataLog.AddParameterValueLog(plot.ToolParameterName, plot.Label, plot.Units, plot.ParameterDescriptor, plot.Enumeration);
                this.AddChild(new Plot(plot, log));
            }
        }

        /// <summary>
        /// Starts the chart with a single red plot for the given parameter, ending at
        /// DateTime.MaxValue and spanning the default 20 second window.
        /// </summary>
        public TrendChartDescriptor(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor, DataLogging.DataLogProvider dataLogProvider, IDescriptorProvider descriptorProvider)
        {
            this._dataLogProvider = dataLogProvider;

            this._dataLog = new DataLogging.DataLog();
            LocalizedEnumeration currentEnumeration = this.GetLocalizedEnumeration(toolParameterName, parameterDescriptor, descriptorProvider);
            DataLogging.ParameterValueLog log = this._dataLog.AddParameterValueLog(toolParameterName, parameterDescriptor, currentEnumeration);
            Plot plot = new Plot(new SerializableColor(Color.Red), log, DateTime.MaxValue, this._timeSpan);
            this.AddChild(plot);

            // Fixed scaling is applied only when both bounds exist and both convert to float;
            // otherwise the plot keeps its default scaling.
            if (parameterDescriptor.Minimum == null || parameterDescriptor.Maximum == null)
                return;

            float low;
            float high;

            // Both values are read before any assignment, so a failure converting either bound
            // leaves the plot untouched. For example, Minimum 0 and Maximum 100 give ScaleLow 0,
            // ScaleHigh 100 and AutoScale off.
            try
            {
                low = parameterDescriptor.Minimum.ConstantValue.AsFloat();
                high = parameterDescriptor.Maximum.ConstantValue.AsFloat();
            }
            catch
            {
                return;
            }

            plot.ScaleLow = low;
            plot.ScaleHigh = high;
            plot.AutoScale = false;
        }

        protected TrendChartDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            DocumentSerializationContext docContext = context.Context as DocumentSerializationContext;

            this._bounds = (Rectangle)info.GetValue("Bounds", typeof(Rectangle));
            // Goes through the LegendHeight setter, so SignalPropertyChanged also runs during
            // deserialization.
            this.LegendHeight = info.GetInt32("LegendHeight");

            // A null context or document version 35 and above reads the stored data log, time span
            // and style. Older documents stored TimeSpan as float seconds and no data log: a
            // stored 20.0 becomes 00:00:20, and the style becomes Oscilloscope.
            if (docContext == null || docContext.Version >= 35)
            {
                this._dataLog = (DataLogging.DataLog)info.GetValue("_dataLog", typeof(DataLogging.DataLog));
                this._timeSpan = (TimeSpan)info.GetValue("_timeSpan", typeof(TimeSpan));
                this._plottingStyle = (PlottingStyle)info.GetValue("_plottingStyle", typeof(PlottingStyle));
            }
            else
            {
                this._dataLog = new DataLogging.DataLog();
                this._timeSpan = TimeSpan.FromSeconds(info.GetSingle("TimeSpan"));
                this._plottingStyle = PlottingStyle.Oscilloscope;
                // The new log starts empty and is filled from the plots' own logs when the context
                // raises DeserializationFinished.
                docContext.DeserializationFinished += new Action<DocumentSerializationContext>(DeserializationFinished);
            }

            // The zoom window is not serialized and always starts equal to the loaded time span.
            this._zoomTimeSpan = this._timeSpan;
        }

        void DeserializationFinished(DocumentSerializationContext obj)
        {
            // Adds each plot's existing log to the rebuilt data log.
            foreach (Plot plot in Plots)
            {
                this._dataLog.Add(plot.ParameterValueLog);
            }
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Bounds", this._bounds);
            // Writes the time span under "_timeSpan", the key the version 35 and above branch
            // reads; ZoomTimeSpan is not saved.
            info.AddValue("_timeSpan", this._timeSpan);
            info.AddValue("LegendHeight", this.LegendHeight);
            info.AddValue("_dataLog", this._dataLog);
            info.AddValue("_plottingStyle", this._plottingStyle);
        }

        public override void Dispose()
        {
            // The Disposed handler is detached first, because after the Clear below, a later
            // control disposal would reach RemoveBindings and its indexer would throw for the
            // missing key.
            foreach (KeyValuePair<Control, BindingCollection> binding in _bindings)
            {
                binding.Key.Disposed -= TrendChart_Disposed;
                binding.Value.Dispose();
            }
            _bindings.Clear();
            base.Dispose();
        }

        public TimeSpan TimeSpan
        {
            get { return this._timeSpan; }
            set
            {
                _timeSpan = value;
                // Changing the time span discards any zoom window.
                _zoomTimeSpan = _timeSpan;
                this.SignalPropertyChanged("TimeSpan");
            }
        }

        public Point Location
        {
            get { return this._bounds.Location; }
            set
            {
                _bounds.Location = value;
                this.SignalPropertyChanged("Location");
            }
        }

        public Size Size
        {
            get { return this._bounds.Size; }
            set
            {
                _bounds.Size = value;
                this.SignalPropertyChanged("Size");
            }
        }

        public PlotCollection Plots
        {
            get
            {
                // Builds a new collection on every call; the foreach casts each child to Plot.
                PlotCollection plots = new PlotCollection();
                foreach (Plot plot in this.Children)
                {
                    plots.Add(plot);
                }
                return plots;
            }
            // Brings the children in line with the given collection: missing plots are added, then
            // plots not in it are removed. For example, children {A,B} with value {B,C} gives
            // {B,C}.
            set
            {
                foreach (Plot plot in value)
                {
                    if (!this.Children.Contains(plot))
                    {
                        AddChild(plot);
                    }
                }

                // Iterates a snapshot because RemoveChild changes Children.
                List<Node> children = new List<Node>(this.Children);
                foreach (Plot plot in children)
                {
                    if (!value.Contains(plot))
                    {
                        this.RemoveChild(plot);
                    }

                }
                this.SignalPropertyChanged("Plots");
            }
        }

        /// <summary>
        /// Stored in the data log, not in this descriptor, so it is serialized as part of _dataLog.
        /// </summary>
        public int SampleRate
        {
            get { return this._dataLog.SampleRate; }
            set
            {
                _dataLog.SampleRate = value;
                this.SignalPropertyChanged("SampleRate");
            }
        }

        public int LegendHeight
        {
            get { return this._legendHeight; }
            set
            {
                _legendHeight = value;
                this.SignalPropertyChanged("LegendHeight");
            }
        }

        public PlottingStyle PlottingStyle
        {
            get { return this._plottingStyle; }
            set
            {
                _plottingStyle = value;
                this.SignalPropertyChanged("PlottingStyle");
            }
        }

        /// <summary>
        /// Raises no change notification; only runtime controls bind it.
        /// </summary>
        public TimeSpan ZoomTimeSpan
        {
            get { return _zoomTimeSpan; }
            set { _zoomTimeSpan = value; }
        }

        /// <summary>
        /// For an expression parameter, uses the descriptor of the expression's parameter on the
        /// same device when the provider knows it; otherwise it uses the parameter's own
        /// descriptor.
        /// </summary>
        private LocalizedEnumeration GetLocalizedEnumeration(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor, IDescriptorProvider descriptorProvider)
        {
            LocalizedEnumeration enumeration = LocalizedEnumeration.NullLocalizedEnumeration;
            ParameterDescriptor trendDescriptor = paramDescriptor;
            ExpressionDescriptor expression = paramDescriptor.ExpressionDescriptor;
            if (expression != null)
            {
                ToolParameterName expName = new ToolParameterName(toolParameterName.DeviceName, expression.ParameterName);
                ParameterDescriptor expressionParameter = descriptorProvider.ParameterDescriptor(expName);
                if (expressionParameter != null)
                {
                    trendDescriptor = expressionParameter;
                }
            }
            return LocalizedEnumeration.Get(enumeration, trendDescriptor);
        }
        
        public void SetDataLogProvider(DataLogging.DataLogProvider dataLogProvider)
        {
            this._dataLogProvider = dataLogProvider;
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged first and then calls NotifyChanged, whether or not anyone is
        /// subscribed.
        /// </summary>
        private void SignalPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
            this.NotifyChanged();
        }

        #endregion

        #region IControlDescriptor Members

        public IControlDescriptor DeepCopy()
        {
            return new TrendChartDescriptor(this);
        }

        /// <summary>
        /// When this descriptor holds bindings for the control, they are moved to the copy with the
        /// design-mode property set, so the control then follows the copy.
        /// </summary>
        public IControlDescriptor DeepCopy(Control control)
        {
            TrendChartDescriptor tc = new TrendChartDescriptor(this);

            if (_bindings.ContainsKey(control))
            {
                TrendChart trendChart = control as TrendChart;
                RemoveBindings(trendChart);
                tc.AddBindings(trendChart, true);
            }

            return tc;
        }

        public Control CreateControl(bool isInDesignMode, IServiceProvider serviceProvider)
        {
            // A provider set by the constructor or SetDataLogProvider takes precedence over the
            // service lookup.
            if (_dataLogProvider == null)
            {
                _dataLogProvider = (DataLogging.DataLogProvider)serviceProvider.GetService(typeof(DataLogging.DataLogProvider));
            }

            _dataLogProvider.AddAndActivateDataLog(_dataLog);

            // Receives a fresh Plots snapshot. Tag is set to this descriptor, so code holding the
            // control can reach it.
            TrendChart trendChart = new TrendChart(_dataLog, _bounds, _zoomTimeSpan, _legendHeight, _plottingStyle, Plots);
            trendChart.Tag = this;
            AddBindings(trendChart, isInDesignMode);
            return trendChart;
        }

        /// <summary>
        /// Dictionary.Add throws if the control is already bound, so each control can be bound only
        /// once.
        /// </summary>
        private void AddBindings(TrendChart trendChart, bool isInDesignMode)
        {
            trendChart.Disposed += TrendChart_Disposed;

            // Design-time controls bind Location and Size; runtime controls bind ZoomTimeSpan
            // instead. The other properties are bound in both cases.
            if (isInDesignMode)
            {
                _bindings.Add(trendChart, new BindingCollection(this, trendChart, 
                    new string[] { "Location", "Size", "TimeSpan", "SampleRate", "Plots", "LegendHeight", "PlottingStyle" }));
            }
            else
            {
                _bindings.Add(trendChart, new BindingCollection(this, trendChart,
                    new string[] { "ZoomTimeSpan", "TimeSpan", "SampleRate", "Plots", "LegendHeight", "PlottingStyle" }));
            }
        }

        private void RemoveBindings(TrendChart trendChart)
        {
            trendChart.Disposed -= TrendChart_Disposed;
            // The indexer throws KeyNotFoundException when the control has no bindings here.
            _bindings[trendChart].Dispose();
            _bindings.Remove(trendChart);
        }

        void TrendChart_Disposed(object sender, EventArgs e)
        {
            // Removes the bindings automatically once the control is disposed.
            RemoveBindings(sender as TrendChart);
        }

        protected override void RemoveParent(Node parent)
        {
            // Ignores parents this node is not attached to.
            if (!this.Parents.Contains(parent))
                return;

            // When IsShared is false, the data log is unregistered from the provider before the
            // node is detached.
            if (!IsShared)
            {
                this._dataLogProvider.RemoveDataLog(this._dataLog);
            }
            base.RemoveParent(parent);
        }
        #endregion

        #region IGraphNodeSpecifier Members

        public override void Specify(IGraphRenderer formatter)
        {
            // Passes the chart-level settings to the renderer; the plots are not passed here.
            formatter.RenderTrendChart(this.SampleRate, this.TimeSpan, LegendHeight, Location, Size, IsShared);
        }

        #endregion

        #region ISearchable Members

        public List<SearchResultItem> SearchText(string searchExpression, System.Text.RegularExpressions.RegexOptions options, ISearchableParameterDocument parameterDocument)
        {
            List<SearchResultItem> searchResults = new List<SearchResultItem>();
            // Matches each plot's label and units against the regular expression, adding one
            // result per matching text; Regex.IsMatch throws ArgumentException for an invalid
            // pattern.
            foreach (Plot plot in Children)
            {
                AddToSearchResults(plot.Label, searchExpression, options, searchResults);
                AddToSearchResults(plot.Units, searchExpression, options, searchResults);
            }
            return searchResults;
        }

        private void AddToSearchResults(LocalizedString localizableText, string searchExpression, System.Text.RegularExpressions.RegexOptions options, List<SearchResultItem> searchResults)
        {
            // Null texts are skipped, and a match is recorded with its displayed text and the flag
            // false.
            if ((localizableText != null) && System.Text.RegularExpressions.Regex.IsMatch(localizableText.ToString(), searchExpression, options))
            {
                searchResults.Add(new SearchResultItem(false, localizableText.ToString()));
            }
        }

        #endregion
    }
}
