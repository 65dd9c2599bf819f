/*
 * Describes a gauge or chart fill as plain serializable values (points, radii and colours) instead
 * of brush objects, and builds a fresh brush from them on each request, either GDI+ over a given
 * pixel rectangle or WPF relative to the element. Positions are fractions of the filled area, so
 * one description fits any size. Each concrete fill writes and reads its own named entries through
 * ISerializable, and compares by geometry and ARGB values rather than by colour instances. Where
 * GDI+ cannot form a gradient, or both colours agree, the GDI+ brush falls back to a solid fill of
 * the primary colour.
 */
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

        /// <summary>
        /// Returns a new brush on each call, laid over the given rectangle in pixels; disposing it
        /// is up to the caller.
        /// </summary>
        public abstract Brush GetDrawingBrush(Rectangle bounds);

        /// <summary>
        /// The same fill as a WPF brush (relative to the element it fills).
        /// </summary>
        public abstract System.Windows.Media.Brush WpfBrush { get; }
    }

    /// <summary>
    /// A fill that runs from one colour to another along a line. The line's ends are given relative
    /// to the filled rectangle, (0, 0) its upper left corner and (1, 1) its lower right.
    /// </summary>
    [Serializable]
    public class SerializableLinearGradient : SerializableGradient, ISerializable
    {
        /// <summary>
        /// Fractions of the filled rectangle; values outside 0 to 1 place the line's ends beyond
        /// its edges.
        /// </summary>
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

        /// <summary>
        /// The brush's line and its first and last colours.
        /// </summary>
        public SerializableLinearGradient(System.Windows.Media.LinearGradientBrush brush)
            : this(brush.StartPoint, brush.EndPoint, new SerializableColor(brush.GradientStops[0].Color),
                new SerializableColor(brush.GradientStops[brush.GradientStops.Count - 1].Color))
        {
        }

        /// <summary>
        /// Reads the entries GetObjectData writes; a key renamed on only one side makes saved fills
        /// unreadable.
        /// </summary>
        protected SerializableLinearGradient(SerializationInfo info, StreamingContext context)
        {
            _startPoint = new System.Windows.Point(info.GetDouble("StartX"), info.GetDouble("StartY"));
            _endPoint = new System.Windows.Point(info.GetDouble("EndX"), info.GetDouble("EndY"));
            _startColor = (SerializableColor)info.GetValue("StartColor", typeof(SerializableColor));
            _endColor = (SerializableColor)info.GetValue("EndColor", typeof(SerializableColor));
        }

        /// <summary>
        /// Each point is stored as two doubles under its own keys, so the stored entries hold no
        /// WPF Point.
        /// </summary>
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

        /// <summary>
        /// Maps the line's ends into the rectangle first, so the checks below compare pixels.
        /// </summary>
        public override Brush GetDrawingBrush(Rectangle bounds)
        {
            PointF start = ToBounds(_startPoint, bounds);
            PointF end = ToBounds(_endPoint, bounds);
            // A GDI+ linear gradient needs two distinct points, and equal colours need no
            // gradient, so either case paints the start colour as a solid fill. A brush made from
            // a WPF brush with one stop lands here, since both its colours come from that stop.
            if (_startColor.ArgbValue == _endColor.ArgbValue || start == end)
            {
                return new SolidBrush(_startColor.DrawingColor);
            }
            return new System.Drawing.Drawing2D.LinearGradientBrush(start, end, _startColor.DrawingColor, _endColor.DrawingColor);
        }

        public override System.Windows.Media.Brush WpfBrush
        {
            // Points stay relative; WPF maps them onto the bounding box of whatever the brush
            // fills.
            get { return new System.Windows.Media.LinearGradientBrush(_startColor.WpfColor, _endColor.WpfColor, _startPoint, _endPoint); }
        }

        /// <summary>
        /// Scales a fraction of the rectangle to pixels: with bounds at (10, 20), 100 wide and 50
        /// high, the point (0.5, 1) becomes (60, 70).
        /// </summary>
        private static PointF ToBounds(System.Windows.Point point, Rectangle bounds)
        {
            return new PointF((float)(bounds.X + point.X * bounds.Width), (float)(bounds.Y + point.Y * bounds.Height));
        }

        /// <summary>
        /// Colours are compared by ARGB value, so two separately read colours of the same value
        /// count as equal; points are compared exactly.
        /// </summary>
        public override bool Equals(object obj)
        {
            SerializableLinearGradient other = obj as SerializableLinearGradient;
            return other != null && other._startPoint == _startPoint && other._endPoint == _endPoint
                && other._startColor.ArgbValue == _startColor.ArgbValue && other._endColor.ArgbValue == _endColor.ArgbValue;
        }

        /// <summary>
        /// Uses only the two colours, which Equals also compares, so equal fills always get equal
        /// hashes; fills differing only in geometry share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            return (int)(_startColor.ArgbValue ^ _endColor.ArgbValue);
        }
    }

    /// <summary>
    /// A fill that runs from a colour at its focus (the gradient origin) out to another at the rim
    /// of an ellipse. Centre, origin and radii are given relative to the filled rectangle.
    /// </summary>
    [Serializable]
    public class SerializableRadialGradient : SerializableGradient, ISerializable
    {
        /// <summary>
        /// Centre and radii give the ellipse as fractions of the rectangle; the origin is where the
        /// centre colour sits, and it may lie away from the centre.
        /// </summary>
        private readonly System.Windows.Point _center;
        private readonly System.Windows.Point _gradientOrigin;
        private readonly double _radiusX;
        private readonly double _radiusY;
        private readonly SerializableColor _centerColor;
        private readonly SerializableColor _rimColor;

        /// <summary>
        /// The brush's ellipse and its first and last colours.
        /// </summary>
        public SerializableRadialGradient(System.Windows.Media.RadialGradientBrush brush)
        {
            // Intermediate stops of the WPF brush are dropped; only the first and last stop
            // colours are kept, and a brush with no stops fails at the GradientStops[0] index.
            _center = brush.Center;
            _gradientOrigin = brush.GradientOrigin;
            _radiusX = brush.RadiusX;
            _radiusY = brush.RadiusY;
            _centerColor = new SerializableColor(brush.GradientStops[0].Color);
            _rimColor = new SerializableColor(brush.GradientStops[brush.GradientStops.Count - 1].Color);
        }

        /// <summary>
        /// Must use the same keys as GetObjectData below.
        /// </summary>
        protected SerializableRadialGradient(SerializationInfo info, StreamingContext context)
        {
            _center = new System.Windows.Point(info.GetDouble("CenterX"), info.GetDouble("CenterY"));
            _gradientOrigin = new System.Windows.Point(info.GetDouble("OriginX"), info.GetDouble("OriginY"));
            _radiusX = info.GetDouble("RadiusX");
            _radiusY = info.GetDouble("RadiusY");
            _centerColor = (SerializableColor)info.GetValue("CenterColor", typeof(SerializableColor));
            _rimColor = (SerializableColor)info.GetValue("RimColor", typeof(SerializableColor));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("CenterX", _center.X);
            info.AddValue("CenterY", _center.Y);
            info.AddValue("OriginX", _gradientOrigin.X);
            info.AddValue("OriginY", _gradientOrigin.Y);
            info.AddValue("RadiusX", _radiusX);
            info.AddValue("RadiusY", _radiusY);
            info.AddValue("CenterColor", _centerColor);
            info.AddValue("RimColor", _rimColor);
        }

        public override SerializableColor PrimaryColor
        {
            get { return _centerColor; }
        }

        /// <summary>
        /// Turns the relative ellipse into pixels: with bounds (0, 0, 200, 100), centre (0.5, 0.5)
        /// and both radii 0.5, the ellipse is (0, 0, 200, 100).
        /// </summary>
        public override Brush GetDrawingBrush(Rectangle bounds)
        {
            var ellipse = new RectangleF((float)(bounds.X + (_center.X - _radiusX) * bounds.Width), (float)(bounds.Y + (_center.Y - _radiusY) * bounds.Height),
                (float)(2 * _radiusX * bounds.Width), (float)(2 * _radiusY * bounds.Height));
            // An ellipse of zero or negative width or height has no area to grade over, and equal
            // colours need no gradient, so either gives a solid centre colour.
            if (_centerColor.ArgbValue == _rimColor.ArgbValue || ellipse.Width <= 0 || ellipse.Height <= 0)
            {
                return new SolidBrush(_centerColor.DrawingColor);
            }
            var path = new System.Drawing.Drawing2D.GraphicsPath();
            path.AddEllipse(ellipse);
            // The path gradient runs from CenterPoint, placed at the gradient origin rather than
            // at the ellipse's centre, out to the path's outline. The single surround colour
            // covers the whole rim.
            return new System.Drawing.Drawing2D.PathGradientBrush(path)
            {
                CenterPoint = new PointF((float)(bounds.X + _gradientOrigin.X * bounds.Width), (float)(bounds.Y + _gradientOrigin.Y * bounds.Height)),
                CenterColor = _centerColor.DrawingColor,
                SurroundColors = new[] { _rimColor.DrawingColor }
            };
        }

        public override System.Windows.Media.Brush WpfBrush
        {
            get
            {
                // Centre, origin and radii are given as they are stored, so the WPF brush keeps
                // the fill relative to the element it fills.
                return new System.Windows.Media.RadialGradientBrush(_centerColor.WpfColor, _rimColor.WpfColor)
                {
                    Center = _center,
                    GradientOrigin = _gradientOrigin,
                    RadiusX = _radiusX,
                    RadiusY = _radiusY
                };
            }
        }

        public override bool Equals(object obj)
        {
            SerializableRadialGradient other = obj as SerializableRadialGradient;
            // Doubles are compared exactly, so radii that differ by rounding after a save and
            // reload count as different fills.
            return other != null && other._center == _center && other._gradientOrigin == _gradientOrigin && other._radiusX == _radiusX
                && other._radiusY == _radiusY && other._centerColor.ArgbValue == _centerColor.ArgbValue && other._rimColor.ArgbValue == _rimColor.ArgbValue;
        }

        /// <summary>
        /// Hashes only the colours, consistent with Equals, since equal fills have equal ARGB
        /// values.
        /// </summary>
        public override int GetHashCode()
        {
            return (int)(_centerColor.ArgbValue ^ _rimColor.ArgbValue);
        }
    }
}
