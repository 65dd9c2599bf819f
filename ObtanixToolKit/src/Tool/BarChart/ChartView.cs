/*
 * Draws a live bar chart on a double-buffered panel: a dotted grid, threshold lines, reference
 * lines and one bar per entry in the bar collection, scaled between LowValue and HighValue. A 250
 * ms timer invalidates the panel on each tick, and the timer's Enabled flag is itself the
 * IsSampling state; while it is off, OnPaint draws only the grid. Register and Unregister pass the
 * parameter document registry on to the view and to its bars, thresholds and reference lines. Bars
 * and threshold lines get their colours back from the view through delegates to FindCurrentColor
 * and FindCurrentLineColor.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ColorRepresentations;
using System.ComponentModel.Design;
using Obtanix.Sid;

namespace Obtanix.ToolKit.Tool.BarChart
{
    internal class ChartView : Panel, IParameterDocumentUser, IParameterDocumentUserRegistryUser
    {
        private const float GridLineWidth = 1.0f;
        public const int DefaultSampleRate = 100;

        private System.ComponentModel.Container                     _components;
        /// <summary>
        /// Drives the periodic repaint; its Enabled flag is the backing state of IsSampling.
        /// </summary>
        private readonly Timer                                      _displayUpdateTimer = new Timer();
        /// <summary>
        /// Kept from Register so ParametersUnavailable can ask whether documents remain and
        /// Unregister knows there is something to undo.
        /// </summary>
        private ParameterDocumentUserRegistry                       _parameterDocumentRegistrationService;
        /// <summary>
        /// Last group given by ParametersAvailable; handed to bars and thresholds when they are
        /// removed from their lists.
        /// </summary>
        private IParameterPollingGroup                              _pollingGroup;
        /// <summary>
        /// Upper and lower ends of the value axis; when both are zero, neither the grid nor any
        /// threshold or reference line is drawn.
        /// </summary>
        private float                                               _maximumRange;
        private float                                               _minimumRange;
        /// <summary>
        /// Number of grid divisions, not a spacing in value units; zero or less turns the grid off.
        /// </summary>
        private float                                               _majorGrid;
        private BarCollection                                       _bars = new BarCollection();
        private ThresholdCollection                                 _thresholds = new ThresholdCollection();
        private ThresholdCollection                                 _referenceLines = new ThresholdCollection();
        private SerializableColor                                   _barColor;
        private bool                                                _displayBarValue;
        private ChartOrientation                                    _orientation;

        public ChartView()
        {
            InitializeComponent();

            BackColor = Color.Black;
            BorderStyle = BorderStyle.Fixed3D;

            // UserPaint with AllPaintingInWmPaint and DoubleBuffer puts all drawing in OnPaint
            // into an off-screen buffer, and ResizeRedraw repaints the whole panel when its size
            // changes.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw |
                ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);

            // Init the timer.
            _displayUpdateTimer.Interval = 250;
            // The timer starts stopped, so a new view does not sample until IsSampling is set.
            _displayUpdateTimer.Enabled = false;
            // Through the TimerEvent accessor this handler lands on the timer's Tick, so every
            // tick invalidates the panel.
            TimerEvent += UpdateDisplayTimerTicked;

            // These handlers attach to the collections present now; a collection assigned later
            // through Bars or Thresholds does not carry them.
            BarListChanged +=BarsListChanged;
            ThresholdListChanged += ThresholdsListChanged;
        }

        protected override void Dispose(bool disposing)
        {
            // The IsDisposed guard makes a repeated Dispose skip the cleanup, while base.Dispose
            // still runs each time.
            if (!IsDisposed)
            {
                if (disposing)
                {
                    if (_components != null)
                        _components.Dispose();

                    // Handlers come off through the same event accessors, so they are removed from
                    // the timer and from the collections currently held.
                    TimerEvent -= UpdateDisplayTimerTicked;
                    BarListChanged -= BarsListChanged;
                    ThresholdListChanged -= ThresholdsListChanged;

                    _displayUpdateTimer.Dispose();
                    _pollingGroup = null;
                }
            }
            base.Dispose(disposing);
        }

        #region Properties Non ReadOnly

        // Properties available at Design-Time
        public BarCollection Bars
        {
            get { return _bars; }
            set { _bars = value; }
        }

        public bool DisplayBarValue
        {
            get { return _displayBarValue; }
            set{ _displayBarValue = value;}
        }

        public ThresholdCollection Thresholds
        {
            get { return _thresholds; }
            set { _thresholds = value; }
        }

        public ThresholdCollection ReferenceLines
        {
            get { return _referenceLines; }
            set { _referenceLines = value; }
        }

        public float HighValue
        {
            get{ return _maximumRange;}
            set
            {
                _maximumRange = value;
                // Range changes repaint at once, whereas MajorGrid, BarColor and Orientation only
                // show on the next repaint.
                Invalidate();
            }
        }

        public float LowValue
        {
            get { return _minimumRange; }
            set
            {
                _minimumRange = value;
                Invalidate();
            }
        }

        public float MajorGrid
        {
            get { return _majorGrid; }
            set { _majorGrid = value; }
        }

        public SerializableColor BarColor
        {
            get { return _barColor; }
            set {_barColor = value;}
        }

        #endregion

        #region Properties ReadOnly

        // Properties NOT available at Design-Time
        [DefaultValue(false)]
        public bool IsSampling
        {
            get
            {
                // Sampling and the timer are one state: reading returns whether the timer runs.
                return _displayUpdateTimer.Enabled;
            }
            set
            {
                _displayUpdateTimer.Enabled = value;
                // Repaints immediately so bars and lines appear or vanish without waiting for a
                // tick, since OnPaint checks this flag.
                Invalidate();
            }
        }

        public ChartOrientation Orientation
        {
            get { return _orientation; }
            set { _orientation = value; }
        }

        #endregion

        #region IParameterDocumentUser Members

        private void InitializeComponent()
        {
            this._components = new System.ComponentModel.Container();
        }

        public void ParametersAvailable( IParameterDocument paramDocument, IParameterPollingGroup pollingGroup )
        {
            // Kept so bars and thresholds removed from their lists later can be told which group
            // they leave.
            _pollingGroup = pollingGroup;
            _displayUpdateTimer.Enabled = IsSampling;
        }

        public void ParametersUnavailable( IParameterPollingGroup pollingGroup )
        {
            // Sampling stops only when there is no registry or the registry holds no parameter
            // documents; otherwise the timer keeps running.
            if (( _parameterDocumentRegistrationService == null ) || _parameterDocumentRegistrationService.ContainsParameterDocuments == false)
            {
                _displayUpdateTimer.Enabled = false;
            }
            
        }

        public void SecurityLevelChanged(IParameterPollingGroup pollingGroup)
        {
            // Only a repaint is triggered; no state of the view changes here.
            Invalidate();
        }

        #endregion

        #region IParameterDocumentUserRegistryUser Members

        public void Register( ParameterDocumentUserRegistry registrationService,
            ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
        {
            // Stored first so ParametersUnavailable and Unregister can see the registry.
            _parameterDocumentRegistrationService = registrationService;

            // Register ourself
            registrationService.RegisterIndependentParameterDocumentUser(this, pollingGroupProvider );

            // Register the bars
            foreach (Bar bar in _bars)
            {
                // Every bar, threshold and reference line registers with the same registry and
                // polling group provider; only the items in the collections at this moment are
                // registered.
                bar.Register( registrationService, pollingGroupProvider );
            }

            foreach (Threshold threshold in _thresholds)
            {
                threshold.Register( registrationService, pollingGroupProvider );
            }

            foreach (Threshold referenceLine in _referenceLines)
            {
                referenceLine.Register( registrationService, pollingGroupProvider );
            }
        }

        public void Unregister( ParameterDocumentUserRegistry registrationService )
        {
            // Without a prior Register there is nothing to undo; clearing the field at the end
            // also makes a second Unregister return here.
            if (_parameterDocumentRegistrationService == null)
                return;

            // Unregister ourself
            _parameterDocumentRegistrationService.UnregisterIndependentParameterDocumentUser(this);

            // Unregister the bars
            foreach (Bar bar in _bars)
            {
                // The view itself leaves the stored registry, while its items are unregistered
                // from the registry passed in.
                bar.Unregister(registrationService);
            }

            foreach (Threshold threshold in _thresholds)
            {
                threshold.Unregister( registrationService );
            }

            foreach (Threshold referenceLine in _referenceLines)
            {
                referenceLine.Unregister( registrationService );
            }

            _parameterDocumentRegistrationService = null;
        }

        #endregion

        public ParameterName ParameterName
        {
            // Always null: the view as a whole is not bound to one parameter.
            get { return null; }
        }

        #region Public Methods

        public Bar AddBar(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor, IDescriptorProvider descriptorProvider, string label)
        {
            // BarsListChanged acts only on deletions, so adding a bar does not by itself repaint
            // the view.
            Bar item = new Bar(toolParameterName, parameterDescriptor, descriptorProvider, label);
            _bars.Add(item);
            return item;
        }

        public Bar AddBar(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor, IDescriptorProvider descriptorProvider)
        {
            // The label defaults to the application's default identifier for this parameter name,
            // converted to text.
            return AddBar(
                toolParameterName,
                parameterDescriptor,
                descriptorProvider,
                ApplicationProperties.Singleton.DefaultParameterIdentifier(toolParameterName).ToString()
                );
        }

        #endregion

        #region Events

        public event EventHandler TimerEvent
        {
            // Forwarded straight to the timer's Tick, so subscribers run on each 250 ms tick while
            // sampling.
            add { _displayUpdateTimer.Tick += value; }
            remove{ _displayUpdateTimer.Tick -= value;}
        }

        public event BarCollection.BarListChangedEventHandler BarListChanged
        {
            // Subscribes to whichever collection _bars holds at the moment of the call.
            add { _bars.ListChanged += value; }
            remove { _bars.ListChanged -= value; }
        }

        public event ThresholdCollection.ThresholdListChangedEventHandler ThresholdListChanged
        {
            add{ _thresholds.ListChanged += value; }
            remove { _thresholds.ListChanged -= value; }
        }

        public event ThresholdCollection.ThresholdListChangedEventHandler ReferenceLinesListChanged
        {
            add { _referenceLines.ListChanged += value; }
            remove { _referenceLines.ListChanged -= value; }
        }

        private void UpdateDisplayTimerTicked(object sender, EventArgs args)
        {
            Invalidate();
        }

        private void BarsListChanged(object sender, ListChangedEventArgs e)
        {
            // Only deletions matter: the removed bar gets ParametersUnavailable with the current
            // polling group, which is null until ParametersAvailable has run, and the chart
            // redraws without it.
            if (e.ListChangedType == ListChangedType.ItemDeleted)
            {
                e.BarItem.ParametersUnavailable( _pollingGroup );
                Invalidate();
            }
        }

        private void ThresholdsListChanged(object sender, ListChangedEventArgs e)
        {
            if (e.ListChangedType == ListChangedType.ItemDeleted)
            {
                e.ThresholdItem.ParametersUnavailable( _pollingGroup );
                Invalidate();
            }
        }

        #endregion
        
        #region Paint Methods
            
        protected override void OnPaint(PaintEventArgs pe)
        {
            base.OnPaint(pe);
            PaintGrid(pe.Graphics);
            // Threshold and reference lines are drawn before the bars, so the bars paint over
            // them.
            if (IsSampling)
            {
                PaintThresholdsReferenceLines( pe.Graphics, _thresholds);
                PaintThresholdsReferenceLines( pe.Graphics, _referenceLines);
                PaintBars(pe.Graphics);
            }
        }

        /// <summary>
        /// Starts from BarColor and lets each threshold whose value lies within LowValue..HighValue
        /// decide, in collection order, whether to replace the colour; lastValuePainted starts at
        /// LowValue and is carried between thresholds by reference. With no threshold in range,
        /// BarColor comes back unchanged.
        /// </summary>
        private SerializableColor FindCurrentColor(float value)
        {
            // Set the default color	
            SerializableColor     barColor = _barColor;

            // Next we find the color based on the thresholds
            float                 lastValuePainted = _minimumRange;
            foreach (Threshold t in _thresholds)
            {
                if ((t.Value >= _minimumRange) && (t.Value <= _maximumRange))
                {
                    barColor = t.CheckThresholdColor(value, ref lastValuePainted, barColor);
                }
            }
            return barColor;
        }

        /// <summary>
        /// Same walk as FindCurrentColor but through CheckThresholdLineColor; passed as the
        /// delegate for lines whose LineColor setting is not AboveColor.
        /// </summary>
        private SerializableColor FindCurrentLineColor(float value)
        {
            // Set the default color	
            SerializableColor barColor = _barColor;

            // Next we find the color based on the thresholds
            float lastValuePainted = _minimumRange;
            foreach (Threshold t in _thresholds)
            {
                if ((t.Value >= _minimumRange) && (t.Value <= _maximumRange))
                {
                    barColor = t.CheckThresholdLineColor(value, ref lastValuePainted, barColor);
                }
            }
            return barColor;
        }

        public int GetMaxThresholdNameWidth(Graphics graphics)
        {
            // Widest threshold label measured with the given Graphics, or 0 for an empty
            // collection; the two methods below do the same for reference lines and bar names.
            int maxReturnVal = 0;
            int thisWidth;
            foreach (Threshold threshold in _thresholds)
            {
                thisWidth = threshold.LableSize(graphics);
                if (thisWidth > maxReturnVal)
                {
                    maxReturnVal = thisWidth;
                }
              
            }
            return maxReturnVal;
        }

        public int GetMaxReferenceLineNameWidth(Graphics graphics)
        {
            int maxReturnVal = 0;
            int thisWidth;
            foreach (Threshold referenceLine in _referenceLines)
            {
                thisWidth = referenceLine.LableSize(graphics);
                if (thisWidth > maxReturnVal)
                {
                    maxReturnVal = thisWidth;
                }
            }
            return maxReturnVal;
        }

        public int GetMaxParameterNameWidth(Graphics graphics)
        {
            int maxReturnVal = 0;
            int thisWidth;
            foreach (Bar bar in _bars)
            {
                thisWidth = bar.BarNameSize(graphics);
                if (thisWidth > maxReturnVal)
                {
                    maxReturnVal = thisWidth;
                }

            }
            return maxReturnVal;
        }

        private void PaintGrid(Graphics graphics)
        {
            // The grid needs a positive division count and a range whose ends are not both zero.
            if ((_majorGrid > 0) && ((_maximumRange != 0) || (_minimumRange != 0)))
            {
                Pen penGrid = new Pen(System.Drawing.Color.Gray, GridLineWidth);
                penGrid.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                
                if(_orientation.Equals(ChartOrientation.Vertical))
                {
                    // Vertical charts get horizontal lines: Height 200 with MajorGrid 4 gives
                    // spacing 50 and lines at 50, 100 and 150. The loop stops below MajorGrid, so
                    // a fractional 2.5 gives two lines.
                    float verSpacer = (this.Height /  _majorGrid);
                    for(int i = 1; i<_majorGrid; i++)
                    {
                        graphics.DrawLine(penGrid,0, ((verSpacer*i)), ClientRectangle.Width, ((verSpacer*i)));
                    }            
                }
                else
                {
                    // Horizontal charts get vertical lines: Width 300 with MajorGrid 3 gives lines
                    // at 100 and 200.
                    float horSpacer = (this.Width /  _majorGrid);
                    for(int i = 1; i<_majorGrid; i++)
                    {
                        graphics.DrawLine(penGrid,((horSpacer*i)),0, ((horSpacer*i)),this.ClientRectangle.Height);
                    }
                }
                // The pen is created per paint and released here.
                penGrid.Dispose(); 
            }
        }

        private void PaintThresholdsReferenceLines(Graphics graphics, ThresholdCollection thresholdCollection)
        {
            // This check and the one below come before any transform is applied, so the early
            // returns need no ResetTransform.
            if(_maximumRange == 0 && _minimumRange == 0)
            {
                return;
            }
            // Subtracting large floats can overflow to infinity, and NaN bounds give NaN; either
            // would make the scale below meaningless, so drawing is skipped.
            float range = _maximumRange - _minimumRange;

            // Test for NaN and Infinity values
            if (Single.IsInfinity(range) || Single.IsNaN(range))
            {
                return;
            }
            
            if(_orientation.Equals(ChartOrientation.Vertical))
            {
                float verScale = Convert.ToSingle(Height)/range;
                // Both calls prepend, so a point is scaled first and then moved: a value y maps to
                // (y + HighValue) × verScale pixels. With Height 200, LowValue 0 and HighValue
                // 100, verScale is 2, y = -100 lands at 0 and y = 0 lands at 200.
                graphics.TranslateTransform(0, _maximumRange *verScale, System.Drawing.Drawing2D.MatrixOrder.Prepend);
                graphics.ScaleTransform(1, verScale, System.Drawing.Drawing2D.MatrixOrder.Prepend);

                foreach (Threshold threshold in thresholdCollection)
                {
                    if ((threshold.Value <= _maximumRange) && (threshold.Value >= _minimumRange))
                    {
                        // A line set to AboveColor is drawn in that fixed colour; any other
                        // setting makes the line ask FindCurrentLineColor.
                        if (threshold.LineColor.Equals(Threshold.ThresholdLineColor.AboveColor))
                        {
                            threshold.DrawThresholdLine(graphics, _orientation, ClientRectangle, threshold.AboveColor);
                        }
                        else
                        {
                            threshold.DrawThresholdLine(graphics, _orientation, ClientRectangle, new Threshold.FindCurrentLineColorDelegate(FindCurrentLineColor));
                        }
                    }
                }
            }
            else
            {
                float horScale = Convert.ToSingle(Width)/range;
                // Here a value x maps to Width − (HighValue − x) × horScale, which puts HighValue
                // at the right edge and LowValue at the left. With Width 300 and range 0..100,
                // horScale is 3 and x = 50 lands at 150.
                graphics.TranslateTransform(Width - _maximumRange*horScale, 0, System.Drawing.Drawing2D.MatrixOrder.Prepend);
                graphics.ScaleTransform(horScale, 1, System.Drawing.Drawing2D.MatrixOrder.Prepend);
                foreach (Threshold threshold in thresholdCollection)
                {
                    if ((threshold.Value <= _maximumRange) && (threshold.Value >= _minimumRange))
                    {
                        if (threshold.LineColor.Equals(Threshold.ThresholdLineColor.AboveColor))
                        {
                            threshold.DrawThresholdLine(graphics, _orientation, ClientRectangle, threshold.AboveColor);
                        }
                        else
                        {
                            threshold.DrawThresholdLine(graphics, _orientation, ClientRectangle, new Threshold.FindCurrentLineColorDelegate(FindCurrentLineColor));
                        }
                    }
                }
            }
            // OnPaint calls this method twice on the same Graphics; without the reset, the
            // reference lines would also be drawn through the thresholds' transform, and the bars
            // through both.
            graphics.ResetTransform();
        }
                   
        private void PaintBars(Graphics graphics)
        {
            // Returning on an empty list also keeps the divisions below from dividing by zero.
            if (_bars.Count == 0)
                return;

            Point barLocation = this.Location;
            // Built from Location, the panel's position in its parent, plus its own size, not from
            // ClientRectangle.
            Rectangle barInformationRectangle = new Rectangle(barLocation.X, Location.Y, this.Width, this.Height);
            int barWidth;

            // Integer division: a width of 250 with 3 bars gives 83-pixel slots and 1 pixel left
            // over.
            if (_orientation.Equals(ChartOrientation.Vertical))
            {
                // Bar Width for vertical bars includes the names and horizontal divider bars
                barWidth = Width /  _bars.Count;
            }
            else
            {
                // Bar Width for horizontal bars includes the the vertical divider bars
                barWidth = Height /  _bars.Count;

            }

            for (int i = 0; i < _bars.Count; i++)
            {
                // Each bar receives its index, the slot size, the range and a delegate to
                // FindCurrentColor, so its colour follows the thresholds.
                _bars[i].PaintBar(graphics, i, _displayBarValue, _orientation, barWidth, _maximumRange, _minimumRange, ClientRectangle, barInformationRectangle, new Bar.FindCurrentColorDelegate(FindCurrentColor));
            }
        }

        #endregion
    }
}
