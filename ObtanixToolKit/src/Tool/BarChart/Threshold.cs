/*
 * A threshold keeps its settings, which are saved through ISerializable under fixed keys, and each
 * property setter raises both ThresholdChanged and the Node change notification. A parameter line
 * that registers is given its parameter in ParametersAvailable, which checks that the parameter
 * exists, is visible and is numeric, and then clones it. SecurityLevelChanged then subscribes to
 * value updates and either polls the parameter or reads it once. ValueUpdated parses each new
 * value and raises ThresholdChanged. When painting, the chart passes a shared lastValuePainted
 * through CheckThresholdColor for each threshold to pick a bar's colour, and then draws each line
 * and label in pixels. Specify passes the settings to a graph renderer.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Runtime.Serialization;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Properties;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool.BarChart
{
    /// <summary>
    /// A threshold of a bar chart: a line at a constant value or at the value of a numeric
    /// parameter, with a label. The bars above the highest threshold under their value take that
    /// threshold's colour. A reference line (ThresholdDisplayType.ReferenceLine) only marks its
    /// value. Saved in tool files as a child of the bar chart.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class Threshold : Node, ISerializable, IParameterDocumentUser, IParameterDocumentUserRegistryUser, IParameterAssociate
    {
        /// <summary>
        /// A threshold colours the bars above it; a reference line only marks a value.
        /// </summary>
        public enum ThresholdDisplayType
        {
            ThresholdLine,
            ReferenceLine
        }

        public enum ThresholdType
        {
            Constant,
            Parameter
        }

        /// <summary>
        /// The line is drawn in the colour of the bars above it, or in the colour of those below.
        /// </summary>
        public enum ThresholdLineColor
        {
            AboveColor,
            BelowColor
        }

        /// <summary>
        /// Given a value, the delegate returns the colour of a line at that value. The delegate
        /// overloads of DrawThresholdLine and DrawThresholdText call it with Value.
        /// </summary>
        public delegate SerializableColor FindCurrentLineColorDelegate(float value);

        /// <summary>
        /// The width is in pixels, because the line is drawn after the transform is reset, so
        /// zooming does not scale it.
        /// </summary>
        private const int LineWidth = 2;

        /// <summary>
        /// The display type is fixed by the constructor or by deserialisation, and DeepCopy passes
        /// it on.
        /// </summary>
        private readonly ThresholdDisplayType _displayType;
        private LocalizedString _label;
        private ThresholdType _type;
        private float _constantValue;
        private ToolParameterName _toolParameterName;
        private bool _updateContinuously = true;
        private SerializableColor _aboveColor = new SerializableColor(Color.Red);
        private ThresholdLineColor _lineColor = ThresholdLineColor.AboveColor;

        /// <summary>
        /// These fields hold runtime state that is not saved. After loading, _parameter is null and
        /// _value is 0, so a parameter line is not valued until ParametersAvailable connects it.
        /// </summary>
        [NonSerialized]
        private IBasicParameter _parameter;
        [NonSerialized]
        private float _value;
        [NonSerialized]
        private bool _parameterDoesNotExist;
        [NonSerialized]
        private Rectangle _imagePosition;

        public event Action<Threshold> ThresholdChanged;

        public Threshold(string label, ThresholdDisplayType displayType)
        {
            _label = new LocalizedString(label);
            _displayType = displayType;
        }

        /// <summary>
        /// The keys must match those written in GetObjectData. The tool parameter name is stored
        /// under "_parameterName", not under its field name.
        /// </summary>
        protected Threshold(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            _displayType = (ThresholdDisplayType)info.GetValue("_displayType", typeof(ThresholdDisplayType));
            _label = (LocalizedString)info.GetValue("_label", typeof(LocalizedString));
            _type = (ThresholdType)info.GetValue("_type", typeof(ThresholdType));
            _constantValue = info.GetSingle("_constantValue");
            _toolParameterName = (ToolParameterName)info.GetValue("_parameterName", typeof(ToolParameterName));
            _updateContinuously = info.GetBoolean("_updateContinuously");
            _aboveColor = (SerializableColor)info.GetValue("_aboveColor", typeof(SerializableColor));
            _lineColor = (ThresholdLineColor)info.GetValue("_lineColor", typeof(ThresholdLineColor));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_displayType", _displayType);
            info.AddValue("_label", _label);
            info.AddValue("_type", _type);
            info.AddValue("_constantValue", _constantValue);
            info.AddValue("_parameterName", _toolParameterName);
            info.AddValue("_updateContinuously", _updateContinuously);
            info.AddValue("_aboveColor", _aboveColor);
            info.AddValue("_lineColor", _lineColor);
        }

        /// <summary>
        /// A copy with the same settings and no parameter.
        /// </summary>
        public Threshold DeepCopy()
        {
            // The object initializer runs after the constructor, so the label built from
            // DefaultText is replaced by a copy of the whole localized string. The runtime fields
            // keep their defaults: no parameter, _value 0, and no ThresholdChanged subscribers.
            return new Threshold(_label.DefaultText, _displayType)
            {
                _label = new LocalizedString(_label),
                _type = _type,
                _constantValue = _constantValue,
                _toolParameterName = _toolParameterName == null ? null : new ToolParameterName(_toolParameterName),
                _updateContinuously = _updateContinuously,
                _aboveColor = _aboveColor,
                _lineColor = _lineColor
            };
        }

        #region Properties

        [Browsable(false)]
        public ThresholdDisplayType DisplayType
        {
            get { return _displayType; }
        }

        [Category("Appearance"), Description("The text shown by the line.")]
        public LocalizedString Label
        {
            get { return _label; }
            set
            {
                _label = value;
                OnChanged();
            }
        }

        [Category("Data"), DisplayName("Value Type"), Description("Whether the value is a constant or the value of a parameter.")]
        public ThresholdType Type
        {
            get { return _type; }
            set
            {
                _type = value;
                OnChanged();
            }
        }

        [Category("Data"), DisplayName("Constant Value"), Description("The value of a constant line.")]
        public float ConstantValue
        {
            get { return _constantValue; }
            set
            {
                _constantValue = value;
                OnChanged();
            }
        }

        /// <summary>
        /// The value drawn: the constant, or the parameter's last value (0 before it has one).
        /// </summary>
        [Browsable(false)]
        public float Value
        {
            // A parameter line that has had no update yet returns 0 here, so callers check
            // IsValued before using this.
            get { return _type == ThresholdType.Constant ? _constantValue : _value; }
        }

        [Category("Data"), DisplayName("Parameter Name"), Description("The name of the parameter giving the value of a parameter line.")]
        public ParameterName ParameterName
        {
            get { return _toolParameterName == null ? null : _toolParameterName.ParameterName; }
            set
            {
                // The first set creates the name with a null device. Later sets change only the
                // parameter name and keep the device.
                if (_toolParameterName == null)
                {
                    _toolParameterName = new ToolParameterName(null, value);
                }
                else
                {
                    _toolParameterName.ParameterName = value;
                }
                OnChanged();
            }
        }

        [Category("Data"), DisplayName("Device"), Description("The name of the device that provides the parameter.")]
        [Editor(typeof(DeviceNameEditor), typeof(UITypeEditor))]
        public DeviceName DeviceName
        {
            get { return _toolParameterName == null ? null : _toolParameterName.DeviceName; }
            set
            {
                if (_toolParameterName == null)
                {
                    // Setting the device first creates the name with NullParameterName; later sets
                    // change only the device.
                    _toolParameterName = new ToolParameterName(value, ParameterName.NullParameterName);
                }
                else
                {
                    _toolParameterName.DeviceName = value;
                }
                OnChanged();
            }
        }

        [Category("Behavior"), DisplayName("Update Continuously"), Description("If set to True, the parameter value is read at a predefined rate; otherwise once.")]
        public bool UpdateContinuously
        {
            get { return _updateContinuously; }
            set
            {
                _updateContinuously = value;
                OnChanged();
            }
        }

        [Category("Appearance"), DisplayName("Above Color"), Description("The colour of the bars above the threshold (of the line of a reference line).")]
        public SerializableColor AboveColor
        {
            get { return _aboveColor; }
            set
            {
                _aboveColor = value;
                OnChanged();
            }
        }

        [Category("Appearance"), DisplayName("Line Color"), Description("Whether the line takes the colour of the bars above it or of those below.")]
        public ThresholdLineColor LineColor
        {
            get { return _lineColor; }
            set
            {
                _lineColor = value;
                OnChanged();
            }
        }

        [Browsable(false)]
        public bool IsValued
        {
            // A constant line is always valued. A parameter line is valued only when it is
            // connected, its parameter has a value, and it is not read-restricted. This gates the
            // colour checks, the line drawing and the label colour.
            get { return _type == ThresholdType.Constant || (_parameter != null && _parameter.IsValued && !_parameter.IsReadRestricted); }
        }

        [Browsable(false)]
        public bool ParameterDoesNotExist
        {
            // The flag counts only for a parameter line, so switching Type to Constant hides an
            // error left over from an earlier connection.
            get { return _type == ThresholdType.Parameter && _parameterDoesNotExist; }
        }

        [Browsable(false)]
        public bool ParameterReadRestricted
        {
            get { return _type == ThresholdType.Parameter && _parameter != null && _parameter.IsReadRestricted; }
        }

        /// <summary>
        /// Where the error or lock image was last drawn, in the chart's coordinates.
        /// </summary>
        [Browsable(false)]
        public Rectangle GetImagePosition
        {
            get { return _imagePosition; }
        }

        #endregion

        #region Colours

        /// <summary>
        /// The colour of a bar of the value: this threshold's colour where the value reaches it and
        /// it is the highest so far (lastValuePainted) under the value, else the colour given.
        /// </summary>
        public SerializableColor CheckThresholdColor(float value, ref float lastValuePainted, SerializableColor color)
        {
            // Example with thresholds at 50 (orange) and 80 (red), a bar of 90, and
            // lastValuePainted starting below 50. Checking 50 then 80 gives orange, then red, and
            // leaves 80. Checking 80 first sets 80, and then 50 fails Value >= lastValuePainted,
            // so the bar is red in either order. A bar of 60 fails at 80 and is orange. Reference
            // lines never colour bars.
            if (_displayType == ThresholdDisplayType.ThresholdLine && IsValued && value >= Value && Value >= lastValuePainted)
            {
                lastValuePainted = Value;
                return _aboveColor;
            }
            return color;
        }

        /// <summary>
        /// As CheckThresholdColor for the colour just under the value: a threshold at the value
        /// itself does not count, so a line drawn "below" takes the colour of the bars under it.
        /// </summary>
        public SerializableColor CheckThresholdLineColor(float value, ref float lastValuePainted, SerializableColor color)
        {
            // The test here is strict: for value 80 and a threshold at 80, CheckThresholdColor
            // returns this threshold's colour, but this method returns the colour it was given.
            if (_displayType == ThresholdDisplayType.ThresholdLine && IsValued && value > Value && Value >= lastValuePainted)
            {
                lastValuePainted = Value;
                return _aboveColor;
            }
            return color;
        }

        #endregion

        #region Painting

        public void DrawThresholdLine(Graphics graphics, ChartOrientation orientation, Rectangle clientRectangle, FindCurrentLineColorDelegate findCurrentLineColor)
        {
            // The colour is looked up before the other overload checks IsValued.
            DrawThresholdLine(graphics, orientation, clientRectangle, findCurrentLineColor(Value));
        }

        /// <summary>
        /// Draws the line across the plot area. The graphics' transform maps values: vertically a
        /// value v is at y = -v, horizontally at x = v; the line itself is drawn LineWidth pixels
        /// wide.
        /// </summary>
        public void DrawThresholdLine(Graphics graphics, ChartOrientation orientation, Rectangle clientRectangle, SerializableColor color)
        {
            if (!IsValued)
            {
                return;
            }
            // Each point is in value units along the value axis, and in client-rectangle
            // coordinates along the other axis.
            PointF[] points = orientation == ChartOrientation.Vertical
                ? new[] { new PointF(clientRectangle.Left, -Value), new PointF(clientRectangle.Right, -Value) }
                : new[] { new PointF(Value, clientRectangle.Top), new PointF(Value, clientRectangle.Bottom) };
            // The Transform getter returns a copy of the matrix, so disposing it leaves the
            // graphics' transform unchanged.
            using (Matrix transform = graphics.Transform)
            {
                transform.TransformPoints(points);
            }
            // The transform also moved the cross-axis coordinates, so they are set back to the
            // client rectangle's edges. Only the value coordinate keeps its mapped position.
            // Example: vertical, with scale 2 and a y offset of 300, a Value of 80 gives y = 300 -
            // 160 = 140, drawn from Left to Right.
            if (orientation == ChartOrientation.Vertical)
            {
                points[0].X = clientRectangle.Left;
                points[1].X = clientRectangle.Right;
            }
            else
            {
                points[0].Y = clientRectangle.Top;
                points[1].Y = clientRectangle.Bottom;
            }
            // The points are already in pixels, so the transform is cleared for the draw and then
            // restored, leaving the chart's transform in place for later drawing.
            GraphicsState state = graphics.Save();
            graphics.ResetTransform();
            using (Pen pen = new Pen(color.DrawingColor, LineWidth))
            {
                if (_displayType == ThresholdDisplayType.ReferenceLine)
                {
                    pen.DashStyle = DashStyle.Dash;
                }
                graphics.DrawLine(pen, points[0], points[1]);
            }
            graphics.Restore(state);
        }

        public void DrawThresholdText(Graphics graphics, ChartOrientation orientation, FindCurrentLineColorDelegate findCurrentLineColor, float multiplier, float rectOffsetOrWidth, float lineEndpointOrHeight, int length)
        {
            DrawThresholdText(graphics, orientation, findCurrentLineColor(Value), multiplier, rectOffsetOrWidth, lineEndpointOrHeight, length);
        }

        /// <summary>
        /// Draws the label in the grid axis band at the line's value: vertically at x
        /// rectOffsetOrWidth, y lineEndpointOrHeight - value * multiplier; horizontally at x
        /// rectOffsetOrWidth + value * multiplier on the text row at lineEndpointOrHeight. A
        /// missing or read-restricted parameter shows its image before the label.
        /// </summary>
        public void DrawThresholdText(Graphics graphics, ChartOrientation orientation, SerializableColor color, float multiplier, float rectOffsetOrWidth, float lineEndpointOrHeight, int length)
        {
            string text = _label == null ? string.Empty : _label.ToString();
            SizeF size = graphics.MeasureString(text, SystemFonts.DefaultFont);
            Image image = Image;
            // The image is a square as tall as the text, and it adds its width in front of the
            // label.
            int imageWidth = image == null ? 0 : (int)size.Height;
            float x;
            float y;
            if (orientation == ChartOrientation.Vertical)
            {
                x = rectOffsetOrWidth;
                // Example for vertical: lineEndpointOrHeight 250, Value 80, multiplier 2 and text
                // height 14 give y = 250 - 160 - 7 = 83, which centres the text on the line.
                y = lineEndpointOrHeight - Value * multiplier - size.Height / 2;
            }
            else
            {
                // Example for horizontal: offset 40, Value 80, multiplier 2, text width 30 and an
                // image 14 wide give x = 40 + 160 - 22 = 178, which centres image and text
                // together on the line.
                x = rectOffsetOrWidth + Value * multiplier - (size.Width + imageWidth) / 2;
                y = lineEndpointOrHeight;
            }
            if (image != null)
            {
                // The rectangle is kept for GetImagePosition. When there is no image it is set to
                // Empty, so an old position does not stay.
                _imagePosition = new Rectangle((int)x, (int)y, imageWidth, imageWidth);
                graphics.DrawImage(image, _imagePosition);
                x += imageWidth;
            }
            else
            {
                _imagePosition = Rectangle.Empty;
            }
            // The label is drawn in grey while the line has no value to show.
            using (Brush brush = new SolidBrush(IsValued ? color.DrawingColor : SystemColors.GrayText))
            {
                graphics.DrawString(text, SystemFonts.DefaultFont, brush, x, y);
            }
        }

        /// <summary>
        /// The width of the label (and its image) in pixels.
        /// </summary>
        public int LableSize(Graphics graphics)
        {
            SizeF size = graphics.MeasureString(_label == null ? string.Empty : _label.ToString(), SystemFonts.DefaultFont);
            // The width is rounded up, and the image adds the text height, as in
            // DrawThresholdText. Example: a width of 40.2 and a height of 13.8 with an image give
            // 41 + 13 = 54.
            return (int)Math.Ceiling(size.Width) + (Image == null ? 0 : (int)size.Height);
        }

        private Image Image
        {
            // A missing parameter takes priority over read restriction, so the error image shows
            // instead of the lock.
            get { return ParameterDoesNotExist ? Resources.Error : ParameterReadRestricted ? Resources.Lock : null; }
        }

        #endregion

        #region IParameterDocumentUser

        public void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroup pollingGroup)
        {
            // The name is read without a null check. Register registers only when
            // _toolParameterName is set.
            _parameter = paramDocument.Parameter(_toolParameterName.ParameterName);
            // A parameter that is absent, hidden or not numeric all count as not existing, and
            // such a line shows the error image.
            _parameterDoesNotExist = _parameter == null || _parameter.IsHidden || !(_parameter.Descriptor.DataTypeDescriptor is INumericDescriptor);
            if (_parameterDoesNotExist)
            {
                _parameter = null;
                // ThresholdChanged is raised so the chart redraws with the error image. No update
                // subscription is made.
                OnThresholdChanged();
                return;
            }
            // The threshold subscribes to and polls its own clone. SecurityLevelChanged then
            // connects that clone according to the current read rights.
            _parameter = _parameter.Clone();
            SecurityLevelChanged(pollingGroup);
        }

        public void ParametersUnavailable(IParameterPollingGroup pollingGroup)
        {
            if (_parameter != null)
            {
                _parameter.RemoveFromPollingGroup(pollingGroup, this);
                _parameter.ValueUpdated -= ValueUpdated;
                _parameter = null;
            }
            // Clearing the flag means no error image is drawn while the parameters are
            // unavailable.
            _parameterDoesNotExist = false;
        }

        public void SecurityLevelChanged(IParameterPollingGroup pollingGroup)
        {
            if (_parameter == null)
            {
                return;
            }
            // Detaching first keeps repeated security changes from adding a second handler or
            // polling entry. A read-restricted parameter stays detached and shows the lock image.
            _parameter.ValueUpdated -= ValueUpdated;
            _parameter.RemoveFromPollingGroup(pollingGroup, this);
            if (!_parameter.IsReadRestricted)
            {
                _parameter.ValueUpdated += ValueUpdated;
                if (_updateContinuously)
                {
                    _parameter.AddToPollingGroup(pollingGroup, this);
                }
                else
                {
                    // Without continuous updates, the value is read once instead of being added to
                    // the polling group.
                    _parameter.UpdateValue();
                }
            }
            // ThresholdChanged is raised on both paths, so the chart redraws with the lock image
            // or with the newly connected line.
            OnThresholdChanged();
        }

        /// <summary>
        /// Only a parameter line takes parameters.
        /// </summary>
        public void Register(ParameterDocumentUserRegistry registrationService, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
        {
            // A constant line, or a parameter line without a name, is never registered.
            if (_type == ThresholdType.Parameter && _toolParameterName != null && registrationService != null)
            {
                registrationService.RegisterParameterDocumentUser(this, pollingGroupProvider);
            }
        }

        public void Unregister(ParameterDocumentUserRegistry registrationService)
        {
            // The IsRegistered check makes Unregister harmless for a threshold that was never
            // registered.
            if (registrationService != null && registrationService.IsRegistered(this))
            {
                registrationService.UnregisterParameterDocumentUser(this);
            }
        }

        private void ValueUpdated(IUpdateValue parameter)
        {
            if (_parameter == null || !_parameter.IsValued)
            {
                return;
            }
            float value;
            // The value goes through its current-culture string and is parsed back in the same
            // culture. Strings that do not parse are ignored, and an unchanged value raises
            // nothing, so a poll returning 75 twice redraws only once.
            if (float.TryParse(_parameter.ValueAsString(null, CultureInfo.CurrentCulture), NumberStyles.Float, CultureInfo.CurrentCulture, out value) && value != _value)
            {
                _value = value;
                OnThresholdChanged();
            }
        }

        #endregion

        /// <summary>
        /// Setters raise both notifications. A parameter update raises only ThresholdChanged,
        /// because a new runtime value is not a settings change.
        /// </summary>
        private void OnChanged()
        {
            OnThresholdChanged();
            NotifyChanged();
        }

        private void OnThresholdChanged()
        {
            ThresholdChanged?.Invoke(this);
        }

        public override string ToString()
        {
            return _label == null ? string.Empty : _label.ToString();
        }

        public override void Specify(IGraphRenderer formatter)
        {
            // The constant value is passed only for a constant line, and UpdateContinuously only
            // for a parameter line; the other is null.
            formatter.RenderThreshold(_toolParameterName, _type == ThresholdType.Constant ? (float?)_constantValue : null, _displayType, _type, _label,
                _lineColor, _aboveColor.DrawingColor, _type == ThresholdType.Parameter ? (bool?)_updateContinuously : null);
        }
    }
}
