/*
 * A Windows Forms control that plots live tool parameters read from a DataLog. It also has a plot
 * list, scale and units labels, and start/stop, properties and export buttons. SetDataLog must be
 * called before SampleRate or the TrendingEnabled setter is used, because they read _dataLog
 * without a null check. Start toggles the data log's LoggingEnabled flag together with a timer
 * whose ticks redraw the plot view, and the timer's interval follows the displayed time span. Plot
 * changes and connection changes both go through SetComponentEnabled, and adding, removing or
 * replacing plots raises PlotsChanged.
 */
namespace Obtanix.ToolKit.Tool.Trending
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Drawing;
    using System.Drawing.Design;
    using System.Windows.Forms;

    using DataAccess;
    using Localize;
    using Sid.Descriptors;

    using DataLogging;

    /// <summary>
    /// Interface to display a trend chart
    /// </summary>
    [Designer(typeof(OldTrendChartDesigner))]
    public class OldTrendChart : UserControl, ITrendService, ITrendChart
    {
        #region Member Variables

        /// <summary>
        /// Holds the plot collection and does the drawing, clearing and export. Plots and TimeSpan
        /// pass straight through to it.
        /// </summary>
        private PlotView _plotView;
        private OrientableLabel _scaleHighLabel;
        private OrientableLabel _scaleLowLabel;
        private OrientableLabel _timeSpanLabel;
        private PlotListBox _plotListBox;
        private Button _startStopButton;
        private Button _propertiesButton;
        private Button _exportButton;
        private OrientableLabel _unitsOrientableLabel;

        /// <summary>
        /// Redraw timer. The TrendingEnabled setter turns it on and off together with logging, and
        /// UpdateDisplayUpdateRate sets its interval.
        /// </summary>
        private readonly Timer _updateTimer = new Timer();
        private ContextMenu _listBoxContextMenu;
        private MenuItem _removeMenuItem;
        private IContainer _components;

        #endregion

        #region Constants

        /// <summary>
        /// Limits, in milliseconds, for the redraw timer interval.
        /// </summary>
        private const int DisplayRateMin = 50;
        private const int DisplayRateMax = 1000;

        #endregion

        #region Member Variables

        /// <summary>
        /// Source of samples, connection status and export permission. It is null until SetDataLog
        /// is called.
        /// </summary>
        private DataLog _dataLog;

        #endregion

        #region Events

        /// <summary>
        /// A handler that is already subscribed is ignored. A new handler is followed at once by a
        /// call carrying the current trending state, so the subscriber starts in sync.
        /// </summary>
        public event Action<bool> TrendingEnabledChanged
        {
            add
            {
                // Array.IndexOf compares with delegate equality, so the same method on the same
                // target counts as a duplicate.
                if (_trendingEnabledChanged != null && 0 <= Array.IndexOf(_trendingEnabledChanged.GetInvocationList(), value))
                {
                    return;
                }
                _trendingEnabledChanged += value;
                // This invokes the whole invocation list, so handlers that were already subscribed
                // also get the current value again.
                _trendingEnabledChanged(TrendingEnabled);
            }
            remove { _trendingEnabledChanged -= value; }
        }

        /// <summary>
        /// Backing delegate for TrendingEnabledChanged. The TrendingEnabled setter invokes it too.
        /// </summary>
        private Action<bool> _trendingEnabledChanged;

        public event EventHandler PlotsChanged;

        public event EventHandler TimeSpanChanged;

        public event EventHandler SampleRateChanged;

        #endregion

        #region Constructors

        internal OldTrendChart()
        {
            InitializeComponent();

            // Gives the list box the plot view's plot collection to display.
            _plotListBox.Items = _plotView.Plots;
            // Only deletions reported by this event are forwarded as PlotsChanged.
            _plotView.PlotListChanged += PlotCollectionChanged;
            _plotView.PlottingStyle = PlottingStyle.Oscilloscope;
            AllowDrop = true;

            // Sets the label and the timer interval from the plot view's initial time span.
            RefreshTimeSpanLabel();
            UpdateDisplayUpdateRate();

            // The timer stays off until trending is started.
            _updateTimer.Enabled = false;
            _updateTimer.Tick += UpdateTimerTicked;
        }

        #endregion

        #region Cleanup

        protected override void Dispose(bool disposing)
        {
            // Cleanup is skipped once the control is disposed, but base.Dispose is still called.
            if (!IsDisposed)
            {
                if (disposing)
                {
                    if (_components != null)
                    {
                        _components.Dispose();
                    }

                    if (_dataLog != null)
                    {
                        // Undoes the subscription made in SetDataLog.
                        _dataLog.ConnectionStatusChanged -= ConnectionStatusChanged;
                    }

                    // remove plot events
                    foreach (var plot in _plotView.Plots)
                    {
                        // Detaches the handlers that InitializePlot attached.
                        plot.PlotChanged -= PlotChanged;
                    }

                    // The timer is stopped and unhooked before the plot view is disposed below, so
                    // no tick calls into the disposed view.
                    _updateTimer.Stop();
                    _updateTimer.Tick -= UpdateTimerTicked;
                    _updateTimer.Dispose();

                    _plotView.PlotListChanged -= PlotCollectionChanged;
                    _plotView.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1506", Justification = "Method is auto-generated.")]
        private void InitializeComponent()
        {
            _listBoxContextMenu = new ContextMenu();
            _removeMenuItem = new MenuItem();
            _startStopButton = new Button();
            _propertiesButton = new Button();
            _exportButton = new Button();
            _unitsOrientableLabel = new OrientableLabel();
            _plotListBox = new PlotListBox();
            _timeSpanLabel = new OrientableLabel();
            _scaleLowLabel = new OrientableLabel();
            _scaleHighLabel = new OrientableLabel();
            _plotView = new PlotView();
            SuspendLayout();

            _listBoxContextMenu.MenuItems.AddRange(new[] { _removeMenuItem });

            _removeMenuItem.Enabled = false;
            _removeMenuItem.Index = 0;
            _removeMenuItem.Text = "&Remove Plot";
            _removeMenuItem.Click += _removeMenuItem_Click;

            _startStopButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            _startStopButton.Enabled = false;
            _startStopButton.Location = new Point(544, 264);
            _startStopButton.Name = "_startStopButton";
            _startStopButton.Size = new Size(75, 23);
            _startStopButton.TabIndex = 5;
            _startStopButton.Text = "Start";
            _startStopButton.Click += _startStopButton_Click;

            _propertiesButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            _propertiesButton.Location = new Point(544, 304);
            _propertiesButton.Name = "_propertiesButton";
            _propertiesButton.Size = new Size(75, 23);
            _propertiesButton.TabIndex = 6;
            _propertiesButton.Text = "Properties...";
            _propertiesButton.Click += _propertiesButton_Click;

            _exportButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            _exportButton.Enabled = false;
            _exportButton.Location = new Point(544, 344);
            _exportButton.Name = "_exportButton";
            _exportButton.Size = new Size(75, 23);
            _exportButton.TabIndex = 7;
            _exportButton.Text = "Export...";
            _exportButton.Click += _exportButton_Click;

            _unitsOrientableLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            _unitsOrientableLabel.Location = new Point(40, 56);
            _unitsOrientableLabel.Name = "_unitsOrientableLabel";
            _unitsOrientableLabel.Size = new Size(24, 296);
            _unitsOrientableLabel.TabIndex = 9;
            _unitsOrientableLabel.TextAlign = ContentAlignment.MiddleCenter;
            _unitsOrientableLabel.TextDirection = OrientableLabel.TextDir.Left;
            _unitsOrientableLabel.TextFormat = OrientableLabel.StringFormats.NoWrap;
            _unitsOrientableLabel.TextTrimming = StringTrimming.EllipsisCharacter;
            _unitsOrientableLabel.UseMnemonic = false;

            _plotListBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
            _plotListBox.BackColor = SystemColors.Control;
            _plotListBox.BorderStyle = BorderStyle.FixedSingle;
            _plotListBox.ContextMenu = _listBoxContextMenu;
            _plotListBox.Location = new Point(504, 32);
            _plotListBox.Name = "_plotListBox";
            _plotListBox.SelectedItem = null;
            _plotListBox.Size = new Size(152, 210);
            _plotListBox.TabIndex = 4;
            _plotListBox.SelectedIndexChanged += _plotListBox_SelectedIndexChanged;

            _timeSpanLabel.Anchor = AnchorStyles.Bottom;
            _timeSpanLabel.Location = new Point(176, 386);
            _timeSpanLabel.Name = "_timeSpanLabel";
            _timeSpanLabel.Size = new Size(216, 16);
            _timeSpanLabel.TabIndex = 10;
            _timeSpanLabel.Text = "Time Span";
            _timeSpanLabel.TextAlign = ContentAlignment.MiddleCenter;
            _timeSpanLabel.UseMnemonic = false;

            _scaleLowLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            _scaleLowLabel.Location = new Point(1, 360);
            _scaleLowLabel.Name = "_scaleLowLabel";
            _scaleLowLabel.Size = new Size(68, 16);
            _scaleLowLabel.TabIndex = 11;
            _scaleLowLabel.Text = "Low";
            _scaleLowLabel.TextAlign = ContentAlignment.MiddleRight;
            _scaleLowLabel.TextFormat = OrientableLabel.StringFormats.NoWrap;
            _scaleLowLabel.TextTrimming = StringTrimming.EllipsisCharacter;
            _scaleLowLabel.UseMnemonic = false;

            _scaleHighLabel.Location = new Point(1, 32);
            _scaleHighLabel.Name = "_scaleHighLabel";
            _scaleHighLabel.Size = new Size(68, 16);
            _scaleHighLabel.TabIndex = 12;
            _scaleHighLabel.Text = "High";
            _scaleHighLabel.TextAlign = ContentAlignment.MiddleRight;
            _scaleHighLabel.TextFormat = OrientableLabel.StringFormats.NoWrap;
            _scaleHighLabel.TextTrimming = StringTrimming.EllipsisCharacter;
            _scaleHighLabel.UseMnemonic = false;

            _plotView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _plotView.BackColor = Color.Black;
            _plotView.BorderStyle = BorderStyle.Fixed3D;
            _plotView.Location = new Point(72, 32);
            _plotView.Name = "_plotView";
            _plotView.Size = new Size(424, 344);
            _plotView.TabIndex = 0;

            Controls.Add(_unitsOrientableLabel);
            Controls.Add(_exportButton);
            Controls.Add(_propertiesButton);
            Controls.Add(_plotListBox);
            Controls.Add(_startStopButton);
            Controls.Add(_timeSpanLabel);
            Controls.Add(_scaleLowLabel);
            Controls.Add(_scaleHighLabel);
            Controls.Add(_plotView);
            Name = "TrendChart";
            Size = new Size(664, 408);
            ResumeLayout(false);
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Adds a plot of the given parameter, labelled with its default identifier and units.
        /// </summary>
        /// <param name="toolParameterName">ToolParameterName of data to be plotted.</param>
        /// <param name="descriptor">ParameterDescriptor of data to be plotted.</param>
        /// <param name="enumeration">LocalizedEnumeration of data to be plotted.</param>
        public void Add(ToolParameterName toolParameterName, ParameterDescriptor descriptor, LocalizedEnumeration enumeration)
        {
            // The label comes from the application's default identifier for the parameter, and the
            // units come from the descriptor.
            Add(toolParameterName, descriptor, ApplicationProperties.Singleton.DefaultParameterIdentifier(toolParameterName), new LocalizedString(descriptor.Units), enumeration);
        }

        /// <summary>
        /// Adds a plot of the given parameter. When the descriptor has constant limits, the plot is
        /// scaled to them and auto scaling is turned off.
        /// </summary>
        /// <param name="toolParameterName">ToolParameterName of data to be plotted.</param>
        /// <param name="descriptor">ParameterDescriptor of data to be plotted.</param>
        /// <param name="label">Display Label for the plotted parameter.</param>
        /// <param name="units">Display UOM for the plotted parameter display.</param>
        /// <param name="enumeration">LocalizedEnumeration of data to be plotted.</param>
        public void Add(ToolParameterName toolParameterName, ParameterDescriptor descriptor, LocalizedString label, LocalizedString units, LocalizedEnumeration enumeration)
        {
            var plot = Add(toolParameterName, label, units, descriptor, enumeration);
            // The plot is null when the plot view did not add it. Without both limits, the plot
            // keeps its default scaling.
            if (descriptor.Minimum == null || descriptor.Maximum == null || plot == null)
            {
                return;
            }

            float minValue, maxValue;
            // Any exception while reading either limit as a constant float leaves the plot's
            // default scaling unchanged.
            try
            {
                minValue = descriptor.Minimum.ConstantValue.AsFloat();
                maxValue = descriptor.Maximum.ConstantValue.AsFloat();
            }
            catch
            {
                return;
            }

            // For example, limits 0 and 100 fix the plot at 0 to 100 and turn auto scaling off.
            plot.ScaleLow = minValue;
            plot.ScaleHigh = maxValue;
            plot.AutoScale = false;
        }

        /// <summary>
        /// Shared by both public overloads. It hooks PlotChanged and raises PlotsChanged only when
        /// the plot view returns a plot.
        /// </summary>
        private Plot Add(ToolParameterName toolParameterName, LocalizedString label, LocalizedString units, ParameterDescriptor paramDescriptor, LocalizedEnumeration enumeration)
        {
            var plot = _plotView.AddPlot(toolParameterName, label, units, paramDescriptor, enumeration);
            if (plot == null)
            {
                return null;
            }

            InitializePlot(plot);

            if (PlotsChanged != null)
            {
                PlotsChanged(this, new EventArgs());
            }

            return plot;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// The collection of plots that the trend chart displays.  Adding or removing plots from this collection will cause the display to update accordingly.
        /// This collection is never null.
        /// </summary>
        [Editor(typeof(PlotCollectionEditor), typeof(UITypeEditor))]
        [Description("The plots that this trend chart displays")]
        [Category("Data")]
        public PlotCollection Plots
        {
            get
            {
                return _plotView.Plots;
            }
            set
            {
                // Plots are copied first so that RemovePlot does not change the collection while
                // it is being enumerated.
                var listToRemove = new List<Plot>();

                // Remove plots first.
                foreach (var plot in _plotView.Plots)
                {
                    listToRemove.Add(plot);
                }

                foreach (var plot in listToRemove)
                {
                    // Each removal raises PlotsChanged, and the setter raises it once more at the
                    // end.
                    RemovePlot(plot);
                }

                // Add new plots
                foreach (var plot in value)
                {
                    // Hooks PlotChanged on each incoming plot before the view takes the
                    // collection.
                    InitializePlot(plot);
                }

                _plotView.Plots = value;

                // Buttons and labels are recomputed from the new plots' enabled state only,
                // without checking the connection.
                SetComponentEnabled(AnyPlotsEnabled);

                if (PlotsChanged != null)
                {
                    PlotsChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// The amount of time over which data is displayed.
        /// </summary>
        [Category("Data")]
        [TypeConverter(typeof(TimeSpanConverter))]
        [Description("The amount of time displayed by the chart.  Enter a time in the form <number> <units> where <units> is seconds, minutes, hours or days.")]
        public TimeSpan TimeSpan
        {
            get
            {
                return _plotView.TimeSpan;
            }
            set
            {
                // The value is checked before the plot view, label or timer is changed.
                PlotView.AssertIsValidTimeSpan(value);
                _plotView.TimeSpan = value;
                RefreshTimeSpanLabel();
                // The redraw interval follows the span; see UpdateDisplayUpdateRate.
                UpdateDisplayUpdateRate();

                if (TimeSpanChanged != null)
                {
                    TimeSpanChanged(this, new EventArgs());
                }
            }
        }

        [ReadOnly(true)]
        public string DataLogFileName
        {
            get
            {
                // Always empty, and the setter throws NotSupportedException.
                return string.Empty;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// The time, in milliseconds, between data samples.
        /// </summary>
        [DefaultValue(100)]
        [Category("Data")]
        [Description("The time, in milliseconds, between data samples")]
        public int SampleRate
        {
            get
            {
                // This reads the data log, so SetDataLog must have been called first.
                return _dataLog.SampleRate;
            }
            set
            {
                PlotView.AssertIsValidSampleRate(value);
                _dataLog.SampleRate = value;

                if (SampleRateChanged != null)
                {
                    SampleRateChanged(this, new EventArgs());
                }
            }
        }

        [ReadOnly(true)]
        public PlottingStyle PlottingStyle
        {
            get
            {
                // Always Oscilloscope, matching the constructor. The setter discards the value.
                return PlottingStyle.Oscilloscope;
            }
            set
            {
            }
        }

        #endregion

        internal void SetDataLog(DataLog dataLog)
        {
            _dataLog = dataLog;
            // Logging starts off, so trending only begins through TrendingEnabled, for example
            // from the Start button.
            _dataLog.LoggingEnabled = false;
            _dataLog.ConnectionStatusChanged += ConnectionStatusChanged;
            // The plot view gets the same data log.
            _plotView.SetDataLog(dataLog);
        }

        private void PlotCollectionChanged(object sender, PlotListChangedEventArgs e)
        {
            // Additions are not forwarded here. The Add path and the Plots setter raise
            // PlotsChanged themselves.
            if (e.ListChangedType == ListChangedType.ItemDeleted)
            {
                if (PlotsChanged != null)
                {
                    PlotsChanged(this, new EventArgs());
                }
            }
        }

        private bool AnyPlotsEnabled
        {
            get
            {
                return _plotView.Plots.AnyPlotsEnabled;
            }
        }

        #region ITrendService Members

        public ParameterName ParameterName { get { return null; } }

        #endregion

        private void ConnectionStatusChanged(bool connected)
        {
            // Losing the connection stops trending. The controls are enabled only while connected
            // and at least one plot is enabled.
            if (!connected)
            {
                TrendingEnabled = false;
            }

            SetComponentEnabled(connected && AnyPlotsEnabled);
        }

        private void SetComponentEnabled(bool enabled)
        {
            // Export ignores the argument. It is enabled only while not trending, with a data log
            // that allows export.
            _exportButton.Enabled = !TrendingEnabled && _dataLog != null && _dataLog.ExportAllowed;
            // The plot list box and the properties button are never changed here.
            _startStopButton.Enabled = enabled;
            _timeSpanLabel.Enabled = enabled;
            _scaleLowLabel.Enabled = enabled;
            _scaleHighLabel.Enabled = enabled;
            _unitsOrientableLabel.Enabled = enabled;
        }

        private void RemovePlot(Plot plot)
        {
            _plotView.RemovePlot(plot);
            // Detaches the handler that InitializePlot attached.
            plot.PlotChanged -= PlotChanged;

            if (PlotsChanged != null)
            {
                PlotsChanged(this, new EventArgs());
            }
        }

        private void InitializePlot(Plot plot)
        {
            plot.PlotChanged += PlotChanged;
        }

        private void PlotChanged(Plot changedPlot)
        {
            SetComponentEnabled(AnyPlotsEnabled);
        }

        private void RefreshTimeSpanLabel()
        {
            // TotalSeconds is a double. For example, a 2-minute span shows "120 sec".
            _timeSpanLabel.Text = _plotView.TimeSpan.TotalSeconds + " sec";
        }

        private bool TrendingEnabled
        {
            get
            {
                // Trending is the data log's logging flag, and it reads false when there is no
                // data log.
                return _dataLog != null && _dataLog.LoggingEnabled;
            }
            set
            {
                // Plots are cleared only when trending goes from off to on, so each new run starts
                // empty.
                if (!TrendingEnabled)
                {
                    if (value)
                    {
                        _plotView.Clear();
                    }
                }

                // Needs a data log. The timer, button caption and export state all follow the new
                // value.
                _dataLog.LoggingEnabled = value;
                _updateTimer.Enabled = value;
                _startStopButton.Text = value ? "Stop" : "Start";
                _exportButton.Enabled = !value && _dataLog != null && _dataLog.ExportAllowed;

                // Subscribers are notified on every set, even when the value did not change.
                if (_trendingEnabledChanged != null)
                {
                    _trendingEnabledChanged(value);
                }
            }
        }

        #region Event Handlers
        private void _plotListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The scale handler is removed from every plot first, so only the newly selected plot
            // drives the scale labels.
            foreach (var existingPlot in _plotView.Plots)
            {
                existingPlot.ScaleChanged -= SelectedPlot_ScaleChanged;
            }

            Plot plot = ((PlotListBox)sender).SelectedItem;
            // With no selection, the scale labels are hidden, removal is disabled and the units
            // text is cleared.
            if (plot == null)
            {
                _scaleHighLabel.Visible = false;
                _scaleLowLabel.Visible = false;
                _removeMenuItem.Enabled = false;
                _unitsOrientableLabel.Text = string.Empty;
                return;
            }

            _removeMenuItem.Enabled = true;

            _scaleHighLabel.Visible = true;
            _scaleHighLabel.Text = plot.ScaleHigh.ToString();
            _scaleLowLabel.Visible = true;
            _scaleLowLabel.Text = plot.ScaleLow.ToString();
            _unitsOrientableLabel.Text = plot.Units.ToString();

            // It is unhooked again on the next selection change.
            plot.ScaleChanged += SelectedPlot_ScaleChanged;
        }

        private void _startStopButton_Click(object sender, EventArgs e)
        {
            // Toggles trending. The setter clears the plots when starting and updates the button
            // caption.
            TrendingEnabled = !TrendingEnabled;
        }

        private void _propertiesButton_Click(object sender, EventArgs e)
        {
            // The form gets this chart and is shown modally, then disposed when it closes.
            var propertiesForm = new TrendPropertiesForm(this);
            using (propertiesForm)
            {
                propertiesForm.ShowDialog(this);
            }
        }

        private void _exportButton_Click(object sender, EventArgs e)
        {
            // The plot view performs the export. The button is enabled only while not trending.
            _plotView.Export();
        }

        private void SelectedPlot_ScaleChanged(object sender, EventArgs e)
        {
            // Raised only by the selected plot, which is hooked in the selection handler.
            var plot = sender as Plot;

            _scaleHighLabel.Text = plot.ScaleHigh.ToString();
            _scaleLowLabel.Text = plot.ScaleLow.ToString();
        }

        private void UpdateTimerTicked(object sender, EventArgs args)
        {
            // Runs on each tick while trending is on.
            _plotView.UpdateDynamicDisplay();
        }

        private void UpdateDisplayUpdateRate()
        {
            // One hundredth of the span, clamped to 50 to 1000 ms. For example, 10 s gives 100 ms,
            // 2 s gives 20 raised to 50 ms, and 5 min gives 3000 reduced to 1000 ms.
            _updateTimer.Interval = Math.Min(Math.Max((int)(TimeSpan.TotalMilliseconds / 100), DisplayRateMin), DisplayRateMax);
        }

        /// <summary>
        /// Smallest size the control keeps, in pixels.
        /// </summary>
        private const int MinimumWidth = 400;
        private const int MinimumHeight = 240;

        protected override void OnLayout(LayoutEventArgs levent)
        {
            // Keep the control at or above its minimum size when its bounds change.
            if (levent.AffectedProperty != null && levent.AffectedProperty.Equals("Bounds"))
            {
                // Only bounds changes are clamped. Layout is suspended so the width and height
                // changes are laid out once, by ResumeLayout(true).
                SuspendLayout();
                Width = Math.Max(Width, MinimumWidth);
                Height = Math.Max(Height, MinimumHeight);
                ResumeLayout(true);
            }

            base.OnLayout(levent);
        }

        private void _removeMenuItem_Click(object sender, EventArgs e)
        {
            // Does nothing without a selection. Otherwise removal runs through RemovePlot, which
            // raises PlotsChanged.
            if (_plotListBox.SelectedItem == null)
            {
                return;
            }

            RemovePlot(_plotListBox.SelectedItem);
        }
        #endregion

        /// <summary>
        /// Explicit interface implementation that forwards to Control.Invalidate to request a
        /// repaint.
        /// </summary>
        void ITrendChart.Invalidate()
        {
            Invalidate();
        }
    }
}
