using System;
using System.Drawing;
using System.Runtime.Serialization;
using Obtanix.ToolKit.ColorRepresentations;

namespace Obtanix.ToolKit.Gradients
{
    /// <summary>
    /// A fill saved with a tool (the face of a gauge, the background of a chart): its colours are
    /// serializable, and it paints as a GDI+ brush over a rectangle.
    /// </summary>
    [Serializable]
    public abstract class SerializableGradient
    {
        /// <summary>
        /// The colour the fill starts with; a single-colour fill is all this colour.
        /// </summary>
        public abstract SerializableColor PrimaryColor { get; }

        public abstract Brush GetDrawingBrush(Rectangle bounds);
    }

    /// <summary>
    /// A fill that runs from one colour to another along a line. The line's ends are given relative
    /// to the filled rectangle, (0, 0) its upper left corner and (1, 1) its lower right.
    /// </summary>
    [Serializable]
    public class SerializableLinearGradient : SerializableGradient, ISerializable
    {
        private readonly System.Windows.Point _startPoint;
        private readonly System.Windows.Point _endPoint;
        private readonly SerializableColor _startColor;
        private readonly SerializableColor _endColor;

        public SerializableLinearGradient(System.Windows.Point startPoint, System.Windows.Point endPoint, SerializableColor startColor, SerializableColor endColor)
        {
            _startPoint = startPoint;
            _endPoint = endPoint;
            _startColor = startColor;
            _endColor = endColor;
        }

        protected SerializableLinearGradient(SerializationInfo info, StreamingContext context)
        {
            _startPoint = new System.Windows.Point(info.GetDouble("StartX"), info.GetDouble("StartY"));
            _endPoint = new System.Windows.Point(info.GetDouble("EndX"), info.GetDouble("EndY"));
            _startColor = (SerializableColor)info.GetValue("StartColor", typeof(SerializableColor));
            _endColor = (SerializableColor)info.GetValue("EndColor", typeof(SerializableColor));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("StartX", _startPoint.X);
            info.AddValue("StartY", _startPoint.Y);
            info.AddValue("EndX", _endPoint.X);
            info.AddValue("EndY", _endPoint.Y);
            info.AddValue("StartColor", _startColor);
            info.AddValue("EndColor", _endColor);
        }

        public override SerializableColor PrimaryColor
        {
            get { return _startColor; }
        }

        public override Brush GetDrawingBrush(Rectangle bounds)
        {
            PointF start = ToBounds(_startPoint, bounds);
            PointF end = ToBounds(_endPoint, bounds);
            if (_startColor.ArgbValue == _endColor.ArgbValue || start == end)
            {
                return new SolidBrush(_startColor.DrawingColor);
            }
            return new System.Drawing.Drawing2D.LinearGradientBrush(start, end, _startColor.DrawingColor, _endColor.DrawingColor);
        }

        private static PointF ToBounds(System.Windows.Point point, Rectangle bounds)
        {
            return new PointF((float)(bounds.X + point.X * bounds.Width), (float)(bounds.Y + point.Y * bounds.Height));
        }

        public override bool Equals(object obj)
        {
            SerializableLinearGradient other = obj as SerializableLinearGradient;
            return other != null && other._startPoint == _startPoint && other._endPoint == _endPoint
                && other._startColor.ArgbValue == _startColor.ArgbValue && other._endColor.ArgbValue == _endColor.ArgbValue;
        }

        public override int GetHashCode()
        {
            return (int)(_startColor.ArgbValue ^ _endColor.ArgbValue);
        }
    }
}
