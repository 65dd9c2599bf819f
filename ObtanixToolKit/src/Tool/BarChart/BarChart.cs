/*
 * A Windows Forms control that lays out a bar chart. A ChartView child draws the bars, while
 * TitleAxisPaint and GridAxisPaint paint the parameter-name axis and the value/grid axis on this
 * control's own surface, in the gaps around that child. Most properties forward to ChartView or to
 * the painters, check their input, and raise a matching Changed event. Add dereferences the
 * registry stored by Register, so Register must run first. On every paint the chart's position and
 * size are worked out again from measured text widths, and both axes are drawn into the strips
 * that are left.
 */
namespace Obtanix.ToolKit.Tool.BarChart
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Design;
    using System.Windows.Forms;
    using ColorRepresentations;
    using DataAccess;
    using Localize;
    using Sid.Descriptors;

    [Serializable, Designer(typeof(BarChartDesigner))]
    public partial class BarChart : UserControl, IParameterDocumentUser, IParameterDocumentUserRegistryUser, IServiceProvider
    {
        /// <summary>
        /// Single tooltip reused by BarChart_MouseHover for the "not found" and "read restricted"
        /// messages; it is shown or turned off on each hover.
        /// </summary>
        private readonly ToolTip _toolTip = new ToolTip();

        /// <summary>
        /// InitializeComponent must run first because every property used below reads or writes
        /// _chartView.
        /// </summary>
        public BarChart()
        {
            InitializeComponent();

            this.AllowDrop = true;
            
            // The painters must exist before the BarColor setter below, which writes
            // _gridAxisPaint. When there are no bars yet, Thresholds and ReferenceLines return
            // null here; BarGraph_Paint assigns both again on every paint.
            _titleAxisPaint = new TitleAxisPaint(Bars);
            _gridAxisPaint = new GridAxisPaint(Thresholds, ReferenceLines);

            // Default values
            this.BarColor = new SerializableColor(Color.LightBlue);
            _gridAxisPaint.DefaultBarColor = this.BarColor;
            // Overrides the designer's DisplayBarValue = false, so values are shown by default.
            this.DisplayChartValues = true;

            // Events
            _chartView.BarListChanged += BarsListChanged;
            _chartView.ThresholdListChanged += ThresholdsListChanged;
            _chartView.ReferenceLinesListChanged += ReferenceLinesListChanged;
            _chartView.TimerEvent += EventTimer;

            // Fixed right-hand margin, taken once from the designer layout and kept by every later
            // resize. With the designer sizes this is 396 - (340 + 42) = 14 pixels.
            _distanceFromChartToWindowRightEdge = ClientRectangle.Width - (_chartView.Width + _chartView.Location.X);
        }

        /// <summary>
        /// Handlers are detached and the painters disposed only on an explicit dispose, and only
        /// the first time; a second call skips straight to the base.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                if (disposing)
                {
                    // Events
                    _chartView.BarListChanged -= BarsListChanged;
                    _chartView.ThresholdListChanged -= ThresholdsListChanged;
                    _chartView.ReferenceLinesListChanged -= ReferenceLinesListChanged;
                    _chartView.TimerEvent -= EventTimer;

                    _titleAxisPaint.Dispose();
                    _gridAxisPaint.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// A bar is added only when there are no bars yet, when the first bar has no descriptor, or
        /// when its units equal the new descriptor's units. Otherwise bar stays null, and the
        /// method returns after Bars is reassigned.
        /// </summary>
        public void Add(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor, IDescriptorProvider descriptorProvider)
        {
            Bar bar = null;
            if (Bars.Count <= 0 || (Bars[0].Descriptor == null || Bars[0].Descriptor.Units == paramDescriptor.Units))
            {
                bar = _chartView.AddBar(toolParameterName, paramDescriptor, descriptorProvider);
            }
            // Reassigning Bars detaches and reattaches the list handler and raises BarsChanged,
            // even when no bar was added.
            Bars = _chartView.Bars;

            if (bar == null)
            {
                return;
            }

            // Only the first bar sets the grid-axis title and the scale; later bars share its
            // units and range.
            if (_chartView.Bars.Count == 1)
            {
                _gridAxisPaint.Title = paramDescriptor.Units;
                _gridAxisTitle = new LocalizedString(paramDescriptor.Units);

                if (paramDescriptor.Maximum == null)
                {
                    // A missing maximum or minimum is filled in from the data type's defaults and
                    // written back into the passed descriptor.
                    paramDescriptor.Maximum = paramDescriptor.DataTypeDescriptor.DefaultMaximumRangeLimit();
                }

                // HighValue is set before LowValue. Each setter checks against the other's current
                // value, so when the new range lies entirely below the old low value, the low value
                // is first brought down to the new maximum.
                if (paramDescriptor.Maximum.ConstantValue.AsFloat() < LowValue)
                {
                    LowValue = paramDescriptor.Maximum.ConstantValue.AsFloat();
                }

                // Example: old range 100..200, new range 0..50. Since 50 < 100, LowValue becomes
                // 50 (valid against 200), HighValue becomes 50 (valid against 50), then LowValue
                // becomes 0.
                HighValue = paramDescriptor.Maximum.ConstantValue.AsFloat();

                if (paramDescriptor.Minimum == null)
                {
                    paramDescriptor.Minimum = paramDescriptor.DataTypeDescriptor.DefaultMinimumRangeLimit();
                }

                LowValue = paramDescriptor.Minimum.ConstantValue.AsFloat();
            }

            // New bars take the chart's current number format, so they match the bars the
            // NumberFormat setter already updated.
            bar.NumberFormat = _numberFormat;
            

            // The bar registers with the same registry and polling-group delegate that Register
            // stored for this control.
            bar.Register(_parameterDocumentRegistrationService, _pollingGroupProviderDelegate);

            if (_parameterDocumentRegistrationService.ContainsParameterDocuments)
            {
                // SecurityLevelChanged only invalidates; it is called here when parameter
                // documents are already present.
                SecurityLevelChanged(NullParameterPollingGroup.Singleton);
            }

            this.Refresh();
        }

        [DisplayName("Charted Parameters"), Description("The list of parameters that this bar chart displays."), Category("Data"), Editor(typeof(BarCollectionEditor), typeof(UITypeEditor))]
        public BarCollection Bars
        {
            // The collection is owned by _chartView; this property only exposes it.
            get { return _chartView.Bars; }
            set
            {
                // The handler is detached during the swap so that list notifications raised while
                // ChartView replaces the collection are not passed on. BarsChanged is raised once,
                // afterwards.
                _chartView.BarListChanged -= BarsListChanged;
                _chartView.Bars = value;
                _chartView.BarListChanged += BarsListChanged;

                if (BarsChanged != null)
                {
                    BarsChanged(this, new EventArgs());
                }
            }
        }

        [DisplayName("Chart title"), Description("Chart title."), Category("Apperance")]
        public LocalizedString ChartTitle
        {
            get { return _chartTitle; }
            set
            {
                _chartTitle = value;
                // The label text comes from ToString, so the value must not be null.
                lbTitle.Text = _chartTitle.ToString();
                if (null != ChartTitleChanged)
                {
                    ChartTitleChanged(this, new EventArgs());
                }
            }
        }
        

        [DisplayName("Display Chart Values"), Description("Display value for charted parameters."), Category("Apperance")]
        public bool DisplayChartValues
        {
            // Stored only in the chart view; this control keeps no copy.
            get { return _chartView.DisplayBarValue; }
            set
            {
                _chartView.DisplayBarValue = value;
                if (null != DisplayChartValuesChanged)
                {
                    DisplayChartValuesChanged(this, new EventArgs());
                }
            }
        }
        
        [DisplayName("Chart Orientation"), Description("Chart orientation."), Category("Layout")]
        public ChartOrientation Orientation
        {
            get { return _orientation; }
            set
            {
                // The field drives this control's layout and axis painting, and the chart view
                // keeps its own copy. Both are invalidated so the bars and both axes are redrawn
                // in the new direction.
                _orientation = value;
                _chartView.Orientation = value;
                _chartView.Invalidate();
                this.Invalidate();

                if (null != OrientationChanged)
                {
                    OrientationChanged(this, new EventArgs());
                }
            }
        }

        [DisplayName("Grid Axis Title"), Description("Grid Axis Title."), Category("Axis Title")]
        public LocalizedString GridAxisTitle
        {
            get
            {
                return _gridAxisTitle;
            }
            set
            {
                // Once a first bar has units, the title may only be set to text equal to those
                // units. ParametersAvailable sets ParameterUnitsUpdate to lift this rule while it
                // applies the live units.
                if (Bars.Count > 0)
                {
                    var parameterDescriptor = Bars[0].Descriptor;

                    if (!ParameterUnitsUpdate &&
                       (parameterDescriptor != null) &&
                       (parameterDescriptor.Units != null) &&
                       (value != null) &&
                       (!value.DefaultText.Equals(parameterDescriptor.Units)))
                    {
                        throw new ArgumentException(string.Format("The units for {0} are assigned in the SID and cannot be changed.", parameterDescriptor.Name.DisplayName));
                    }
                }

                // Setting an equal title does nothing: no repaint and no event.
                if ((_gridAxisTitle != null) && _gridAxisTitle.Equals(value))
                {
                    return;
                }

                _gridAxisTitle = value;
                _gridAxisPaint.Title = _gridAxisTitle.ToString();
                Invalidate();

                // While ParameterUnitsUpdate is set the title changes but GridAxisTitleChanged is
                // not raised, so a units update from live parameters is not reported as a user
                // edit.
                if (!ParameterUnitsUpdate && GridAxisTitleChanged != null)
                {
                    GridAxisTitleChanged(this, new EventArgs());
                }
            }
        }

        [DisplayName("Parameter Name Axis Title"), Description("Parameter Name Axis Title."), Category("Axis Title")]
        public LocalizedString ParameterNameAxisTitle
        {
            get { return _parameterNameAxisTitle; }
            set
            {
                _parameterNameAxisTitle = value;
                // Same pattern as ChartTitle: the painter gets the ToString text, so the value
                // must not be null.
                _titleAxisPaint.Title = _parameterNameAxisTitle.ToString();
                Invalidate();

                if (ParameterNameAxisTitleChanged != null)
                {
                    ParameterNameAxisTitleChanged(this, new EventArgs());
                }
            }
        }

        [Description("The list of thresholds used on this bar graph, a parameter must exist for graphing before a threshold can be defined."), Category("Data"), Editor(typeof(ThresholdCollectionEditor), typeof(UITypeEditor))]
        public ThresholdCollection Thresholds
        {
            get
            {
                // With no bars this returns null; callers that loop over the result must check
                // Bars first.
                if (_chartView.Bars.Count == 0)
                {
                    return null;
                }

                // Side effect on a static field: reading this property tells the shared
                // ThresholdCollectionEditor to treat its items as threshold lines. The
                // ReferenceLines getter sets the same field to ReferenceLine, so whichever getter
                // ran last decides.
                ThresholdCollectionEditor.ThresholdDisplayType = Threshold.ThresholdDisplayType.ThresholdLine;

                return _chartView.Thresholds;
            }
            set
            {
                // Same detach, replace, reattach order as the Bars setter, then a single
                // ThresholdsChanged.
                _chartView.ThresholdListChanged -= ThresholdsListChanged;
                _chartView.Thresholds = value;
                _chartView.ThresholdListChanged += ThresholdsListChanged;
                if (ThresholdsChanged != null)
                {
                    ThresholdsChanged(this, new EventArgs());
                }
            }
        }

        [DisplayName("Reference lines"), Description("The list of reference lines used on this bar graph, a parameter must exist for graphing before a reference line can be defined."), Category("Data"), Editor(typeof(ThresholdCollectionEditor), typeof(UITypeEditor))]
        public ThresholdCollection ReferenceLines
        {
            get
            {
                if (_chartView.Bars.Count == 0)
                {
                    return null;
                }

                // Marks the shared editor as editing reference lines; see the Thresholds getter.
                ThresholdCollectionEditor.ThresholdDisplayType = Threshold.ThresholdDisplayType.ReferenceLine;

                return _chartView.ReferenceLines;
            }
            set
            {
                // The handler is detached while the collection is replaced, then
                // ReferenceLinesChanged is raised once.
                _chartView.ReferenceLinesListChanged -= ReferenceLinesListChanged;
                _chartView.ReferenceLines = value;
                _chartView.ReferenceLinesListChanged += ReferenceLinesListChanged;

                if (ReferenceLinesChanged != null)
                {
                    ReferenceLinesChanged(this, new EventArgs());
                }
            }
        }

        [DisplayName("High Value"), Description("Set the high value of the bar graph."), Category("Scale")]
        public float HighValue
        {
            get { return _chartView.HighValue; }
            set
            {
                // Checked against the current LowValue. An equal value is allowed; a lower one
                // throws before anything changes.
                AssertIsValidRange(LowValue, value);
                _chartView.HighValue = value;
                _gridAxisPaint.MaximumRange = value;
                Invalidate();

                if (HighValueChanged != null)
                {
                    HighValueChanged(this, new EventArgs());
                }
            }
        }

        [DisplayName("Low Value"), Description("Set the low value of the bar graph."), Category("Scale")]
        public float LowValue
        {
            get { return _chartView.LowValue; }
            set
            {
                // Checked against the current HighValue, so the order of the two setters matters
                // when the range moves. Add handles this.
                AssertIsValidRange(value, HighValue);
                _chartView.LowValue = value;
                _gridAxisPaint.MinimumRange = value;
                Invalidate();

                if (LowValueChanged != null)
                {
                    LowValueChanged(this, new EventArgs());
                }
            }
        }

        [DisplayName("Bar Color"), Description("Default bar color."), Category("Apperance")]
        public SerializableColor BarColor
        {
            get { return _chartView.BarColor; }
            set
            {
                // Kept in step in both places: the chart view and the grid painter's
                // DefaultBarColor.
                _chartView.BarColor = value;
                _gridAxisPaint.DefaultBarColor = value;

                if (BarColorChanged != null)
                {
                    BarColorChanged(this, new EventArgs());
                }
            }
        }

        [DisplayName("Number Format"), Description("Number format for the parameter value."), Category("Apperance")]
        public NumberFormat NumberFormat
        {
            get { return _numberFormat; }
            set
            {
                _numberFormat = value;

                // The format is pushed to existing bars here; Add applies it to bars added later.
                foreach (Bar bar in Bars)
                {
                    bar.NumberFormat = value;
                }

                if (NumberFormatChanged != null)
                {
                    NumberFormatChanged(this, new EventArgs());
                }
            }
        }

        [DisplayName("Major Grid"), Description("Grid Axis major grid mark count."), Category("Scale")]
        public int MajorGrid
        {
            get { return _gridAxisPaint.MajorGrid; }
            set
            {
                // Negative counts throw before any state changes; zero is allowed.
                AssertIsGridNegative(value);
                _gridAxisPaint.MajorGrid = value;
                // The major grid count goes to both the painter and the chart view, so both are
                // invalidated.
                _chartView.MajorGrid = value;
                _chartView.Invalidate();
                this.Invalidate();

                if (MajorGridChanged != null)
                {
                    MajorGridChanged(this, new EventArgs());
                }
            }
        }

        [DisplayName("Minor Grid"), Description("Grid Axis minor grid mark count."), Category("Scale")]
        public int MinorGrid
        {
            get { return _gridAxisPaint.MinorGrid; }
            set
            {
                AssertIsGridNegative(value);
                // Unlike MajorGrid, the minor grid count goes only to the grid painter, so only
                // this control is repainted.
                _gridAxisPaint.MinorGrid = value;
                this.Invalidate();

                if (MinorGridChanged != null)
                {
                    MinorGridChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// True only while ParametersAvailable writes GridAxisTitle. It lifts the units check and
        /// suppresses GridAxisTitleChanged.
        /// </summary>
        private bool ParameterUnitsUpdate { get; set; }

        #region IServiceProvider Members
        // This method is required by IServiceProvider.
        public object GetService(Type serviceType)
        {
            // Only IDescriptorProvider is answered, by asking the parent if it is an
            // IServiceProvider. Every other request, and every request without such a parent, gets
            // null.
            if (serviceType == typeof(IDescriptorProvider))
            {
                System.IServiceProvider parent =  Parent as System.IServiceProvider;
                if(null != parent)
                {
                    return parent.GetService(typeof(IDescriptorProvider));
                }
            }

            return null;
        }
        #endregion

        #region IParameterDocumentUser Members
        public void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroup pollingGroup)
        {
            // Turns on sampling, which makes the title use the normal text colour in
            // BarGraph_Paint, and turns on threshold display on the grid axis.
            _chartView.IsSampling = true;
            _gridAxisPaint.DisplayThresholds = true;
            // The first bar whose live parameter reports units sets the grid-axis title; the loop
            // stops there.
            foreach (Bar bar in Bars)
            {
                var parameter = paramDocument.Parameter(bar.ParameterName);
                if ((parameter != null) && (parameter.Units != null))
                {
                    ParameterUnitsUpdate = true;
                    GridAxisTitle = (parameter.Units == null) ? GridAxisTitle : new LocalizedString(parameter.Units);
                    ParameterUnitsUpdate = false;
                    break;
                }
            }

            Invalidate();
        }

        public void ParametersUnavailable(IParameterPollingGroup pollingGroup)
        {
            // Turns off sampling and threshold display. BarGraph_Paint then draws the title in the
            // dimmed colour.
            _chartView.IsSampling = false;
            _gridAxisPaint.DisplayThresholds = false;
            Invalidate();
        }

        public void SecurityLevelChanged(IParameterPollingGroup pollingGroup)
        {
            // Nothing is cached per security level; a repaint is enough to pick up the new state.
            Invalidate();
        }
        #endregion

        #region IParameterDocumentUserRegistryUser Members
        public void Register(ParameterDocumentUserRegistry registrationService, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
        {
            // The stored registry and delegate are reused by Add, by Bar.Register, and by the
            // list-changed handlers when they unregister deleted items.
            _pollingGroupProviderDelegate = pollingGroupProvider;
            _parameterDocumentRegistrationService = registrationService;

            // Only register as an "Independent" parameter document user because this user will never need parameter documents.
            _parameterDocumentRegistrationService.RegisterIndependentParameterDocumentUser(this, _pollingGroupProviderDelegate);

            // Register the _chartView as a parameter document user also
            _chartView.Register(registrationService, _pollingGroupProviderDelegate);
        }

        public void Unregister(ParameterDocumentUserRegistry registrationService)
        {
            // Returns at once if Register was never called, or if Unregister has already run.
            if (_parameterDocumentRegistrationService == null)
            {
                return;
            }

            // Unregister the _chartView
            _chartView.Unregister(registrationService);

            // The control unregisters through its stored registry, while the chart view uses the
            // one passed in. The field is then cleared so a second call returns early.
            _parameterDocumentRegistrationService.UnregisterIndependentParameterDocumentUser(this);
            _parameterDocumentRegistrationService = null;
        }
        #endregion

        #region IRegistryUser Members
        /// <summary>
        /// See IRegistryUser class implementation for comments
        /// </summary>
        public DeviceName DeviceName
        {
            // Always null; assignments are ignored.
            get { return null; }
            set { }
        }
        #endregion

        private static void AssertIsValidRange(float min, float max)
        {
            // Equal bounds pass, for example min 5 and max 5. Min 6 with max 5 throws.
            if (max < min)
            {
                throw new ArgumentException("The maximum cannot be less than the minimum.");
            }
        }

        private static void AssertIsGridNegative(int grid)
        {
            if (grid < 0)
            {
                throw new ArgumentException("Grid values can not be negative.");
            }
        }

        /// <summary>
        /// We want to make sure:
        /// 1) Small chart is not drawn. We override the layout event to check that the chart doesn't get too small.
        /// 2) Allow only the chart to be resized
        /// </summary>
        protected override void OnLayout(LayoutEventArgs levent)
        {
            // Only changes to Bounds are clamped. Example: a 120x300 size becomes 150x300 before
            // the base layout runs.
            if ((levent.AffectedProperty != null) && levent.AffectedProperty.Equals("Bounds"))
            {
                SuspendLayout();
                Width = Math.Max(Width, 150);
                Height = Math.Max(Height, 150);
                ResumeLayout(true);
            }

            base.OnLayout(levent);
        }

        /// <summary>
        /// Repaints only the grid-axis strip, and only when some parameter-valued threshold or
        /// reference line updates continuously. One invalidation covers all of them, so the method
        /// returns at the first match.
        /// </summary>
        private void EventTimer(object sender, EventArgs args)
        {
            foreach (Threshold threshold in Thresholds)
            {
                if (threshold.Type.Equals(Threshold.ThresholdType.Parameter) && threshold.IsValued && threshold.UpdateContinuously)
                {
                    using (Graphics graphics = CreateGraphics())
                    {
                        Invalidate(CalculateGridRect(graphics));
                    }
                    return;
                }
            }

            foreach (Threshold refLine in ReferenceLines)
            {
                if (refLine.Type.Equals(Threshold.ThresholdType.Parameter) && refLine.IsValued && refLine.UpdateContinuously)
                {
                    using (Graphics graphics = CreateGraphics())
                    {
                        Invalidate(CalculateGridRect(graphics));
                    }
                    return;
                }
            }
        }

        private void BarsListChanged(object sender, ListChangedEventArgs e)
        {
            // A deleted bar is unregistered from the stored registry before the repaint, so it
            // stops receiving parameter updates.
            if (e.ListChangedType.Equals(ListChangedType.ItemDeleted))
            {
                e.BarItem.Unregister(_parameterDocumentRegistrationService);
            }

            Invalidate();

            if (BarsChanged != null)
            {
                // Changes made inside the collection are reported through the same BarsChanged
                // event as replacing the whole collection.
                BarsChanged(this, EventArgs.Empty);
            }
        }

        private void ThresholdsListChanged(object sender, ListChangedEventArgs e)
        {
            if (e.ListChangedType.Equals(ListChangedType.ItemDeleted))
            {
                // Same as BarsListChanged: a deleted threshold is unregistered from the stored
                // registry.
                e.ThresholdItem.Unregister(_parameterDocumentRegistrationService);
            }

            Invalidate();

            if (ThresholdsChanged != null)
            {
                ThresholdsChanged(this, EventArgs.Empty);
            }
        }

        private void ReferenceLinesListChanged(object sender, ListChangedEventArgs e)
        {
            if (e.ListChangedType.Equals(ListChangedType.ItemDeleted))
            {
                // A deleted reference line is unregistered the same way; the item comes through
                // ThresholdItem because reference lines are Threshold objects.
                e.ThresholdItem.Unregister(_parameterDocumentRegistrationService);
            }

            Invalidate();

            if (ReferenceLinesChanged != null)
            {
                ReferenceLinesChanged(this, EventArgs.Empty);
            }
        }

        private Rectangle CalculateGridRect(Graphics graphic)
        {
            // Resizes the chart view first, so the strip is measured against its updated bounds.
            // In vertical orientation the grid axis is the strip left of the chart; in horizontal
            // orientation it is the strip below it.
            CalculateBarChartSize(graphic);
            
            return _chartView.Orientation.Equals(ChartOrientation.Vertical) ? CalculateVerticalRect() : CalculateHorizontalRect();
        }

        private Rectangle CalculateTitleRect(Graphics graphic)
        {
            CalculateBarChartSize(graphic);

            // The title axis takes the other strip from the grid axis: below the chart when
            // vertical, left of it when horizontal.
            if (Orientation.Equals(ChartOrientation.Vertical))
            {
                return CalculateHorizontalRect();
            }

            return CalculateVerticalRect();
        }

        private Rectangle CalculateVerticalRect()
        {
            // The strip from the client's left edge to the chart's left edge, over the chart's
            // height. With the chart at (42,45) and 340x246, this is (0,45,42,246).
            return new Rectangle(ClientRectangle.Left, _chartView.Location.Y, _chartView.Location.X,
                                 _chartView.Height);
        }

        private Rectangle CalculateHorizontalRect()
        {
            var location = _chartView.Location;
            // The strip under the chart, as wide as the chart, down to the client bottom. With the
            // chart at (42,45), 340x246 and a client height of 315, this is (42,291,340,24).
            return new Rectangle(location.X, _chartView.Height + _chartView.Location.Y,
                                    _chartView.Width, ClientRectangle.Height - (_chartView.Height + _chartView.Location.Y));
        }

        private void CalculateBarChartSize(Graphics graphics)
        {
            // Measures every label that sits in a margin. The chart's left edge is then placed
            // after those labels, and it fills the space left to the fixed right margin. Y is
            // never changed.
            int thresholdSize = _chartView.GetMaxThresholdNameWidth(graphics);
            int referenceLineSize = _chartView.GetMaxReferenceLineNameWidth(graphics);
            int maxReferenceSize = Math.Max(thresholdSize, referenceLineSize); 
            int maxGridSize = _gridAxisPaint.GetMaxGridValueSize(graphics, _orientation);
            int gridTitleSize = _gridAxisPaint.GetGridTitleSize(graphics);
            int titleGraphSize = _titleAxisPaint.GetTitleSize(graphics);
            int parameterNameSize = _chartView.GetMaxParameterNameWidth(graphics);

            int locationX;
            int height;
            // Vertical: the left margin holds threshold or reference names, grid values and the
            // grid title, and the bottom holds the title axis and parameter names. Horizontal
            // swaps these. Example: a client width of 396 with left labels totalling 65 gives
            // width 396 - 65 - 14 = 317.
            if (_orientation.Equals(ChartOrientation.Vertical))
            {
                locationX = maxReferenceSize + maxGridSize + gridTitleSize;
                height = ClientRectangle.Height - titleGraphSize - parameterNameSize - _chartView.Location.Y;
            }
            else
            {
                locationX = titleGraphSize + parameterNameSize;
                height = ClientRectangle.Height - maxReferenceSize - maxGridSize - gridTitleSize - _chartView.Location.Y;
            }
            int width = ClientRectangle.Width - locationX - _distanceFromChartToWindowRightEdge;



            // The minimums are 100 wide and 50 high. When both are met, the measured layout is
            // used as it is.
            if (width >= 100 && height >= 50)
            {
                _chartView.Location = new Point(locationX, _chartView.Location.Y);
                _chartView.Height = height;
                _chartView.Width = width;
                return;
            }
           

            if (width < 100)
            {
                _chartView.Width = 100;
                // When too narrow, the chart is widened to 100 and moved left by the shortfall so
                // its right edge stays put. Example: locationX 300 and width 80 become width 100
                // at 280.
                locationX -= 100 - width;

            }
            else
            {
                _chartView.Width = width;
            }

            if (height < 50)
            {
                // When too short, the height is forced to 50 even if the chart then reaches past
                // the bottom margin.
                _chartView.Height = 50;
            }
            else
            {
                _chartView.Height = height;
            }


            _chartView.Location = new Point(locationX, _chartView.Location.Y);


        }

        private void BarGraph_Paint(object sender, PaintEventArgs e)
        {
            // Centres the title over the chart's current position; it is greyed out unless
            // parameters are being sampled.
            lbTitle.Left = _chartView.Width / 2 - (lbTitle.Width / 2) + _chartView.Location.X;
            lbTitle.ForeColor = _chartView.IsSampling ? SystemColors.ControlText : ControlPaint.ContrastControlDark;
            // The painters get the collections again on every paint because the setters can
            // replace them.
            _titleAxisPaint.Bars = Bars;
            _gridAxisPaint.Thresholds = Thresholds;
            _gridAxisPaint.ReferenceLines = ReferenceLines;
            // Each rectangle call runs the layout again, so the chart view is sized from the
            // current text measurements before either axis is drawn.
            _titleAxisPaint.PaintTitleAxis(e.Graphics, Orientation, _chartView.IsSampling,
                                           CalculateTitleRect(e.Graphics));
            _gridAxisPaint.PaintGridAxis(e.Graphics, Orientation, _chartView.IsSampling,
                                         CalculateGridRect(e.Graphics));
        }

        private void BarChart_MouseHover(object sender, EventArgs e)
        {
            // Bars are checked first, then thresholds, then reference lines. The first warning
            // icon under the last mouse position sets the tooltip text.
            foreach (Bar statement in Bars)
            {
                if (statement.ParameterDoesNotExist)
                {
                    Rectangle rec = statement.GetImagePosition;
                    if (rec.Contains(_currentMousePoint))
                    {
                        _toolTip.Active = true;
                        _toolTip.Show("Parameter was not found.", this);
                        return;
                    }
                }

                if (statement.ParameterReadRestricted)
                {
                    Rectangle rec = statement.GetImagePosition;
                    if (rec.Contains(_currentMousePoint))
                    {
                        _toolTip.Active = true;
                        _toolTip.Show("Parameter is read restricted.", this);
                        return;
                    }
                }
            }

            // With no bars, Thresholds and ReferenceLines return null, so the method stops here,
            // before looping over them.
            if (Bars.Count == 0)
            {
                _toolTip.Active = false;
                return;
            }

            foreach (Threshold threshold in Thresholds)
            {
                // Only parameter-valued thresholds can have a missing or read-restricted source.
                if (threshold.Type.Equals(Threshold.ThresholdType.Parameter) && threshold.ParameterDoesNotExist)
                {
                    Rectangle rec = threshold.GetImagePosition;
                    if (rec.Contains(_currentMousePoint))
                    {
                        _toolTip.Active = true;
                        _toolTip.Show("Parameter was not found.", this);
                        return;
                    }
                }

                if (threshold.Type.Equals(Threshold.ThresholdType.Parameter) && threshold.ParameterReadRestricted)
                {
                    Rectangle rec = threshold.GetImagePosition;
                    if (rec.Contains(_currentMousePoint))
                    {
                        _toolTip.Active = true;
                        _toolTip.Show("Parameter is read restricted.", this);
                        return;
                    }
                }
            }

            foreach (Threshold refLine in ReferenceLines)
            {
                if (refLine.Type.Equals(Threshold.ThresholdType.Parameter) && refLine.ParameterDoesNotExist)
                {
                    Rectangle rec = refLine.GetImagePosition;
                    if (rec.Contains(_currentMousePoint))
                    {
                        _toolTip.Active = true;
                        _toolTip.Show("Parameter was not found.", this);
                        return;
                    }
                }

                if (refLine.Type.Equals(Threshold.ThresholdType.Parameter) && refLine.ParameterReadRestricted)
                {
                    Rectangle rec = refLine.GetImagePosition;
                    if (rec.Contains(_currentMousePoint))
                    {
                        _toolTip.Active = true;
                        _toolTip.Show("Parameter is read restricted.", this);
                        return;
                    }
                }
            }

            // When nothing matched, the tooltip is turned off so an old message does not remain.
            _toolTip.Active = false;

        }

        void BarChart_MouseMove(object sender, MouseEventArgs e)
        {
            // MouseHover carries no position, so the last position is kept here for
            // BarChart_MouseHover.
            _currentMousePoint = e.Location;
        }

        /// <summary>
        /// Null until Register and again after Unregister; Add and the delete handlers use it.
        /// </summary>
        private ParameterDocumentUserRegistry _parameterDocumentRegistrationService;
        private ParameterDocumentUserRegistry.PollingGroupProviderDelegate _pollingGroupProviderDelegate;
        private TitleAxisPaint _titleAxisPaint;
        private GridAxisPaint _gridAxisPaint;
        private ChartOrientation _orientation;
        private readonly int _distanceFromChartToWindowRightEdge;
        private Point _currentMousePoint;
        private LocalizedString _chartTitle;
        private LocalizedString _gridAxisTitle;
        private LocalizedString _parameterNameAxisTitle;
        /// <summary>
        /// Starts with a default instance, so Add can give each bar a format even if NumberFormat
        /// was never set.
        /// </summary>
        private NumberFormat _numberFormat = new NumberFormat();
    }
}
