/*
 * Keeps a trace's points relative to a base time and draws them as line runs broken at NaN or
 * infinite values. Synchronize rebuilds the points from a data log, ValueLogged appends new values
 * as they arrive, and Paint trims old points before drawing. A base time of DateTime.MaxValue
 * stands for no base, and then no point is added. Each drawing setter calls OnPlotChanged, which
 * notifies the node graph and raises PlotChanged; the scale setters raise ScaleChanged as well.
 * Only the log and the drawing settings are saved, so a loaded plot starts with no points, a
 * default base time and time span, and not frozen.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.Serialization;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Tool.Trending.DataLogging;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool.Trending
{
    /// <summary>
    /// One trace of a trend chart: the log of a parameter's values and how it is drawn (colour,
    /// scale). Its state is the state of its log. A change to how it is drawn raises PlotChanged.
    /// Saved in tool files with the chart.
    /// The plot keeps the points it draws, x in milliseconds since the base time its view gave
    /// it (Synchronize), y the value; a NaN value breaks the line. New values of its log are
    /// added as they are logged unless the plot is frozen.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class Plot : Node, ISerializable
    {
        /// <summary>
        /// Side in device pixels of the square that marks each sample.
        /// </summary>
        private const float SampleMarkSize = 3;

        private ParameterValueLog _parameterValueLog;
        private SerializableColor _color;
        /// <summary>
        /// Until AutoScale is turned off, UpdateAutoScale overwrites the 0 to 100 default.
        /// </summary>
        private bool _autoScale = true;
        private float _scaleLow;
        private float _scaleHigh = 100;
        private bool _showSamples;

        /// <summary>
        /// These four are not written by GetObjectData and start at their defaults after loading.
        /// </summary>
        [NonSerialized]
        private List<PointF> _points = new List<PointF>();
        [NonSerialized]
        private DateTime _baseTime;
        [NonSerialized]
        private TimeSpan _timeSpan;
        [NonSerialized]
        private bool _frozen;

        public event Action<Plot> PlotChanged;

        public event EventHandler ScaleChanged;

        public Plot(SerializableColor color, ParameterValueLog parameterValueLog, DateTime baseTime, TimeSpan timeSpan)
        {
            _color = color;
            _parameterValueLog = parameterValueLog;
            _baseTime = baseTime;
            _timeSpan = timeSpan;
            // The log becomes a child node of the plot.
            AddChild(parameterValueLog);
            ListenToLog();
        }

        /// <summary>
        /// A plot drawn as the other is, of the log given.
        /// </summary>
        public Plot(Plot other, ParameterValueLog parameterValueLog)
            : this(other._color, parameterValueLog, other._baseTime, other._timeSpan)
        {
            // The chained constructor copies colour, base time and time span; the points are not
            // copied, so the new plot starts empty.
            _autoScale = other._autoScale;
            _scaleLow = other._scaleLow;
            _scaleHigh = other._scaleHigh;
            _showSamples = other._showSamples;
        }

        protected Plot(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Each key must match the name GetObjectData writes for it.
            _parameterValueLog = (ParameterValueLog)info.GetValue("_parameterValueLog", typeof(ParameterValueLog));
            _color = (SerializableColor)info.GetValue("_color", typeof(SerializableColor));
            _autoScale = info.GetBoolean("_autoScale");
            _scaleLow = info.GetSingle("_scaleLow");
            _scaleHigh = info.GetSingle("_scaleHigh");
            _showSamples = info.GetBoolean("_showSamples");
            _points = new List<PointF>();
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_parameterValueLog", _parameterValueLog);
            info.AddValue("_color", _color);
            info.AddValue("_autoScale", _autoScale);
            info.AddValue("_scaleLow", _scaleLow);
            info.AddValue("_scaleHigh", _scaleHigh);
            info.AddValue("_showSamples", _showSamples);
        }

        /// <summary>
        /// The log is whole only once the document is read.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            ListenToLog();
        }

        private void ListenToLog()
        {
            // Each call adds the handlers again, so it runs exactly once per plot: from the
            // constructor, or from OnDeserialized for a loaded plot.
            _parameterValueLog.ValueLogged += ValueLogged;
            _parameterValueLog.StateChanged += LogStateChanged;
        }

        public override void Dispose()
        {
            // Removes the handlers so the log no longer drives this plot or keeps it reachable.
            _parameterValueLog.ValueLogged -= ValueLogged;
            _parameterValueLog.StateChanged -= LogStateChanged;
            base.Dispose();
        }

        [Browsable(false)]
        public ParameterValueLog ParameterValueLog
        {
            get { return _parameterValueLog; }
        }

        [Browsable(false)]
        public ParameterValueLog.ParameterValueLogState State
        {
            get { return _parameterValueLog.State; }
        }

        [Browsable(false)]
        public ToolParameterName ToolParameterName
        {
            get { return _parameterValueLog.ToolParameterName; }
        }

        [Browsable(false)]
        public ParameterDescriptor ParameterDescriptor
        {
            get { return _parameterValueLog.ParameterDescriptor; }
        }

        [Browsable(false)]
        public LocalizedEnumeration Enumeration
        {
            get { return _parameterValueLog.Enumeration; }
        }

        [Browsable(false)]
        public string CurrentValueAsString
        {
            get { return _parameterValueLog.CurrentValueAsString; }
        }

        [Description("Text that describes the plot."), Category("Appearance")]
        public LocalizedString Label
        {
            get { return _parameterValueLog.Label; }
            set
            {
                // Label and units live in the log, so they are saved with it and shared by every
                // plot built over the same log.
                _parameterValueLog.Label = value;
                OnPlotChanged();
            }
        }

        [Description("Text that describes the plot's units."), Category("Appearance")]
        public LocalizedString Units
        {
            get { return _parameterValueLog.Units; }
            set
            {
                _parameterValueLog.Units = value;
                OnPlotChanged();
            }
        }

        [Description("The colour the plot is drawn in."), Category("Appearance")]
        public SerializableColor Color
        {
            get { return _color; }
            set { _color = value; OnPlotChanged(); }
        }

        [DisplayName("Auto Scale"), Description("Whether the scale follows the values shown."), Category("Scale")]
        public bool AutoScale
        {
            get { return _autoScale; }
            set { _autoScale = value; OnPlotChanged(); }
        }

        [DisplayName("Scale Low"), Description("The value at the bottom of the chart."), Category("Scale")]
        public float ScaleLow
        {
            get { return _scaleLow; }
            set
            {
                // No check keeps ScaleLow below ScaleHigh. ScaleChanged is raised before
                // PlotChanged.
                _scaleLow = value;
                OnScaleChanged();
                OnPlotChanged();
            }
        }

        [DisplayName("Scale High"), Description("The value at the top of the chart."), Category("Scale")]
        public float ScaleHigh
        {
            get { return _scaleHigh; }
            set
            {
                _scaleHigh = value;
                OnScaleChanged();
                OnPlotChanged();
            }
        }

        [DisplayName("Show Samples"), Description("Whether each sample is marked."), Category("Appearance")]
        public bool ShowSamples
        {
            get { return _showSamples; }
            set { _showSamples = value; OnPlotChanged(); }
        }

        /// <summary>
        /// The points are read again from the log: those from the base time on (and the one
        /// before, where the line enters the view).
        /// </summary>
        public void Synchronize(DataLog dataLog, DateTime baseTime, TimeSpan timeSpan)
        {
            // The base time and span are stored even when nothing is read, so later live values
            // are placed against them.
            _baseTime = baseTime;
            _timeSpan = timeSpan;
            _points.Clear();
            if (!dataLog.HasData || baseTime == DateTime.MaxValue)
            {
                return;
            }
            // The duration from the base time to DateTime.MaxValue reaches the end of the log;
            // each sample goes through AddSample.
            dataLog.IterateSamples(ToolParameterName, baseTime, DateTime.MaxValue - baseTime, AddSample);
        }

        /// <summary>
        /// New values are no longer drawn until Unfreeze.
        /// </summary>
        public void Freeze()
        {
            // The points drawn so far stay, and Paint stops trimming them.
            _frozen = true;
        }

        public void Unfreeze(DataLog dataLog, DateTime baseTime, TimeSpan timeSpan)
        {
            _frozen = false;
            // The points are rebuilt so that values logged while frozen appear.
            Synchronize(dataLog, baseTime, timeSpan);
        }

        public void Clear()
        {
            // The base time is kept, so values logged afterwards carry on from it.
            _points.Clear();
        }

        /// <summary>
        /// With AutoScale the scale is set to the lowest and highest value drawn (one either side
        /// of a single value); ScaleChanged tells when it moves.
        /// </summary>
        public void UpdateAutoScale()
        {
            if (!_autoScale)
            {
                return;
            }
            // Any finite point lowers low and raises high; float.MinValue is the most negative
            // finite float.
            float low = float.MaxValue;
            float high = float.MinValue;
            foreach (PointF point in _points)
            {
                if (!float.IsNaN(point.Y) && !float.IsInfinity(point.Y))
                {
                    low = Math.Min(low, point.Y);
                    high = Math.Max(high, point.Y);
                }
            }
            // No finite point at all leaves low above high, and the scale is not changed.
            if (low > high)
            {
                return;
            }
            // A single value such as 5 gives a scale of 4 to 6, so the range is never zero.
            if (low == high)
            {
                low -= 1;
                high += 1;
            }
            // Only ScaleChanged is raised here; neither NotifyChanged nor PlotChanged is.
            if (low != _scaleLow || high != _scaleHigh)
            {
                _scaleLow = low;
                _scaleHigh = high;
                OnScaleChanged();
            }
        }

        /// <summary>
        /// Draws the points through the graphics' transform (x in milliseconds since the base
        /// time, y the value); the line is one pixel wide whatever the scale. While live, the
        /// points older than two time spans before the log's last value are let go.
        /// </summary>
        public void Paint(Graphics graphics, DataLog dataLog)
        {
            if (!_frozen && dataLog.HasData && _baseTime != DateTime.MaxValue)
            {
                // For example, with a base of 10:00:00, a 60 s span and a last update at 10:05:00,
                // oldest is 300000 − 120000 = 180000 ms.
                float oldest = (float)(dataLog.LastUpdateTime - _baseTime - _timeSpan - _timeSpan).TotalMilliseconds;
                // This gives -1 when every point is older, and then nothing is removed.
                int index = _points.FindIndex(point => point.X >= oldest);
                if (index > 1)
                {
                    // Removes index − 1 points and keeps one older point so the line enters from
                    // the left; index 5 removes points 0 to 3 and keeps point 4.
                    _points.RemoveRange(0, index - 1);
                }
            }
            if (_points.Count == 0)
            {
                return;
            }

            // The points are transformed by hand and the transform is then reset, so the pen stays
            // one device pixel wide and the marks stay 3 pixels at any scale.
            PointF[] devicePoints = _points.ToArray();
            using (Matrix transform = graphics.Transform)
            {
                transform.TransformPoints(devicePoints);
            }
            // Save and Restore give the caller back its transform after the reset.
            GraphicsState state = graphics.Save();
            graphics.ResetTransform();
            using (Pen pen = new Pen(_color.DrawingColor, 1))
            using (Brush brush = new SolidBrush(_color.DrawingColor))
            {
                var line = new List<PointF>();
                // Running one step past the end acts as a last gap that draws the final run. The
                // length test comes first, so the array is never indexed out of range.
                for (int i = 0; i <= devicePoints.Length; i++)
                {
                    bool gap = i == devicePoints.Length || float.IsNaN(devicePoints[i].Y) || float.IsInfinity(devicePoints[i].Y);
                    if (!gap)
                    {
                        line.Add(devicePoints[i]);
                        if (_showSamples)
                        {
                            graphics.FillRectangle(brush, devicePoints[i].X - SampleMarkSize / 2, devicePoints[i].Y - SampleMarkSize / 2, SampleMarkSize, SampleMarkSize);
                        }
                    }
                    else if (line.Count > 0)
                    {
                        // DrawLines needs two points, so a lone point between gaps shows only as
                        // its sample mark, if marks are on.
                        if (line.Count > 1)
                        {
                            graphics.DrawLines(pen, line.ToArray());
                        }
                        line.Clear();
                    }
                }
            }
            graphics.Restore(state);
        }

        /// <summary>
        /// The points drawn, x in milliseconds since the base time.
        /// </summary>
        internal IList<PointF> Points
        {
            // A read-only view of the live list, so it reflects later changes.
            get { return _points.AsReadOnly(); }
        }

        private void ValueLogged(ParameterValueSample sample)
        {
            // Values skipped here are picked up when Synchronize or Unfreeze rebuilds the points.
            if (!_frozen && _baseTime != DateTime.MaxValue)
            {
                AddSample(sample);
            }
        }

        private void AddSample(ParameterValueSample sample)
        {
            // x is the milliseconds since the base time, e.g. a sample 2.5 s after it gives 2500.
            _points.Add(new PointF((float)(sample.Time - _baseTime).TotalMilliseconds, (float)sample.Value));
        }

        private void LogStateChanged(ParameterValueLog.ParameterValueLogState state)
        {
            // A change of log state raises PlotChanged only; nothing saved has changed, so
            // NotifyChanged is not called.
            PlotChanged?.Invoke(this);
        }

        private void OnScaleChanged()
        {
            ScaleChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnPlotChanged()
        {
            NotifyChanged();
            PlotChanged?.Invoke(this);
        }

        public override string ToString()
        {
            // A null label shows as empty text.
            return Label == null ? string.Empty : Label.ToString();
        }

        public override void Specify(IGraphRenderer formatter)
        {
            formatter.RenderPlot(ToolParameterName, Label, Units, _color.DrawingColor, _autoScale, _scaleLow, _scaleHigh, _showSamples);
        }
    }
}
