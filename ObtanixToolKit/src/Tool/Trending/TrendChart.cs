namespace Obtanix.ToolKit.Tool.Trending
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Design;
    using System.Windows.Forms;

    using DataAccess;
    using DataLogging;
    using Localize;
    using Sid.Descriptors;

    /// <summary>
    /// Strip chart of the plots of a data log, with a legend of their current values and a track
    /// bar to scroll back through what was logged. TimeSpan is how far back the log keeps its
    /// samples in memory; ZoomTimeSpan is the width of the view. Start logs (to the data log's
    /// file when it has one), Stop stops; Export writes the samples in view as an HTML table.
    /// </summary>
    [Designer(typeof(OldTrendChartDesigner))]
    public class TrendChart : UserControl, ITrendChart
    {
        private const int DisplayRateMin = 50;
        private const int DisplayRateMax = 1000;
        private const int MinimumWidth = 400;
        private const int MinimumHeight = 240;

        private readonly DataLog _dataLog;
        private readonly Timer _updateTimer = new Timer();
        private PlotView _plotView;
        private Legend _legend;
        private HistoricalTrackBar _trackBar;
        private Panel _buttonPanel;
        private Button _startStopButton;
        private Button _exportButton;
        private Button _zoomInButton;
        private Button _zoomOutButton;
        private Label _fileNameLabel;
        private TextBox _fileNameTextBox;
        private Splitter _splitter;
        private ContextMenu _legendContextMenu;
        private MenuItem _removeMenuItem;
        private TimeSpan _timeSpan;
        private Action<bool> _trendingEnabledChanged;

        public event EventHandler ZoomTimeSpanChanged;

        public event EventHandler TimeSpanChanged;

        public event EventHandler SampleRateChanged;

        public event EventHandler PlotsChanged;

        public event EventHandler LegendHeightChanged;

        public event EventHandler PlottingStyleChanged;

        /// <summary>
        /// The bool gives the new state; a new handler is called at once with the current one.
        /// </summary>
        public event Action<bool> TrendingEnabledChanged
        {
            add
            {
                // A handler already subscribed is neither added twice nor called again.
                if (_trendingEnabledChanged != null && 0 <= Array.IndexOf(_trendingEnabledChanged.GetInvocationList(), value))
                {
                    return;
                }
                _trendingEnabledChanged += value;
                value(TrendingEnabled);
            }
            remove { _trendingEnabledChanged -= value; }
        }

        public TrendChart(DataLog dataLog, Rectangle bounds, TimeSpan zoomTimeSpan, int legendHeight, PlottingStyle plottingStyle, PlotCollection plots)
        {
            InitializeComponent();
            _dataLog = dataLog;
            // The chart starts with its kept time equal to the view width.
            _timeSpan = zoomTimeSpan;
            Bounds = bounds;
            _legend.Height = legendHeight;
            _plotView.PlottingStyle = plottingStyle;
            _plotView.TimeSpan = zoomTimeSpan;
            _plotView.SetDataLog(dataLog);
            _dataLog.MinimumTimeSpan = zoomTimeSpan;
            _fileNameTextBox.Text = dataLog.FileName ?? string.Empty;
            // Hooked before the plots are shown so their changes update buttons and legend.
            foreach (Plot plot in plots)
            {
                plot.PlotChanged += PlotChanged;
            }
            _plotView.Plots = plots;
            _legend.SetPlots(_plotView.Plots);
            _plotView.PlotListChanged += PlotCollectionChanged;
            _dataLog.ConnectionStatusChanged += ConnectionStatusChanged;
            _dataLog.LoggingStateChanged += LoggingStateChanged;
            _legend.SelectedPlotChanged += LegendSelectedPlotChanged;
            _legend.SizeChanged += LegendSizeChanged;
            _trackBar.Scroll += TrackBarScroll;
            _updateTimer.Tick += UpdateTimerTicked;
            UpdateDisplayUpdateRate();
            UpdateTrackBar();
            AllowDrop = true;
        }

        protected override void Dispose(bool disposing)
        {
            // The IsDisposed guard keeps a second Dispose from unhooking and disposing again.
            if (disposing && !IsDisposed)
            {
                _updateTimer.Dispose();
                _dataLog.ConnectionStatusChanged -= ConnectionStatusChanged;
                _dataLog.LoggingStateChanged -= LoggingStateChanged;
                _plotView.PlotListChanged -= PlotCollectionChanged;
                foreach (Plot plot in _plotView.Plots)
                {
                    plot.PlotChanged -= PlotChanged;
                    // ScaleChanged is hooked only on the selected plot. Removing it from every
                    // plot covers whichever one that is.
                    plot.ScaleChanged -= SelectedPlotScaleChanged;
                }
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            _plotView = new PlotView();
            _legend = new Legend();
            _trackBar = new HistoricalTrackBar();
            _buttonPanel = new Panel();
            _startStopButton = new Button();
            _exportButton = new Button();
            _zoomInButton = new Button();
            _zoomOutButton = new Button();
            _fileNameLabel = new Label();
            _fileNameTextBox = new TextBox();
            _splitter = new Splitter();
            _legendContextMenu = new ContextMenu();
            _removeMenuItem = new MenuItem();
            SuspendLayout();

            _startStopButton.Enabled = false;
            _startStopButton.Location = new Point(4, 4);
            _startStopButton.Name = "_startStopButton";
            _startStopButton.Size = new Size(75, 23);
            _startStopButton.Text = "Start";
            _startStopButton.Click += StartStopButtonClick;

            _exportButton.Enabled = false;
            _exportButton.Location = new Point(84, 4);
            _exportButton.Name = "_exportButton";
            _exportButton.Size = new Size(75, 23);
            _exportButton.Text = "Export...";
            _exportButton.Click += ExportButtonClick;

            _zoomInButton.Location = new Point(164, 4);
            _zoomInButton.Name = "_zoomInButton";
            _zoomInButton.Size = new Size(23, 23);
            _zoomInButton.Text = "+";
            _zoomInButton.Click += (sender, e) => Zoom(0.5);

            _zoomOutButton.Location = new Point(190, 4);
            _zoomOutButton.Name = "_zoomOutButton";
            _zoomOutButton.Size = new Size(23, 23);
            _zoomOutButton.Text = "-";
            _zoomOutButton.Click += (sender, e) => Zoom(2);

            _fileNameLabel.AutoSize = true;
            _fileNameLabel.Location = new Point(222, 9);
            _fileNameLabel.Name = "_fileNameLabel";
            _fileNameLabel.Text = "Log file:";

            _fileNameTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            _fileNameTextBox.Location = new Point(272, 6);
            _fileNameTextBox.Name = "_fileNameTextBox";
            _fileNameTextBox.Size = new Size(200, 20);
            _fileNameTextBox.Validating += FileNameTextBoxValidating;

            _buttonPanel.Dock = DockStyle.Top;
            _buttonPanel.Height = 31;
            _buttonPanel.Name = "_buttonPanel";
            _buttonPanel.Controls.AddRange(new Control[] { _startStopButton, _exportButton, _zoomInButton, _zoomOutButton, _fileNameLabel, _fileNameTextBox });

            _removeMenuItem.Text = "&Remove Plot";
            _removeMenuItem.Enabled = false;
            _removeMenuItem.Click += RemoveMenuItemClick;
            _legendContextMenu.MenuItems.Add(_removeMenuItem);

            _legend.Dock = DockStyle.Bottom;
            _legend.Name = "_legend";
            _legend.ContextMenu = _legendContextMenu;

            _splitter.Dock = DockStyle.Bottom;
            _splitter.Name = "_splitter";

            _trackBar.Dock = DockStyle.Bottom;
            _trackBar.Name = "_trackBar";
            _trackBar.Enabled = false;

            _plotView.Dock = DockStyle.Fill;
            _plotView.Name = "_plotView";

            Controls.Add(_plotView);
            Controls.Add(_trackBar);
            Controls.Add(_splitter);
            Controls.Add(_legend);
            Controls.Add(_buttonPanel);
            Name = "TrendChart";
            Size = new Size(625, 479);
            ResumeLayout(false);
        }

        #region Properties

        [Editor(typeof(PlotCollectionEditor), typeof(UITypeEditor))]
        [Description("The plots that this trend chart displays")]
        [Category("Data")]
        public PlotCollection Plots
        {
            get { return _plotView.Plots; }
            set
            {
                // Iterates a copy, since RemovePlot changes _plotView.Plots.
                foreach (Plot plot in new System.Collections.Generic.List<Plot>(_plotView.Plots))
                {
                    if (!value.Contains(plot))
                    {
                        RemovePlot(plot);
                    }
                }
                var added = new PlotCollection();
                foreach (Plot plot in value)
                {
                    if (!_plotView.Plots.Contains(plot))
                    {
                        // Only plots new to the chart are hooked, so a kept plot is not subscribed
                        // twice.
                        plot.PlotChanged += PlotChanged;
                        added.Add(plot);
                    }
                }
                _plotView.Plots = added;
                SetComponentEnabled();
                PlotsChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// How far back the log keeps samples in memory; setting it also sets the view's width.
        /// </summary>
        [Category("Data")]
        [TypeConverter(typeof(TimeSpanConverter))]
        [Description("The amount of time the chart keeps.  Enter a time in the form <days>.<hours>:<minutes>:<seconds>.")]
        public TimeSpan TimeSpan
        {
            get { return _timeSpan; }
            set
            {
                PlotView.AssertIsValidTimeSpan(value);
                _timeSpan = value;
                _dataLog.MinimumTimeSpan = value;
                TimeSpanChanged?.Invoke(this, EventArgs.Empty);
                // The view is reset to the full new span, so any zoom is lost. TimeSpanChanged
                // fires before ZoomTimeSpanChanged.
                ZoomTimeSpan = value;
            }
        }

        /// <summary>
        /// The width of the view, at most TimeSpan.
        /// </summary>
        [Browsable(false)]
        public TimeSpan ZoomTimeSpan
        {
            get { return _plotView.TimeSpan; }
            set
            {
                PlotView.AssertIsValidTimeSpan(value);
                _plotView.TimeSpan = value;
                // The refresh interval and the track bar both depend on the view width.
                UpdateDisplayUpdateRate();
                UpdateTrackBar();
                ZoomTimeSpanChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        [DefaultValue(DataLog.DefaultSampleRate)]
        [Category("Data")]
        [Description("The time, in milliseconds, between data samples")]
        public int SampleRate
        {
            get { return _dataLog.SampleRate; }
            set
            {
                PlotView.AssertIsValidSampleRate(value);
                _dataLog.SampleRate = value;
                SampleRateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        [Category("Layout")]
        [Description("The height of the legend under the chart.")]
        public int LegendHeight
        {
            get { return _legend.Height; }
            set { _legend.Height = value; }
        }

        [Category("Appearance")]
        [Description("Whether new values sweep across the chart (oscilloscope) or the chart scrolls (strip chart).")]
        public PlottingStyle PlottingStyle
        {
            get { return _plotView.PlottingStyle; }
            set
            {
                _plotView.PlottingStyle = value;
                _plotView.Invalidate();
                PlottingStyleChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The .wlog file the chart logs to (in the data log folder); empty logs in memory.
        /// </summary>
        [Category("Data")]
        [Description("The file, in the data log folder, that the values are logged to. Leave empty to keep them in memory only.")]
        public string DataLogFileName
        {
            get { return _dataLog.FileName ?? string.Empty; }
            set
            {
                _dataLog.FileName = value ?? string.Empty;
                _fileNameTextBox.Text = DataLogFileName;
                // Another file means other logged data, so the view and track bar are refreshed.
                _plotView.DataLogDataChanged();
                UpdateTrackBar();
            }
        }

        [Browsable(false)]
        public bool TrendingEnabled
        {
            get { return _dataLog.LoggingEnabled; }
            set
            {
                // Only a stopped-to-started change unfreezes and clears the view. Setting true
                // while running keeps what is drawn.
                if (value && !TrendingEnabled)
                {
                    _plotView.Frozen = false;
                    _plotView.Clear();
                }
                _dataLog.LoggingEnabled = value;
                // The display is refreshed only while logging.
                _updateTimer.Enabled = value;
                _startStopButton.Text = value ? "Stop" : "Start";
                SetComponentEnabled();
                UpdateTrackBar();
                _trendingEnabledChanged?.Invoke(value);
            }
        }

        #endregion

        #region Plots

        public void Add(ToolParameterName toolParameterName, ParameterDescriptor descriptor, LocalizedEnumeration enumeration)
        {
            Add(toolParameterName, descriptor, ApplicationProperties.Singleton.DefaultParameterIdentifier(toolParameterName), new LocalizedString(descriptor.Units), enumeration);
        }

        /// <summary>
        /// Adds a plot of the parameter (none when it is plotted already or 16 are); a parameter
        /// with constant limits is scaled to them.
        /// </summary>
        public Plot Add(ToolParameterName toolParameterName, ParameterDescriptor descriptor, LocalizedString label, LocalizedString units, LocalizedEnumeration enumeration)
        {
            Plot plot = _plotView.AddPlot(toolParameterName, label, units, descriptor, enumeration);
            if (plot == null)
            {
                return null;
            }
            plot.PlotChanged += PlotChanged;
            // Both limits are read before either is set. If either is not a constant or does not
            // convert, the exception is ignored and the plot keeps its autoscale.
            if (descriptor.Minimum != null && descriptor.Maximum != null)
            {
                try
                {
                    float low = descriptor.Minimum.ConstantValue.AsFloat();
                    float high = descriptor.Maximum.ConstantValue.AsFloat();
                    plot.ScaleLow = low;
                    plot.ScaleHigh = high;
                    plot.AutoScale = false;
                }
                catch
                {
                }
            }
            SetComponentEnabled();
            PlotsChanged?.Invoke(this, EventArgs.Empty);
            return plot;
        }

        private void RemovePlot(Plot plot)
        {
            plot.PlotChanged -= PlotChanged;
            plot.ScaleChanged -= SelectedPlotScaleChanged;
            _plotView.RemovePlot(plot);
        }

        private void PlotCollectionChanged(object sender, PlotListChangedEventArgs e)
        {
            // Only deletions are handled here; Add raises PlotsChanged itself.
            if (e.ListChangedType == ListChangedType.ItemDeleted)
            {
                SetComponentEnabled();
                PlotsChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private void PlotChanged(Plot plot)
        {
            SetComponentEnabled();
            _legend.UpdateDynamicDisplay();
        }

        #endregion

        #region Display

        private void ConnectionStatusChanged(bool connected)
        {
            // Losing the device stops logging.
            if (!connected && TrendingEnabled)
            {
                TrendingEnabled = false;
            }
            SetComponentEnabled();
        }

        private void LoggingStateChanged(DataLog.LoggingState state)
        {
            // On a logging error only the timer and button text are reset; TrendingEnabled is not
            // set here.
            if (state == DataLog.LoggingState.Error && _updateTimer.Enabled)
            {
                _updateTimer.Enabled = false;
                _startStopButton.Text = "Start";
            }
            SetComponentEnabled();
        }

        /// <summary>
        /// Start needs a device and a plot that logs; export and the file name wait while logging.
        /// </summary>
        private void SetComponentEnabled()
        {
            bool logging = TrendingEnabled;
            // Stop stays enabled while logging, even with no device or no enabled plot.
            _startStopButton.Enabled = logging || (_dataLog.ConnectedToDevice && _plotView.Plots.AnyPlotsEnabled);
            _exportButton.Enabled = !logging && _dataLog.ExportAllowed;
            _fileNameTextBox.Enabled = !logging;
            _legend.Enabled = _dataLog.ConnectedToDevice || _dataLog.HasData;
        }

        /// <summary>
        /// While stopped, the track bar scrolls from the first to the last value logged.
        /// </summary>
        private void UpdateTrackBar()
        {
            // Scrolling needs a stopped log holding more than one view width. The value is the
            // latest time in view. Example: 10 min logged with a 1 min view gives a range from
            // start + 1 min to the last update.
            bool scrollable = !TrendingEnabled && _dataLog.HasData && _dataLog.CurrentTimeSpan > ZoomTimeSpan;
            _trackBar.Enabled = scrollable;
            if (!scrollable)
            {
                return;
            }
            _trackBar.Minimum = _dataLog.OriginalStartTime + ZoomTimeSpan;
            _trackBar.Maximum = _dataLog.LastUpdateTime;
            _trackBar.LargeChange = ZoomTimeSpan;
            // Example: a 60 s view scrolls 60 s per page and 6 s per step.
            _trackBar.SmallChange = TimeSpan.FromTicks(ZoomTimeSpan.Ticks / 10);
            // Clamped so the value never passes Maximum.
            _trackBar.Value = _plotView.LatestTimeInView > _dataLog.LastUpdateTime ? _dataLog.LastUpdateTime : _plotView.LatestTimeInView;
        }

        private void TrackBarScroll(object sender, TrackBarScrollEventArgs e)
        {
            if (!TrendingEnabled)
            {
                _plotView.ScrollTo(e.NewValue);
            }
        }

        private void Zoom(double factor)
        {
            // A factor of 0.5 halves the view and 2 doubles it. The result is clamped to
            // [TimeSpanMin, TimeSpan]. Example: an 8 min view of a 10 min span, zoomed out, gives
            // 16 min, clamped to 10 min.
            TimeSpan zoom = TimeSpan.FromTicks((long)(ZoomTimeSpan.Ticks * factor));
            if (zoom < PlotView.TimeSpanMin)
            {
                zoom = PlotView.TimeSpanMin;
            }
            if (zoom > _timeSpan)
            {
                zoom = _timeSpan;
            }
            ZoomTimeSpan = zoom;
        }

        private void UpdateDisplayUpdateRate()
        {
            // About 100 refreshes per view width, kept within 50–1000 ms. Examples: 1 min gives
            // 600 ms, 2 s gives 20 ms raised to 50, and 10 min gives 6000 ms cut to 1000.
            _updateTimer.Interval = Math.Min(Math.Max((int)(ZoomTimeSpan.TotalMilliseconds / 100), DisplayRateMin), DisplayRateMax);
        }

        private void UpdateTimerTicked(object sender, EventArgs e)
        {
            _plotView.UpdateDynamicDisplay();
            _legend.UpdateDynamicDisplay();
        }

        private void LegendSelectedPlotChanged(object sender, EventArgs e)
        {
            // Unhooks the previously selected plot so only the current one updates the legend.
            foreach (Plot plot in _plotView.Plots)
            {
                plot.ScaleChanged -= SelectedPlotScaleChanged;
            }
            Plot selected = _legend.SelectedPlot;
            _removeMenuItem.Enabled = selected != null;
            if (selected != null)
            {
                selected.ScaleChanged += SelectedPlotScaleChanged;
            }
        }

        private void SelectedPlotScaleChanged(object sender, EventArgs e)
        {
            _legend.UpdateDynamicDisplay();
        }

        private void LegendSizeChanged(object sender, EventArgs e)
        {
            LegendHeightChanged?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            // The minimum size is enforced only on Bounds changes. Both changes are made inside
            // Suspend/ResumeLayout and laid out once.
            if (levent.AffectedProperty != null && levent.AffectedProperty.Equals("Bounds"))
            {
                SuspendLayout();
                Width = Math.Max(Width, MinimumWidth);
                Height = Math.Max(Height, MinimumHeight);
                ResumeLayout(true);
            }
            base.OnLayout(levent);
        }

        #endregion

        #region Buttons

        private void StartStopButtonClick(object sender, EventArgs e)
        {
            TrendingEnabled = !TrendingEnabled;
        }

        private void ExportButtonClick(object sender, EventArgs e)
        {
            _plotView.Export();
        }

        private void RemoveMenuItemClick(object sender, EventArgs e)
        {
            if (_legend.SelectedPlot != null)
            {
                RemovePlot(_legend.SelectedPlot);
            }
        }

        private void FileNameTextBoxValidating(object sender, CancelEventArgs e)
        {
            // Leaving the box unedited does not reassign the file, which would refresh the view.
            if (_fileNameTextBox.Text == DataLogFileName)
            {
                return;
            }
            try
            {
                DataLogFileName = _fileNameTextBox.Text;
            }
            catch (Exception exception)
            {
                // The validation is not cancelled: the old name is put back and focus may leave.
                MessageBox.Show(this, "The values cannot be logged to this file.\n\n" + exception.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                _fileNameTextBox.Text = DataLogFileName;
            }
        }

        #endregion

        void ITrendChart.Invalidate()
        {
            Invalidate();
        }
    }
}
