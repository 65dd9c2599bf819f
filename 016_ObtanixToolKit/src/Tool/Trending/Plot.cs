using System;
using System.Runtime.Serialization;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Tool.Trending.DataLogging;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool.Trending
{
    /// <summary>
    /// One trace of a trend chart: the log of a parameter's values and how it is drawn (colour,
    /// scale). Its state is the state of its log. A change to how it is drawn raises PlotChanged.
    /// Saved in tool files with the chart.
    /// </summary>
    [Serializable]
    public class Plot : Node, ISerializable
    {
        private ParameterValueLog _parameterValueLog;
        private SerializableColor _color;
        private bool _autoScale = true;
        private float _scaleLow;
        private float _scaleHigh = 100;
        private bool _showSamples;

        public event Action<Plot> PlotChanged;

        public Plot(SerializableColor color, ParameterValueLog parameterValueLog)
        {
            _color = color;
            _parameterValueLog = parameterValueLog;
            AddChild(parameterValueLog);
        }

        protected Plot(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            _parameterValueLog = (ParameterValueLog)info.GetValue("_parameterValueLog", typeof(ParameterValueLog));
            _color = (SerializableColor)info.GetValue("_color", typeof(SerializableColor));
            _autoScale = info.GetBoolean("_autoScale");
            _scaleLow = info.GetSingle("_scaleLow");
            _scaleHigh = info.GetSingle("_scaleHigh");
            _showSamples = info.GetBoolean("_showSamples");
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

        public ParameterValueLog ParameterValueLog
        {
            get { return _parameterValueLog; }
        }

        public ParameterValueLog.ParameterValueLogState State
        {
            get { return _parameterValueLog.State; }
        }

        public SerializableColor Color
        {
            get { return _color; }
            set { _color = value; OnPlotChanged(); }
        }

        public bool AutoScale
        {
            get { return _autoScale; }
            set { _autoScale = value; OnPlotChanged(); }
        }

        public float ScaleLow
        {
            get { return _scaleLow; }
            set { _scaleLow = value; OnPlotChanged(); }
        }

        public float ScaleHigh
        {
            get { return _scaleHigh; }
            set { _scaleHigh = value; OnPlotChanged(); }
        }

        public bool ShowSamples
        {
            get { return _showSamples; }
            set { _showSamples = value; OnPlotChanged(); }
        }

        private void OnPlotChanged()
        {
            NotifyChanged();
            PlotChanged?.Invoke(this);
        }

        public override void Specify(IGraphRenderer formatter)
        {
            formatter.RenderPlot(_parameterValueLog.ToolParameterName, _parameterValueLog.Label, _parameterValueLog.Units,
                _color.DrawingColor, _autoScale, _scaleLow, _scaleHigh, _showSamples);
        }
    }
}
