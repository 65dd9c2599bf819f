/*
 * Keeps a numeric device parameter's latest value and paints it as one bar of a chart. Only the
 * parameter name, descriptor and label are saved; the live parameter, its value, the missing flag
 * and the image position are runtime state. Register and Unregister place the bar with a parameter
 * document registry. ParametersAvailable looks up and clones the parameter, then
 * SecurityLevelChanged subscribes it, unless reads are restricted. ValueUpdated stores each new
 * value, which PaintBar reads through Value, and ParametersUnavailable detaches the parameter
 * again.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Runtime.Serialization;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Properties;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool.BarChart
{
    /// <summary>
    /// One bar of a bar chart: the live value of a numeric parameter, drawn from the low end of the
    /// scale in the colour its thresholds give, with its label under (or beside) it. A missing or
    /// read-restricted parameter shows the error or lock image in place of the bar. Saved in tool
    /// files as a child of the bar chart.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class Bar : Node, ISerializable, IParameterDocumentUser, IParameterDocumentUserRegistryUser, IDeviceAssociate
    {
        /// <summary>
        /// Maps a bar's value to its fill colour; PaintBar calls it once per paint with the value
        /// being drawn.
        /// </summary>
        public delegate SerializableColor FindCurrentColorDelegate(float value);

        /// <summary>
        /// The part of its slot a bar takes; the rest is the space between bars.
        /// </summary>
        private const float BarProportion = 0.6f;
        /// <summary>
        /// Width and height in pixels of the square error or lock image, used both to draw it and
        /// to centre it in the slot.
        /// </summary>
        private const int ImageSize = 16;

        /// <summary>
        /// Readonly only as a reference: the DeviceName setter changes this object in place.
        /// </summary>
        private readonly ToolParameterName _toolParameterName;
        /// <summary>
        /// Stays null when no descriptor is passed and no provider is given to look one up.
        /// </summary>
        private ParameterDescriptor _descriptor;
        private LocalizedString _label;

        /// <summary>
        /// Not saved; CreateControl of the chart descriptor sets each bar's format after the bars
        /// are given to the chart.
        /// </summary>
        [NonSerialized]
        private NumberFormat _numberFormat = new NumberFormat();
        /// <summary>
        /// The clone set by ParametersAvailable and cleared by ParametersUnavailable; every runtime
        /// member below depends on it.
        /// </summary>
        [NonSerialized]
        private IBasicParameter _parameter;
        [NonSerialized]
        private bool _parameterDoesNotExist;
        [NonSerialized]
        private Rectangle _imagePosition;
        [NonSerialized]
        private float? _value;

        /// <summary>
        /// Raised when the label changes, when a parameter turns out to be missing, and on each
        /// security level change, but not on each new value.
        /// </summary>
        public event Action<Bar> BarChanged;

        public Bar(ToolParameterName toolParameterName, ParameterDescriptor descriptor, IDescriptorProvider descriptorProvider, string label)
        {
            _toolParameterName = toolParameterName;
            // An explicit descriptor wins; otherwise the provider is asked by name; with neither,
            // the descriptor stays null.
            _descriptor = descriptor ?? (descriptorProvider == null ? null : descriptorProvider.ParameterDescriptor(toolParameterName));
            _label = new LocalizedString(label);
        }

        /// <summary>
        /// The keys must match those GetObjectData writes, including "_parameterName" for the tool
        /// parameter name, or saved tool files no longer load.
        /// </summary>
        protected Bar(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            _toolParameterName = (ToolParameterName)info.GetValue("_parameterName", typeof(ToolParameterName));
            _descriptor = (ParameterDescriptor)info.GetValue("_descriptor", typeof(ParameterDescriptor));
            _label = (LocalizedString)info.GetValue("_label", typeof(LocalizedString));
            _numberFormat = new NumberFormat();
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_parameterName", _toolParameterName);
            info.AddValue("_descriptor", _descriptor);
            info.AddValue("_label", _label);
        }

        /// <summary>
        /// The name is copied so that changing the copy's device leaves this bar alone; the
        /// descriptor is shared, and the label built from DefaultText is replaced with a full copy
        /// of the LocalizedString. Runtime state is not copied.
        /// </summary>
        public Bar DeepCopy()
        {
            return new Bar(new ToolParameterName(_toolParameterName), _descriptor, null, _label.DefaultText) { _label = new LocalizedString(_label) };
        }

        #region Properties

        [Category("Data"), DisplayName("Parameter Name"), ReadOnly(true), Description("The name of the parameter the bar shows.")]
        public ParameterName ParameterName
        {
            get { return _toolParameterName.ParameterName; }
        }

        [Category("Data"), DisplayName("Device"), ReadOnly(true), Description("The name of the device that provides the parameter.")]
        public DeviceName DeviceName
        {
            get { return _toolParameterName.DeviceName; }
            // Changes the name object the bar already holds and marks the node changed, without
            // raising BarChanged.
            set
            {
                _toolParameterName.DeviceName = value;
                NotifyChanged();
            }
        }

        [Browsable(false)]
        public ToolParameterName ToolParameterName
        {
            get { return _toolParameterName; }
        }

        [Browsable(false)]
        public ParameterDescriptor Descriptor
        {
            get { return _descriptor; }
        }

        [Category("Appearance"), Description("The text under the bar.")]
        public LocalizedString Label
        {
            get { return _label; }
            // Raises both the node change and BarChanged so the chart repaints the new label.
            set
            {
                _label = value;
                NotifyChanged();
                BarChanged?.Invoke(this);
            }
        }

        [Browsable(false)]
        public NumberFormat NumberFormat
        {
            get { return _numberFormat; }
            set { _numberFormat = value; }
        }

        [Browsable(false)]
        public bool ParameterDoesNotExist
        {
            get { return _parameterDoesNotExist; }
        }

        [Browsable(false)]
        public bool ParameterReadRestricted
        {
            // False while no parameter is connected, so a missing parameter shows the error image,
            // not the lock.
            get { return _parameter != null && _parameter.IsReadRestricted; }
        }

        /// <summary>
        /// Where the error or lock image was last drawn, in the chart's coordinates.
        /// </summary>
        [Browsable(false)]
        public Rectangle GetImagePosition
        {
            get { return _imagePosition; }
        }

        /// <summary>
        /// The value shown: the parameter's last value, null while there is none to show.
        /// </summary>
        [Browsable(false)]
        public float? Value
        {
            // Also null before the first update and when the last value could not be read as a
            // float.
            get { return _parameter == null || _parameter.IsReadRestricted ? null : _value; }
        }

        #endregion

        #region Painting

        /// <summary>
        /// Paints the bar of the index'th slot (slots barWidth wide across the plot area, from the
        /// left when vertical, from the top when horizontal) from minimum to its value, in the
        /// colour findCurrentColor gives the value, with the value as text where showValue.
        /// informationRectangle is the plot area in the chart's coordinates (for the image's
        /// position).
        /// </summary>
        public void PaintBar(Graphics graphics, int index, bool showValue, ChartOrientation orientation, int barWidth, float maximum, float minimum,
            Rectangle clientRectangle, Rectangle informationRectangle, FindCurrentColorDelegate findCurrentColor)
        {
            // Offset of this slot along the axis the bars are laid out on, measured from the plot
            // area's origin.
            int slotStart = index * barWidth;
            // A missing parameter takes precedence over a read-restricted one; with either, no bar
            // or value is drawn.
            Image image = ParameterDoesNotExist ? Resources.Error : ParameterReadRestricted ? Resources.Lock : null;
            if (image != null)
            {
                // Example: barWidth 40 gives an offset of (40 - 16) / 2 = 12, centring the image;
                // vertically it sits 2 px above the bottom edge, horizontally 2 px in from the
                // left.
                var position = orientation == ChartOrientation.Vertical
                    ? new Point(slotStart + (barWidth - ImageSize) / 2, clientRectangle.Bottom - ImageSize - 2)
                    : new Point(2, slotStart + (barWidth - ImageSize) / 2);
                graphics.DrawImage(image, new Rectangle(position, new Size(ImageSize, ImageSize)));
                // The drawing is relative to the plot area, so its origin is added to give the
                // stored position in the chart's coordinates.
                _imagePosition = new Rectangle(position.X + informationRectangle.X, position.Y + informationRectangle.Y, ImageSize, ImageSize);
                return;
            }
            // Cleared so that a position from an earlier paint does not outlive the image.
            _imagePosition = Rectangle.Empty;

            float? value = Value;
            // An empty or inverted scale would divide by zero or a negative range, so nothing is
            // drawn.
            if (value == null || maximum <= minimum)
            {
                return;
            }
            float range = maximum - minimum;
            // Clamped to 0..1. Example: scale 0..100, value 25 gives 0.25; value 150 gives 1 and
            // value -5 gives 0, so the bar never leaves the plot area.
            float proportion = Math.Max(0, Math.Min(1, (value.Value - minimum) / range));
            // Example: barWidth 40 gives a thickness of 24 and an inset of 8 on each side;
            // barWidth 1 gives (int)0.6 = 0, raised to 1, with inset 0.
            int thickness = Math.Max(1, (int)(barWidth * BarProportion));
            int inset = (barWidth - thickness) / 2;
            Rectangle bar;
            if (orientation == ChartOrientation.Vertical)
            {
                // Vertical bars grow up from the bottom: height 200 and proportion 0.25 give
                // length 50, starting 50 px above Bottom.
                int length = (int)Math.Round(proportion * clientRectangle.Height);
                bar = new Rectangle(slotStart + inset, clientRectangle.Bottom - length, thickness, length);
            }
            else
            {
                int length = (int)Math.Round(proportion * clientRectangle.Width);
                bar = new Rectangle(clientRectangle.Left, slotStart + inset, length, thickness);
            }
            using (Brush brush = new SolidBrush(findCurrentColor(value.Value).DrawingColor))
            {
                graphics.FillRectangle(brush, bar);
            }

            if (showValue)
            {
                string text = value.Value.ToString(_numberFormat.ToString(), CultureInfo.CurrentCulture);
                SizeF size = graphics.MeasureString(text, SystemFonts.DefaultFont);
                // Vertically the text is centred over the bar and kept from going above the top;
                // horizontally it starts 2 px past the bar's end but is pulled left so it ends
                // inside the right edge.
                PointF at = orientation == ChartOrientation.Vertical
                    ? new PointF(bar.Left + (bar.Width - size.Width) / 2, Math.Max(clientRectangle.Top, bar.Top - size.Height))
                    : new PointF(Math.Min(clientRectangle.Right - size.Width, bar.Right + 2), bar.Top + (bar.Height - size.Height) / 2);
                graphics.DrawString(text, SystemFonts.DefaultFont, Brushes.White, at);
            }
        }

        /// <summary>
        /// Paints the label of the index'th slot in the title axis band (rect): under the slot when
        /// vertical, the title's height above the band's bottom; beside it, after the title, when
        /// horizontal.
        /// </summary>
        public void PaintBarLabel(Graphics graphics, int index, ChartOrientation orientation, Brush brush, int barWidth, Rectangle rect, float titleHeight)
        {
            string text = _label.ToString();
            SizeF size = graphics.MeasureString(text, SystemFonts.DefaultFont);
            // Vertically centred under the slot 2 px below the band's top; horizontally moved past
            // the title's height and centred on the slot.
            PointF at = orientation == ChartOrientation.Vertical
                ? new PointF(rect.X + index * barWidth + (barWidth - size.Width) / 2, rect.Y + 2)
                : new PointF(rect.X + titleHeight, rect.Y + index * barWidth + (barWidth - size.Height) / 2);
            graphics.DrawString(text, SystemFonts.DefaultFont, brush, at);
        }

        /// <summary>
        /// The width of the label in pixels.
        /// </summary>
        public int BarNameSize(Graphics graphics)
        {
            // Rounded up so that a layout built from this width does not clip the label by a
            // fraction of a pixel.
            return (int)Math.Ceiling(graphics.MeasureString(_label.ToString(), SystemFonts.DefaultFont).Width);
        }

        #endregion

        #region IParameterDocumentUser

        /// <summary>
        /// A parameter that is absent, hidden or not numeric is treated as missing. A clone is kept
        /// so that this bar's subscription and polling are its own, and SecurityLevelChanged does
        /// the subscribing.
        /// </summary>
        public void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroup pollingGroup)
        {
            IBasicParameter parameter = paramDocument.Parameter(_toolParameterName.ParameterName);
            _parameterDoesNotExist = parameter == null || parameter.IsHidden || !(parameter.Descriptor.DataTypeDescriptor is INumericDescriptor);
            if (_parameterDoesNotExist)
            {
                BarChanged?.Invoke(this);
                return;
            }
            _parameter = parameter.Clone();
            SecurityLevelChanged(pollingGroup);
        }

        /// <summary>
        /// The parameter leaves the polling group and its handler is removed before it is dropped;
        /// the value and flag are reset so a later ParametersAvailable starts fresh.
        /// </summary>
        public void ParametersUnavailable(IParameterPollingGroup pollingGroup)
        {
            if (_parameter != null)
            {
                _parameter.RemoveFromPollingGroup(pollingGroup, this);
                _parameter.ValueUpdated -= ValueUpdated;
                _parameter = null;
            }
            _value = null;
            _parameterDoesNotExist = false;
        }

        public void SecurityLevelChanged(IParameterPollingGroup pollingGroup)
        {
            if (_parameter == null)
            {
                return;
            }
            // A restricted parameter is neither polled nor listened to; otherwise it is removed
            // first so that adding it back leaves it in the polling group only once.
            if (_parameter.IsReadRestricted)
            {
                _parameter.ValueUpdated -= ValueUpdated;
                _parameter.RemoveFromPollingGroup(pollingGroup, this);
            }
            else
            {
                _parameter.RemoveFromPollingGroup(pollingGroup, this);
                _parameter.ValueUpdated += ValueUpdated;
                _parameter.AddToPollingGroup(pollingGroup, this);
            }
            BarChanged?.Invoke(this);
        }

        private void ValueUpdated(IUpdateValue parameter)
        {
            float value;
            // Reads the stored clone rather than the argument. The value goes through its string
            // form in the current culture and is parsed back the same way; an unvalued parameter
            // or unparsable text gives null.
            _value = _parameter != null && _parameter.IsValued
                     && float.TryParse(_parameter.ValueAsString(null, CultureInfo.CurrentCulture), NumberStyles.Float, CultureInfo.CurrentCulture, out value)
                ? value : (float?)null;
        }

        public void Register(ParameterDocumentUserRegistry registrationService, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
        {
            registrationService.RegisterParameterDocumentUser(this, pollingGroupProvider);
        }

        public void Unregister(ParameterDocumentUserRegistry registrationService)
        {
            // Tolerates a null registry and one this bar was never registered with.
            if (registrationService != null && registrationService.IsRegistered(this))
            {
                registrationService.UnregisterParameterDocumentUser(this);
            }
        }

        #endregion

        public override string ToString()
        {
            return _label.ToString();
        }

        /// <summary>
        /// Only the parameter name and label go to the renderer; the live value does not.
        /// </summary>
        public override void Specify(IGraphRenderer formatter)
        {
            formatter.RenderBar(_toolParameterName, _label);
        }
    }
}
