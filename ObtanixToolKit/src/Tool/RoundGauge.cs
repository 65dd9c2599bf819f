using System;
using System.Windows.Forms;
using System.ComponentModel;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Tool
{
    #region Class Documentation

    /// <summary>
    /// A round analog gauge control.
    /// </summary>

    #endregion

    public class RoundGauge : UserControl, IParameterDocumentUser, IParameterDocumentUserRegistryUser, IDeviceAssociate
    {
        #region Fields and Supporting Types

        private const int ArcSweepAngle = 270;

        private System.ComponentModel.Container _components = null;

        private float _minValue;
        private System.Drawing.Point _needleOrigin;
        private System.Drawing.Rectangle _gaugeRec;

        private Obtanix.ToolKit.ColorRepresentations.SerializableColor _sweepColor = SweepDefaultColor;
        private Obtanix.ToolKit.ColorRepresentations.SerializableColor _needleColor = NeedleDefaultColor;
        private Obtanix.ToolKit.Gradients.SerializableGradient _faceFill = GaugeFaceDefaultFill;
        private Obtanix.ToolKit.ColorRepresentations.SerializableColor _foregroundColor = ForegroundDefaultColor;
        private bool _isSecurityLocked;
        private Obtanix.DataAccess.IBasicParameter _parameter;

        readonly private System.Drawing.Font _textFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25f);

        private Obtanix.ToolKit.Tool.ReferenceLine.ReferenceLineCollection _referenceLines = new ReferenceLine.ReferenceLineCollection();
        private float _maxValue = 100.0f;
        private float _multiplier = 1.0f;
        private string _units = "?";
        private int _majorTickLength = 8;
        private int _minorTickLength = 5;
        private int _sweepWidth = 5;
        private int _numMajorTicks = 10;
        private int _numMinorTicks = 20;
        private int _needleCenterWidth = 5;
        private DataAccess.ToolParameterName _toolParameterName = new ToolParameterName(null, Sid.Descriptors.ParameterName.NullParameterName);
        private int _decimalPlaces = 1;
        #endregion

        public static readonly Obtanix.ToolKit.ColorRepresentations.SerializableColor NeedleDefaultColor = new Obtanix.ToolKit.ColorRepresentations.SerializableColor(System.Drawing.Color.Red);
        public static readonly Obtanix.ToolKit.ColorRepresentations.SerializableColor ForegroundDefaultColor = new Obtanix.ToolKit.ColorRepresentations.SerializableColor(System.Drawing.Color.Black);
        private static readonly  Obtanix.ToolKit.ColorRepresentations.SerializableColor GaugeFaceDefaultColor = new Obtanix.ToolKit.ColorRepresentations.SerializableColor(System.Drawing.Color.White);
        public static readonly Obtanix.ToolKit.Gradients.SerializableGradient GaugeFaceDefaultFill = new Obtanix.ToolKit.Gradients.SerializableLinearGradient(new System.Windows.Point(1, 1), new System.Windows.Point(2, 2), GaugeFaceDefaultColor, GaugeFaceDefaultColor);
        public static readonly Obtanix.ToolKit.ColorRepresentations.SerializableColor SweepDefaultColor = new Obtanix.ToolKit.ColorRepresentations.SerializableColor(System.Drawing.Color.SteelBlue);

        #region Constructor

        /// <summary>
        /// Creates a new instance of the RoundGauge class.
        /// </summary>
        public RoundGauge()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();

            // perform additional initialization here
            SetupDrawing();
            ResizeEventProcessor(this, EventArgs.Empty);
        }
        
        #endregion

        #region Dispose Method
        /// <summary>
        /// Releases all resources used by this UserControl.
        /// </summary>
        /// <param name="disposing">
        /// Indicates if Dispose was called to free resources.
        /// </param>
        /// <remarks>
        /// Dispose should only be called by code and not by the
        /// Garbage Collector. Therefore, disposing will be true if this is a
        /// user call and false if from the garbage collector.
        /// </remarks>
        override protected void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                if (disposing)
                {
                    _textFont.Dispose();
                    if (_components != null)
                    {
                        _components.Dispose();
                    }
                    // Detaches from the parameter and its polling group so the parameter no longer
                    // calls back into a disposed control. The null polling-group singleton stands
                    // in for the group, which is not held here.
                    ParametersUnavailable(NullParameterPollingGroup.Singleton);
                }
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify the contents of this method
        /// with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Name = "NeedleGauge";
            this.Size = new System.Drawing.Size(180, 180);
        }
        #endregion

        #region Serialized Properties
        /// <summary>
        /// Gets or sets the name of the device this control is associated with.
        /// </summary>
        public DeviceName DeviceName
        {
            get { return _toolParameterName.DeviceName; }
            set { _toolParameterName.DeviceName = value; }
        }
        /// <summary>
        /// Gets or sets the name of the control's target parameter.
        /// </summary>
        /// <remarks>Retruns NullParameterName if no parameter</remarks>
        public ParameterName ParameterName
        {
            get { return _toolParameterName.ParameterName; }
            set { _toolParameterName.ParameterName = value; }
        }            
        /// <summary>
        /// Gets or sets the reference line collection associated with this instance.
        /// </summary>
        public Obtanix.ToolKit.Tool.ReferenceLine.ReferenceLineCollection ReferenceLines
        {
            get { return _referenceLines; }
            set { _referenceLines = value; }
        }

        /// <summary>
        /// Gets or sets the maximum value of the gauge.
        /// </summary> 
        /// <remarks>Units correspond to RoundGauge units.</remarks>
        public float MaximumValue
        {
            get { return _maxValue; }
            set
            {
                // Setting the maximum equal to the current minimum is ignored, which keeps the
                // range non-zero for AngleAtValue. The comparison is exact float equality, so a
                // maximum below the minimum is still accepted and reverses the scale.
                if (value != _minValue)
                { //ignore ==
                    _maxValue = value;
                }
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the minimum value of the gauge.
        /// </summary> 
        /// <remarks>Units correspond to RoundGauge units.</remarks>
        public float MinimumValue
        {
            get { return _minValue; }
            set
            {
                // Mirrors MaximumValue, so the minimum never equals the maximum.
                if (value != _maxValue)
                { //ignore ==
                    _minValue = value;
                }
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the multiplier associated with the unit text.
        /// </summary>
        public float Multiplier
        {
            get { return _multiplier; }
            set
            {
                _multiplier = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the measurement units text associated with this instance.
        /// </summary>
        public string Units
        {
            get { return _units; }
            set
            {
                _units = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the color the sweep system uses to show the current value.
        /// </summary>
        public Obtanix.ToolKit.ColorRepresentations.SerializableColor SweepColor
        {
            get { return _sweepColor; }
            set
            {
                _sweepColor = value;
                Invalidate();
            }
        }
        /// <summary>
        /// Gets or sets the color the needle of needle gauge.
        /// </summary>
        public Obtanix.ToolKit.ColorRepresentations.SerializableColor NeedleColor
        {
            get { return _needleColor; }
            set
            {
                _needleColor = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the color the text and marks of the gauge.
        /// </summary>
        public Obtanix.ToolKit.ColorRepresentations.SerializableColor ForegroundColor
        {
            get { return _foregroundColor; }
            set
            {
                _foregroundColor = value;
                Invalidate();
            }
        }
        /// <summary>
        /// Gets or sets the brush for the face of this instance.
        /// </summary>
        public Obtanix.ToolKit.Gradients.SerializableGradient FaceFill
        {
            get { return _faceFill; }
            set
            {
                _faceFill = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the number of decimal places displayed on the gauge when the
        /// value is represented as a number.
        /// </summary>
        public int DecimalPlaces
        {
            get
            {
                return _decimalPlaces;
            }
            set
            {
                // Stores the value given, so the getter returns what was set.
                // Rounding in DrawTickText uses the stored value.
                _decimalPlaces = value;
                Invalidate();
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Occurs when the reference line collection changes.
        /// </summary>
        public event ReferenceLine.ReferenceLineCollection.ReferenceLineListChangedEventHandler ReferenceLineListChanged
        {
            add { _referenceLines.ListChanged += value; }
            remove { _referenceLines.ListChanged -= value; }
        }
        #endregion

        #region DoubleBuffered Class Constructor

        private void ResizeEventProcessor(System.Object myObject, EventArgs myEventArgs)
        {
            // Both the needle origin and the gauge rectangle are recomputed on Resize. The
            // constructor also calls this once, since the designer size is set in
            // InitializeComponent before the handler is attached.
            _needleOrigin = new System.Drawing.Point(ClientRectangle.Width / 2, ClientRectangle.Height / 2);
            // Inset by 2 pixels on every side so that the 1-pixel outline is not clipped at the
            // control edge.
            _gaugeRec = new System.Drawing.Rectangle(2, 2, ClientRectangle.Width - 4, ClientRectangle.Height - 4);
        }

        private void SetupDrawing()
        {
            // Double buffering with all painting done in WM_PAINT avoids flicker on every value
            // update, and ResizeRedraw repaints the whole face when the size changes.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
            this.Resize += new EventHandler(ResizeEventProcessor);
        }
        #endregion

        #region Drawing Routines

        /// <summary>
        /// Manages drawing the gauge
        /// </summary>
        /// <remarks>
        /// We use anti aliasing to make the display look smooth - no staircases!
        /// </remarks>
        protected override void OnPaint(PaintEventArgs pe)
        {
            pe.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

            System.Drawing.Pen transparentWhitePen = new System.Drawing.Pen(System.Drawing.SystemColors.Control);

            // The needle is painted in OnPaint, on top of the background pass that draws the face,
            // ticks and labels.
            DrawNeedle(pe.Graphics, transparentWhitePen);

            transparentWhitePen.Dispose();

            base.OnPaint(pe);
        }

        /// <summary>
        /// Manages drawing the background.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs pe)
        {
            // Forces the control colour on every background paint, whatever the container sets.
            BackColor = System.Drawing.SystemColors.Control;

            base.OnPaintBackground(pe);

            pe.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

            System.Drawing.Pen transparentWhitePen = new System.Drawing.Pen(System.Drawing.SystemColors.Control);

            // Text is grey while disabled, which is the state after ParametersUnavailable or
            // before any parameter arrives. The brushes created here and in DrawNeedle are not
            // disposed.
            System.Drawing.Brush drawingBrush = (Enabled) ? new System.Drawing.SolidBrush(_foregroundColor.DrawingColor) : new System.Drawing.SolidBrush(System.Windows.Forms.ControlPaint.ContrastControlDark);

            DrawCircle(pe.Graphics, transparentWhitePen);

            DrawMajorTicks(pe.Graphics, transparentWhitePen);
            DrawSweep(pe.Graphics, transparentWhitePen);

            // Tick labels and units are hidden while the parameter is read-restricted, but the
            // face, ticks and sweep are still drawn.
            if (!_isSecurityLocked)
            {
                DrawTickText(pe.Graphics, drawingBrush);
                DrawUnitsText(pe.Graphics, drawingBrush);
            }

            transparentWhitePen.Dispose();
        }

        /// <summary>
        /// Draws the background of the gauge.
        /// </summary>
        private void DrawCircle(System.Drawing.Graphics graphics, System.Drawing.Pen drawingPen)
        {
            System.Drawing.Rectangle backgroundRec = new System.Drawing.Rectangle(_gaugeRec.Left, _gaugeRec.Top, _gaugeRec.Width, _gaugeRec.Height);
            graphics.FillEllipse((Enabled) ? _faceFill.GetDrawingBrush(backgroundRec) : System.Drawing.SystemBrushes.Control, backgroundRec);
            drawingPen.Width = 1.0f;
            drawingPen.Color = (Enabled) ? System.Drawing.Color.Black : System.Windows.Forms.ControlPaint.ContrastControlDark;
            graphics.DrawEllipse(drawingPen, _gaugeRec.Left, _gaugeRec.Top, _gaugeRec.Width, _gaugeRec.Height);
        }

        /// <summary>
        /// Draws the sweep around the inside of the round gauge.
        /// </summary>
        private void DrawSweep(System.Drawing.Graphics graphics, System.Drawing.Pen drawingPen)
        {
            // Inset to the middle of the pen stroke. With the defaults this is 8 + 5 / 2 = 10
            // pixels, using integer division.
            int circleWidth = _majorTickLength + _sweepWidth / 2;
            drawingPen.Width = _sweepWidth;
            drawingPen.Color = (Enabled) ? _sweepColor.DrawingColor : System.Windows.Forms.ControlPaint.ContrastControlDark;
            // Starts at 135 degrees in the DrawArc convention, which is the lower left, and runs
            // 270 degrees. AngleAtValue uses the same span, so the ticks, the needle and this arc
            // agree. The arc is inset by circleWidth so that the pen, centred on the path, sits
            // inside the major tick band.
            graphics.DrawArc(drawingPen, _gaugeRec.Left + circleWidth, _gaugeRec.Top + circleWidth, _gaugeRec.Width - (circleWidth * 2), _gaugeRec.Height - (circleWidth * 2), 135, ArcSweepAngle);
            DrawReferenceLineSegements(graphics, drawingPen, circleWidth);
        }

        /// <summary>
        /// Draws the reference line segments on the sweep.
        /// </summary>
        private void DrawReferenceLineSegements(System.Drawing.Graphics graphics, System.Drawing.Pen drawingPen, int circleWidth)
        {
            if (!Enabled || _referenceLines.Count == 0)
            {
                return;
            }

            System.Collections.Generic.SortedList<float, Obtanix.ToolKit.ColorRepresentations.SerializableColor> redlines = new System.Collections.Generic.SortedList<float, ToolKit.ColorRepresentations.SerializableColor>();
            foreach (ReferenceLine.ReferenceLine referenceLine in _referenceLines)
            {
                // Lines outside the gauge range are skipped, so no segment starts past either end
                // of the sweep.
                if ((referenceLine.Value >= _minValue) && (referenceLine.Value <= _maxValue))
                {
                    if (referenceLine.Type.Equals(ReferenceLine.ReferenceLine.ReferenceLineType.Constant))
                    {
                        // Only the first line added for a given value keeps its colour, because
                        // SortedList.Add throws on a duplicate key. The key here is ConstantValue,
                        // but the range test above used Value.
                        if (!redlines.ContainsKey(referenceLine.ConstantValue.Value))
                        {
                            redlines.Add(referenceLine.ConstantValue.Value, referenceLine.ReferenceLineColor);
                        }
                    }
                    else if (!(referenceLine.ParameterDoesNotExist || referenceLine.IsValued == false))
                    {
                        if (!redlines.ContainsKey(referenceLine.Value))
                        {
                            redlines.Add(referenceLine.Value, referenceLine.ReferenceLineColor);
                        }
                    }
                }
            }

            foreach (System.Collections.Generic.KeyValuePair<float, Obtanix.ToolKit.ColorRepresentations.SerializableColor> pair in redlines)
            {
                float end = System.Convert.ToSingle(AngleInDegrees(pair.Key));
                drawingPen.Color = pair.Value.DrawingColor;

                float arcSweepAngle = System.Convert.ToSingle(AngleInDegrees(_maxValue)) - end;
                // A line at or very near the maximum would give a zero or near-zero sweep, so no
                // arc is drawn for it.
                if (arcSweepAngle > .1)
                {
                    // Draws from the line's value up to the maximum in the line's colour, so each
                    // segment covers the ones below it. Because the SortedList is iterated in
                    // ascending key order, the higher lines are painted last and stay visible. The
                    // +180 converts this class's angle convention into the DrawArc one, which
                    // starts at three o'clock and turns clockwise.
                    graphics.DrawArc(drawingPen, _gaugeRec.Left + circleWidth, _gaugeRec.Top + circleWidth, _gaugeRec.Width - (circleWidth * 2), _gaugeRec.Height - (circleWidth * 2), end + 180, System.Convert.ToSingle(AngleInDegrees(_maxValue)) - end);
                }
            }
        }

        /// <summary>
        /// Draws the needle disregarding whether it is in a valued state.
        /// </summary>
        private void DrawNeedle(System.Drawing.Graphics graphics, System.Drawing.Pen drawingPen)
        {
            drawingPen.Color = (Enabled) ? _needleColor.DrawingColor : System.Windows.Forms.ControlPaint.ContrastControlDark;
            drawingPen.Width = 2;

            // Shortens the needle by 12 pixels so that its tip stops inside the ticks.
            int radialOffset = 12;
            float needleValue = _minValue;
            // The needle line is drawn only for a readable, valued, numeric parameter. In every
            // other case only the centre hub is drawn, so the gauge shows no stale or restricted
            // value.
            if ((_parameter != null) && _parameter.IsValued && !_isSecurityLocked && _parameter.TextValue.IsNumeric)
            {
                needleValue = _parameter.TextValue.AsFloat();
                // Returns before the hub is drawn, so a NaN or infinite value leaves no needle and
                // no hub.
                if (float.IsNaN(needleValue) || float.IsInfinity(needleValue))
                {
                    return;
                }
                else
                {
                    // Clamped so the needle never points into the gap below the arc.
                    if (needleValue < _minValue)
                    {
                        needleValue = _minValue;
                    }
                    else if (needleValue > _maxValue)
                    {
                        needleValue = _maxValue;
                    }
                    System.Drawing.Point point = CoordinateAtValue(needleValue, radialOffset);
                    graphics.DrawLine(drawingPen, point.X, point.Y, _needleOrigin.X, _needleOrigin.Y);
                }
            }
            System.Drawing.SolidBrush drawingBrush = (Enabled) ? new System.Drawing.SolidBrush(_needleColor.DrawingColor) : new System.Drawing.SolidBrush(System.Windows.Forms.ControlPaint.ContrastControlDark);
            graphics.FillEllipse(drawingBrush, _needleOrigin.X - _needleCenterWidth, _needleOrigin.Y - _needleCenterWidth, _needleCenterWidth * 2, _needleCenterWidth * 2);
        }

        private void DrawMajorTicks(System.Drawing.Graphics graphics, System.Drawing.Pen drawingPen)
        { 
            drawingPen.Color = (Enabled) ? _foregroundColor.DrawingColor : System.Windows.Forms.ControlPaint.ContrastControlDark;
            drawingPen.Width = 1.0f;

            System.Drawing.Point tickStart, tickEnd;

            float totalRange = _maxValue - _minValue;
            float tickIncrement = totalRange / _numMajorTicks;

            // Uses <= so that there are numMajorTicks + 1 marks, including both ends. With the
            // defaults, a range of 0 to 100 gives 11 ticks, 10 apart.
            for (int i = 0; i <= _numMajorTicks; i++)
            {
                tickStart = CoordinateAtValue((i * tickIncrement) + _minValue, 0);
                tickEnd = CoordinateAtValue((i * tickIncrement) + _minValue, (int)(_majorTickLength + (_sweepWidth * .75)));
                graphics.DrawLine(drawingPen, tickStart.X, tickStart.Y, tickEnd.X, tickEnd.Y);
            }
        }

        private void DrawMinorTicks(System.Drawing.Graphics graphics, System.Drawing.Pen drawingPen)
        {
            drawingPen.Color = (Enabled) ? System.Drawing.Color.Black : System.Windows.Forms.ControlPaint.ContrastControlDark;
            drawingPen.Width = 1.0f;

            System.Drawing.Point tickStart, tickEnd;

            float totalRange = _maxValue - _minValue;
            float tickIncrement = totalRange / _numMinorTicks;

            for (int i = 1; i <= _numMinorTicks; i += 2)
            {
                tickStart = CoordinateAtValue((i * tickIncrement) + _minValue, 0);
                tickEnd = CoordinateAtValue((i * tickIncrement) + _minValue, _minorTickLength);
                graphics.DrawLine(drawingPen, tickStart.X, tickStart.Y, tickEnd.X, tickEnd.Y);
            }
        }

        private void DrawTickText(System.Drawing.Graphics graphics, System.Drawing.Brush drawingBrush)
        {
            float totalRange = _maxValue - _minValue;
            float tickIncrement = totalRange / _numMajorTicks;

            string textString = string.Empty;
            System.Drawing.Point textPoint;
            float tickValue;

            for (int i = 0; i <= _numMajorTicks; i++)
            {
                // Rounds using the property value. Math.Round accepts at most 15 digits and throws
                // outside 0 to 15.
                tickValue = (float)System.Math.Round((i * tickIncrement) + _minValue, DecimalPlaces);
                // Labels are divided by the multiplier, and the units text shows "x multiplier",
                // so the label times the multiplier gives the scale value. A multiplier of zero
                // would produce infinity labels.
                textString = (_multiplier != 1.0f) ? (tickValue / _multiplier).ToString() : tickValue.ToString();
                textPoint = TextCoordinateAtValue(graphics, tickValue, textString, 0);
                graphics.DrawString(textString, _textFont, drawingBrush, textPoint);
            }
        }

        private void DrawUnitsText(System.Drawing.Graphics graphics, System.Drawing.Brush drawingBrush)
        {
            string unitString = (_multiplier != 1.0f) ? _units + " x " + _multiplier : _units;
            System.Drawing.SizeF unitStringSize = graphics.MeasureString(unitString, _textFont);
            // Places the units text below the hub at a distance of twice the text height plus the
            // hub radius.
            System.Drawing.Point unitPoint = new System.Drawing.Point((int)(_needleOrigin.X - (unitStringSize.Width / 2)), (int)(_needleOrigin.Y + ((unitStringSize.Height + _needleCenterWidth) * 2)));
            graphics.DrawString(unitString, _textFont, drawingBrush, unitPoint);
        }
        /// <summary>
        /// Calculates a coordinate for a specific value, with an offset from the center.
        /// </summary>
        private System.Drawing.Point CoordinateAtValue(float value, int radialOffset)
        {
            // Integer division of the width, so an odd width loses half a pixel. Only the width is
            // used, so on a non-square control the points follow a circle rather than the drawn
            // ellipse.
            double radius = (_gaugeRec.Width / 2) - radialOffset;
            double needleAngle = AngleAtValue(value);
            // The angle is measured from the left of the centre and turns clockwise on screen,
            // because both terms are subtracted from the radius. For example, 0 radians gives the
            // leftmost point and pi/2 gives the top.
            double x = radius - (System.Math.Cos(needleAngle) * radius);
            double y = radius - (System.Math.Sin(needleAngle) * radius);
            int xInt = (int)x + _gaugeRec.Left + radialOffset;
            int yInt = (int)y + _gaugeRec.Top + radialOffset;
            return new System.Drawing.Point(xInt, yInt);
        }
        /// <summary>
        /// Gets the angle in radians for a value.
        /// </summary>
        private double AngleAtValue(float value)
        {
            float totalRange = _maxValue - _minValue;
            // Range is never zero through the setters, since each refuses a value equal to the
            // other bound. Values outside the range give fractions below 0 or above 1 and angles
            // past the ends of the arc.
            double percentageDone = (value - _minValue) / totalRange;
            // Maps the value's fraction of the range onto 270 degrees of the 360, starting at -45
            // degrees. With min 0 and max 100, value 0 gives -45 degrees, 50 gives 90 degrees and
            // 100 gives 225 degrees. CoordinateAtValue negates both cos and sin, so -45 degrees
            // lands at the lower left and 225 degrees at the lower right, leaving the gap at the
            // bottom.
            double angle = (percentageDone * ((2 * System.Math.PI) - (System.Math.PI / 2))) - (System.Math.PI / 4);
            return angle;
        }

        private double AngleInDegrees(float value)
        {
            return ((180 / Math.PI) * AngleAtValue(value));
        }

        /// <summary>
        /// Calculates a coordinate for specific tick text marker, with an extra offset based on the size of the text.
        /// </summary>
        private System.Drawing.Point TextCoordinateAtValue(System.Drawing.Graphics graphics, float value, string text, int coordinateOffset)
        {
            System.Drawing.SizeF textSize = graphics.MeasureString(text, _textFont);
            double needleAngle = AngleAtValue(value);
            double xOffset = System.Math.Abs(System.Math.Cos(needleAngle) * (textSize.Width / 2));
            double yOffset = System.Math.Abs(System.Math.Sin(needleAngle) * (textSize.Height / 2));
            // Pulls each label inward by the tick band and by half its text extent along the
            // angle, so the label sits inside the ticks rather than over them.
            double radialOffset = (_gaugeRec.Width / 2) - coordinateOffset - xOffset - yOffset - (_majorTickLength + _sweepWidth);
            int x = (int)(_needleOrigin.X - (radialOffset * System.Math.Cos(needleAngle)) - (textSize.Width / 2));
            int y = (int)(_needleOrigin.Y - (radialOffset * System.Math.Sin(needleAngle)) - (textSize.Height / 2));
            return new System.Drawing.Point(x, y);
        }
        #endregion

        #region IParameterDocumentUserInterface implementation
        /// <summary>
        /// This function is called when parameters (i.e. Servlink Commands) are defined for this control.
        /// </summary>
        /// <param name="paramDocument">The IParameterDocument instance to which this control should listen.</param>
        /// <param name="pollingGroup">The polling group provided by the registry service.</param>
        public void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroup pollingGroup)
        {
            _parameter = paramDocument.Parameter(_toolParameterName.ParameterName);
            // Enabled is set before the checks, so an error state still shows as enabled with no
            // needle line, not greyed out.
            Enabled = true;

            // Hidden or missing parameters leave _parameter null, so painting falls back to the
            // bare hub and no events are attached.
            if ((_parameter == null) || _parameter.IsHidden)
            {
                SetInErrorState();
                return;
            }

            // Only float, integer and fixed-real descriptors are accepted, because the needle
            // needs a numeric value.
            if (!ParameterIsCompatible)
            {
                SetInErrorState();
                return;
            }

            // Units from the device override the designer text only when the parameter defines
            // them.
            if (_parameter.Units != null)
            {
                Units = _parameter.Units;
            }

            // Subscribes and joins polling through the security check, so a read-restricted
            // parameter is never polled.
            SecurityLevelChanged(pollingGroup);
        }

        /// <summary>
        /// This function is called when our current interface becomes unavailable.
        /// </summary>
        /// <param name="pollingGroup">The polling group provided by the registration service.</param>
        public void ParametersUnavailable(IParameterPollingGroup pollingGroup)
        {
            if (_parameter != null)
            {
                _parameter.ValueUpdated -= ValueUpdated;
                _parameter.RemoveFromPollingGroup(pollingGroup, this);
                _parameter = null;
            }
            Enabled = false;
            // Cleared so that a later ParametersAvailable starts unlocked until
            // SecurityLevelChanged decides.
            _isSecurityLocked = false;
        }

        /// <summary>
        /// This function is called when the security level changes and our command interface
        /// has been previously made available.
        /// </summary>
        /// <param name="pollingGroup">The polling group provided by the registration service.</param>
        public void SecurityLevelChanged(IParameterPollingGroup pollingGroup)
        {
            if (_parameter == null)
            {
                return;
            }

            _isSecurityLocked = _parameter.IsReadRestricted;
			// Unsubscribes and leaves polling while locked, and resubscribes when unlocked. A
			// repeated call while unlocked leaves polling first, so the membership is held only
			// once; the parameter ignores a ValueUpdated handler it already holds.
			if (_isSecurityLocked)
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
        }
        #endregion

        #region IParamDocumentUserRegistry implementation
        /// <summary>
        /// Registers this instance with a registry servile.
        /// </summary>
        /// <param name="registrationService">The registry service.</param>
        /// <param name="pollingGroupProvider">The polling group.</param>
        public void Register(Obtanix.DataAccess.ParameterDocumentUserRegistry registrationService, Obtanix.DataAccess.ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
        {
            registrationService.RegisterParameterDocumentUser(this, pollingGroupProvider);
            // Each reference line registers separately, because parameter-based lines need their
            // own parameter documents.
            foreach (Obtanix.ToolKit.Tool.ReferenceLine.ReferenceLine line in _referenceLines)
            {
                line.Register(registrationService, pollingGroupProvider);
            }
        }

        /// <summary>
        /// Unregisters this type with a registry service.
        /// </summary>
        /// <param name="registrationService">The registry service.</param>
        public void Unregister(Obtanix.DataAccess.ParameterDocumentUserRegistry registrationService)
        {
            registrationService.UnregisterParameterDocumentUser(this);
            foreach (Obtanix.ToolKit.Tool.ReferenceLine.ReferenceLine line in _referenceLines)
            {
                line.Unregister(registrationService);
            }
        }
        #endregion

        #region Private Methods
        private bool ParameterIsCompatible
        {
            get
            {
                IDataTypeDescriptor descriptor = _parameter.Descriptor.DataTypeDescriptor;
                return ((descriptor is FloatDescriptor) || (descriptor is IntegerDescriptor) || (descriptor is FixedRealDescriptor));
            }
        }

        private void SetInErrorState()
        {
            // Only the reference is dropped. No handler was attached before this point, so nothing
            // is left to detach.
            _parameter = null;
            _isSecurityLocked = false;
        }

        private void ValueUpdated(IUpdateValue parameter)
        {
            // Only invalidates; the new value is read again from _parameter during the next paint.
            Invalidate();
        }
        #endregion
    }
}
