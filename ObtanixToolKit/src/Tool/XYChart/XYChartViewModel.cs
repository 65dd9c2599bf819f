/*
 * Holds the settings of a WinForms control that hosts WPF chart content, raises change
 * notifications for them, and keeps the chart's data series registered with a parameter document
 * registry. The appearance, title, legend text and axis properties each store their backing field
 * and then call SignalPropertyChanged, which raises the property's own ...Changed event and then
 * PropertyChanged, so a view can listen on either channel. The legend's grid row, column, column
 * width, orientation and alignments are not stored on their own; they are derived from
 * LegendPosition. The legend is shown when the series collection gets its first item and collapsed
 * when the collection becomes empty. Series are registered only after Register has supplied a
 * registry: until then the register and unregister helpers return at once, and Unregister undoes
 * the work and clears the stored registry.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Linq.Expressions;
using System;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool.PlottingData;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Gradients;
using Obtanix.ToolKit.LineStyles;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKit.WpfUtility;
using Obtanix.ToolKit.WpfUtility.CustomWpfConverters;
using Obtanix.ToolKit.WpfUtility.SliderPropertyEditor;
using System.ComponentModel.DataAnnotations;
using System.Drawing.Design;
using Point = System.Windows.Point;
using Size = System.Drawing.Size;

namespace Obtanix.ToolKit.Tool.XYChart
{
    /// <summary>
    /// The Designer attribute ties this control to XYChartViewDesigner at design time. The two
    /// registry interfaces supply the Register and Unregister members further down, which drive
    /// series registration.
    /// </summary>
    [Designer(typeof(XYChartViewDesigner))]
    public class XYChartViewModel: ElementHost, INotifyPropertyChanged, IParameterDocumentUser, IParameterDocumentUserRegistryUser
    {
#region Constants

        /// <summary>
        /// Packed color value that is the base of both default chart fills below; each fill pairs
        /// it with its DarkVariant.
        /// </summary>
        private static readonly SerializableColor BackgroundDefaultColor = new SerializableColor( 4281753746 );
        public static readonly SerializableGradient BackgroundDefaultFill = new SerializableLinearGradient(new Point(0.5, 0), new Point(0.5, 1), BackgroundDefaultColor, BackgroundDefaultColor.DarkVariant);
        /// <summary>
        /// Uses the same two colors as BackgroundDefaultFill but swaps the start and end points, so
        /// the border gradient runs in the opposite direction to the background.
        /// </summary>
        public static readonly SerializableGradient BorderDefaultFill = new SerializableLinearGradient(new Point(0.5, 1), new Point(0.5, 0), BackgroundDefaultColor, BackgroundDefaultColor.DarkVariant);
        private const double BorderMinimumThickness = 0; // cannot be less than this (invalid)
        private const double BorderMaximumThickness = 20; // for slider maximum, can be exceeded but slider caps at maximum
        public const double BorderDefaultThickness = 10;

        /// <summary>
        /// Grid cells for the legend: right placement uses column 3, row 1, and bottom placement
        /// uses column 0, row 4. The LegendPosition getter reads any column at or beyond
        /// LegendRightColumn as Right, so these values also decide how the position is read back.
        /// </summary>
        private const int LegendBottomColumn = 0;
        private const int LegendRightColumn = 3;
        private const int LegendBottomRow = 4;
        private const int LegendRightRow = 1;
        /// <summary>
        /// Fades from transparent to the dark variant of the chart background color between the
        /// points (1,1) and (2,2).
        /// </summary>
        public static readonly SerializableGradient LegendBackgroundDefaultFill = new SerializableLinearGradient(new Point(1, 1), new Point(2, 2), SerializableColor.Transparent, BackgroundDefaultColor.DarkVariant);
        public static readonly SerializableColor LegendBorderDefaultColor = new SerializableColor(4294967295);
        public static readonly SerializableColor LegendTextDefaultColor = new SerializableColor( 4288000983 );
        /// <summary>
        /// Fixed width, as a GridLength, that the legend column takes for bottom placement and
        /// whenever the series collection is empty.
        /// </summary>
        private const double LegendMinimumWidth = 25;
        public const double LegendTextMinimumSize = 1; // technically 0 would be acceptable, but that would make the legend invisible which probably isn't desired
        public const double LegendTextMaximumSize = 60;
        public const double LegendTextDefaultSize = 10;
        /// <summary>
        /// The constructor applies this through the LegendPosition setter, so the row, column,
        /// width, orientation and alignments all start consistent with Right.
        /// </summary>
        public const LegendPosition LegendDefaultPosition = LegendPosition.Right;

        public static readonly SerializableColor GridBorderDefaultColor = new SerializableColor( 4278190080 );
        private const double GridBorderMinimumThickness = 0; // cannot be less than this
        private const double GridBorderMaximumThickness = 10; // for slider maximum, can be exceeded but slider caps at maximum
        public const double GridBorderDefaultThickness = 0;
        private const double GridLineMinimumThickness = 0; // cannot be less than this
        private const double GridLineMaximumThickness = 5; // for slider maximum, can be exceeded but slider caps at maximum
        public const double GridLineDefaultThickness = 1;
        private static readonly SerializableColor GridBackgroundDefaultColor = new SerializableColor( 4279182398 );
        /// <summary>
        /// Grid background default goes from the grid color to its LightVariant along the same
        /// (0.5,0) to (0.5,1) points as BackgroundDefaultFill.
        /// </summary>
        public static readonly SerializableGradient GridBackgroundDefaultFill = new SerializableLinearGradient( new Point(0.5, 0) , new Point(0.5,1), GridBackgroundDefaultColor, GridBackgroundDefaultColor.LightVariant );
        public static readonly SerializableLineStyle GridBorderStyleDefault = new SerializableLineStyle(LineStyle.Solid);
        public static readonly SerializableColor GridLineDefaultColor = new SerializableColor( 4294967295 );
        public static readonly SerializableLineStyle GridLineStyleDefault = new SerializableLineStyle(LineStyle.Dot);

        /// <summary>
        /// The title and text size minimums only feed Range attributes. Their setters store any
        /// value, which differs from the thickness and marker setters that throw below their
        /// minimum.
        /// </summary>
        private const double TitleMinimumSize = 0;
        private const double TitleMaximumSize = 100;
        public static readonly SerializableColor TitleDefaultColor = new SerializableColor( 4288000983 );
        public const double TitleDefaultSize = 25;

        private const double AxisTitleMinimumSize = 0;
        private const double AxisTitleMaximumSize = 100;
        public const double AxisTitlelDefaultSize = 25;

        public const double HorizontalAxisMinDefault = 0;
        public const double HorizontalAxisMaxDefault = 100;
        public const double VerticalAxisMinDefault = 0;
        public const double VerticalAxisMaxDefault = 100;
        /// <summary>
        /// The division counts are never stored. They turn the default range into the starting
        /// interval, (100 - 0) / 10 = 10. The ShouldSerialize...Interval methods also divide the
        /// current range by them to decide whether an interval needs saving.
        /// </summary>
        public const double HorizontalAxisDivisionsDefault = 10;
        public const double VerticalAxisDivisionsDefault = 10;

        private const double HorizontalMarkerMinimumLength = 0; // cannot be less than this (invalid)
        private const double HorizontalMarkerMaximumLength = 20; // for slider maximum, can be exceeded but slider caps at maximum
        public const double HorizontalMarkerDefaultLength = 7;
        private const double HorizontalMarkerMinimumThickness = 0; // cannot be less than this
        private const double HorizontalMarkerMaximumThickness = 5; // for slider maximum, can be exceeded but slider caps at maximum
        public const double HorizontalMarkerDefaultThickness = 1;
        public static readonly SerializableColor HorizontalAxisDefaultColor = new SerializableColor( 4287671924 );
        /// <summary>
        /// Each axis starts from its own fresh NumberFormat. The ShouldSerialize...NumberFormat
        /// methods compare formats by ToString(), so any format whose text matches these instances
        /// counts as the default.
        /// </summary>
        public static readonly NumberFormat HorizontalAxisDefaultNumberFormat = new NumberFormat();
        private const double HorizontalTextMinimumSize = 0; // cannot be less than this
        private const double HorizontalTextMaximumSize = 100; // for slider maximum, can be exceeded but slider caps at maximum
        public const double HorizontalTextDefaultSize = 25;
        public const bool HorizontalLineDefault = true;

        private const double VerticalMarkerMinimumLength = 0; // cannot be less than this (invalid)
        private const double VerticalMarkerMaximumLength = 20; // for slider maximum, can be exceeded but slider caps at maximum
        public const double VerticalMarkerDefaultLength = 7;
        private const double VerticalMarkerMinimumThickness = 0; // cannot be less than this
        private const double VerticalMarkerMaximumThickness = 5; // for slider maximum, can be exceeded but slider caps at maximum
        public const double VerticalMarkerDefaultThickness = 1;
        public static readonly SerializableColor VerticalAxisDefaultColor = new SerializableColor( 4287811036 );
        public static readonly NumberFormat VerticalAxisDefaultNumberFormat = new NumberFormat();
        private const double VerticalTextMinimumSize = 0; // cannot be less than this
        private const double VerticalTextMaximumSize = 100; // for slider maximum, can be exceeded but slider caps at maximum
        public const double VerticalTextDefaultSize = 32;
        public const bool VerticalLineDefault = true;

        /// <summary>
        /// Starts as a parameterless SerializableColor. The constructor does not assign it, unlike
        /// the other color fields.
        /// </summary>
        private SerializableColor _titleColor = new SerializableColor();
#endregion Constants

        /// <summary>
        /// Backing store for Data. The Data setter moves the CollectionChanged subscription and the
        /// registry registration along with it, so replace the collection through Data and not
        /// through this field.
        /// </summary>
        ObservableCollection<DataSeries> _dataSeriesCollection;
        /// <summary>
        /// Handed to each series that AddNewDataSeries creates. It is written only through the
        /// write-only ServiceProvider property.
        /// </summary>
        IServiceProvider _serviceProvider;

        /// <summary>
        /// Raised after each property-specific event by SignalPropertyChanged. The legend layout
        /// values and LegendVisibility raise it through direct Notify calls instead.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised when Data is replaced and after AddNewDataSeries or a successful
        /// RemoveDataSeries. Adding to or removing from the collection directly raises no
        /// DataChanged; only the CollectionChanged handler runs.
        /// </summary>
        public event EventHandler DataChanged;
        
        /// <summary>
        /// Each ...Changed event below belongs to one property. It is raised with an empty
        /// EventArgs by that property's setter just before PropertyChanged.
        /// </summary>
        public event EventHandler BackgroundFillChanged;
        public event EventHandler BorderFillChanged;
        public event EventHandler BorderThicknessChanged;
        public event EventHandler GridBorderColorChanged;
        public event EventHandler GridBorderStyleChanged;
        public event EventHandler GridBorderThicknessChanged;
        public event EventHandler GridBackgroundFillChanged;
        public event EventHandler GridLineColorChanged;
        public event EventHandler GridLineThicknessChanged;
        public event EventHandler GridLineStyleChanged;

        public event EventHandler TitleChanged;
        public event EventHandler TitleColorChanged;
        public event EventHandler TitleSizeChanged;
        public event EventHandler AxisTitleSizeChanged;

        public event EventHandler HorizontalAxisTitleChanged;
        public event EventHandler HorizontalAxisMinChanged;
        public event EventHandler HorizontalAxisMaxChanged;
        public event EventHandler HorizontalAxisIntervalChanged;
        public event EventHandler HorizontalAxisColorChanged;
        public event EventHandler HorizontalAxisMarkerLengthChanged;
        public event EventHandler HorizontalAxisMarkerThicknessChanged;
        public event EventHandler HorizontalAxisTextSizeChanged;
        public event EventHandler HorizontalAxisNumberFormatChanged;
        public event EventHandler ShowHorizontalAxisLineChanged;

        public event EventHandler VerticalAxisTitleChanged;
        public event EventHandler VerticalAxisMinChanged;
        public event EventHandler VerticalAxisMaxChanged;
        public event EventHandler VerticalAxisIntervalChanged;
        public event EventHandler VerticalAxisColorChanged;
        public event EventHandler VerticalAxisMarkerLengthChanged;
        public event EventHandler VerticalAxisMarkerThicknessChanged;
        public event EventHandler VerticalAxisTextSizeChanged;
        public event EventHandler VerticalAxisNumberFormatChanged;
        public event EventHandler ShowVerticalAxisLineChanged;

        public event EventHandler LegendPositionChanged;
        public event EventHandler LegendTextColorChanged;
        public event EventHandler LegendBorderColorChanged;
        public event EventHandler LegendBackgroundFillChanged;
        public event EventHandler LegendTextSizeChanged;

        /// <summary>
        /// Sets a 150 by 150 minimum size and installs an empty series collection through the Data
        /// setter, so the CollectionChanged handler is attached. It then writes the appearance and
        /// axis defaults straight into the backing fields, which raises no per-property events.
        /// Only Data and LegendPosition go through their setters. No registry exists yet, so the
        /// registration step inside the Data setter does nothing.
        /// </summary>
        public XYChartViewModel()
        {
            MinimumSize = new Size(150, 150);

            // The field is still null here, so the setter skips detaching an old collection and
            // only subscribes to the new one.
            Data = new ObservableCollection<DataSeries>();
            Name = "XYChart";

            _backgroundFill = BackgroundDefaultFill;
            _borderFill = BorderDefaultFill;
            _borderThickness = BorderDefaultThickness;
            _legendTextColor = LegendTextDefaultColor;
            _legendBorderColor = LegendBorderDefaultColor;
            _legendBackgroundFill = LegendBackgroundDefaultFill;
            _legendTextSize = LegendTextDefaultSize;
            _gridBorderColor = GridBorderDefaultColor;
            _gridBorderThickness = GridBorderDefaultThickness;
            _gridBorderStyle = GridBorderStyleDefault;
            _gridBackgroundFill = GridBackgroundDefaultFill;
            _gridLineColor = GridLineDefaultColor;
            _gridLineThickness = GridLineDefaultThickness;
            _gridLineStyle = GridLineStyleDefault;
            _titleSize = TitleDefaultSize;
            _axisTitleSize = AxisTitlelDefaultSize;
            _horizontalAxisMin = HorizontalAxisMinDefault;
            _horizontalAxisMax = HorizontalAxisMaxDefault;
            // Starting interval is the default range split into the default division count: (100 -
            // 0) / 10 = 10 units between grid lines. The vertical axis below works out the same
            // way.
            _horizontalAxisInterval = (HorizontalAxisMaxDefault - HorizontalAxisMinDefault) / HorizontalAxisDivisionsDefault;
            _horizontalAxisColor = HorizontalAxisDefaultColor;
            _horizontalAxisMarkerLength = HorizontalMarkerDefaultLength;
            _horizontalAxisMarkerThickness = HorizontalMarkerDefaultThickness;
            _horizontalAxisNumberFormat = HorizontalAxisDefaultNumberFormat;
            _horizontalAxisTextSize = HorizontalTextDefaultSize;
            _horizontalAxisShowAxisLine = HorizontalLineDefault;
            _verticalAxisMin = VerticalAxisMinDefault;
            _verticalAxisMax = VerticalAxisMaxDefault;
            _verticalAxisInterval = (VerticalAxisMaxDefault - VerticalAxisMinDefault) / VerticalAxisDivisionsDefault;
            _verticalAxisColor = VerticalAxisDefaultColor;
            _verticalAxisMarkerLength = VerticalMarkerDefaultLength;
            _verticalAxisMarkerThickness = VerticalMarkerDefaultThickness;
            _verticalAxisNumberFormat = VerticalAxisDefaultNumberFormat;
            _verticalAxisTextSize = VerticalTextDefaultSize;
            _verticalAxisShowAxisLine = VerticalLineDefault;
            // Run last so the setter fills in row 1, column 3, Auto width, vertical orientation
            // and the alignments for Right. _legendVisibility is not set here and keeps its enum
            // default, Visibility.Visible, until the collection first changes.
            LegendPosition = LegendDefaultPosition;
        }

#region Legend

        /// <summary>
        /// LegendRow, LegendColumn, LegendOrientation, LegendColumnWidth and the two alignments are
        /// layout values for the view's grid. Only the LegendPosition setter writes them, plus
        /// SetMinimumLegendColumnWidth for the width, and each write is followed by a
        /// PropertyChanged notification.
        /// </summary>
        public int LegendRow { get; private set; }

        public int LegendColumn { get; private set; }

        public Orientation LegendOrientation { get; private set; }

        /// <summary>
        /// Switched only by DataSeriesCollectionChanged: Visible when the first series arrives and
        /// Collapsed when the collection empties.
        /// </summary>
        public Visibility LegendVisibility
        {
            get { return _legendVisibility; }
            private set
            {
                _legendVisibility = value;
                PropertyChanged.Notify(() => LegendVisibility);
            }
        }

        public GridLength LegendColumnWidth { get; private set; }

        public HorizontalAlignment LegendHorzAlign { get; private set; }

        public VerticalAlignment LegendVertAlign { get; private set; }

        /// <summary>
        /// Has no backing field. The chosen position lives entirely in the layout properties that
        /// the setter fills in.
        /// </summary>
        [DisplayName(@"Position")]
        [DefaultValue(LegendDefaultPosition)]
        [Description(@"The position and orientation of the legend.")]
        [Category(@"Legend")]
        public LegendPosition LegendPosition
        {
            get
            {
                // Reads the position back from LegendColumn: column 3 or higher gives Right,
                // anything lower gives Bottom. Before the setter has run, LegendColumn is 0, which
                // reads as Bottom.
                if ( LegendColumn >= LegendRightColumn )
                {
                    return LegendPosition.Right;
                }
                else
                {
                    return LegendPosition.Bottom;
                }
            }
            set
            {
                // Right placement: column 3, row 1, with an Auto width so the column sizes to the
                // legend's content. Items stack vertically, stretched across the column and
                // centred vertically.
                if (value == LegendPosition.Right)
                {
                    LegendColumn = LegendRightColumn;
                    LegendRow = LegendRightRow;

                    LegendColumnWidth = new GridLength(0, GridUnitType.Auto);

                    LegendOrientation = Orientation.Vertical;
                    LegendHorzAlign = HorizontalAlignment.Stretch;
                    LegendVertAlign = VerticalAlignment.Center;
                }
                else if (value == LegendPosition.Bottom)
                {
                    // Bottom placement: column 0, row 4, with the legend column pinned to
                    // LegendMinimumWidth (25). Items lie horizontally, centred horizontally and
                    // stretched vertically.
                    LegendColumn = LegendBottomColumn;
                    LegendRow = LegendBottomRow;

                    LegendColumnWidth = new GridLength(LegendMinimumWidth);

                    LegendOrientation = Orientation.Horizontal;
                    LegendHorzAlign = HorizontalAlignment.Center;
                    LegendVertAlign = VerticalAlignment.Stretch;
                }
                else
                {
                    // Any other enum value throws here, before any layout property has been
                    // changed, so the previous placement stays intact.
                    throw new ArgumentException(@"Invalid legend position");
                }

                // The event is raised after all layout values are assigned, so
                // LegendPositionChanged handlers already see the new row, column and width. The
                // six PropertyChanged notifications follow.
                if (LegendPositionChanged != null)
                {
                    LegendPositionChanged(this, new EventArgs());
                }

                PropertyChanged.Notify(() => LegendRow);
                PropertyChanged.Notify(() => LegendColumn);
                PropertyChanged.Notify(() => LegendOrientation);
                PropertyChanged.Notify(() => LegendColumnWidth);
                PropertyChanged.Notify(() => LegendHorzAlign);
                PropertyChanged.Notify(() => LegendVertAlign);
            }
        }

        [DisplayName(@"Text Color")]
        [Category(@"Legend")]
        [Description(@"The legend text color.")]
        public SerializableColor LegendTextColor
        {
            get { return _legendTextColor; }
            set
            {
                _legendTextColor = value;
                SignalPropertyChanged(LegendTextColorChanged, () => LegendTextColor);
            }
        }

        /// <summary>
        /// The designer finds ShouldSerialize&lt;PropertyName&gt; methods by reflection, so they
        /// can be private. Each one returns true only when the current value differs from its
        /// default, which keeps default settings out of the saved designer code. The other
        /// ShouldSerialize methods below follow the same pattern.
        /// </summary>
        private bool ShouldSerializeLegendTextColor()
        {
            return !_legendTextColor.Equals(LegendTextDefaultColor);
        }

        [TypeConverter(typeof(PortionControlTypeConverter))]
        [Editor(typeof(SliderEditor), typeof(UITypeEditor))]
        [DefaultValue(LegendTextDefaultSize)]
        [Range(LegendTextMinimumSize, LegendTextMaximumSize)]
        [Category(@"Legend")]
        [Description(@"The legend text font size.")]
        [DisplayName(@"Text Size")]
        public double LegendTextSize
        {
            get { return _legendTextSize; }
            set
            {
                // No bounds check: values outside the Range of 1 to 60, including zero or
                // negatives, are stored as given.
                _legendTextSize = value;
                SignalPropertyChanged(LegendTextSizeChanged, () => LegendTextSize);
            }
        }

        [DisplayName(@"Border Color")]
        [Description(@"The legend border color.")]
        [Category(@"Legend")]
        public SerializableColor LegendBorderColor
        {
            get { return _legendBorderColor; }
            set
            {
                _legendBorderColor = value;
                SignalPropertyChanged(LegendBorderColorChanged, () => LegendBorderColor);
            }
        }

        private bool ShouldSerializeLegendBorderColor()
        {
            return !_legendBorderColor.Equals(LegendBorderDefaultColor);
        }

        [DisplayName(@"Background Fill")]
        [Description(@"The background fill style of the legend.")]
        [Category(@"Legend")]
        public SerializableGradient LegendBackgroundFill
        {
            get { return _legendBackgroundFill; }
            set
            {
                _legendBackgroundFill = value;
                SignalPropertyChanged(LegendBackgroundFillChanged, () => LegendBackgroundFill);
            }
        }

        private bool ShouldSerializeLegendBackgroundFill()
        {
            return !_legendBackgroundFill.Equals(LegendBackgroundDefaultFill);
        }
#endregion

#region General Appearance

        [Category(@"Appearance")]
        [Description(@"The background fill style of the overall component.")]
        [DisplayName(@"Background Fill")]
        public SerializableGradient BackgroundFill
        {
            get { return _backgroundFill; }
            set
            {
                _backgroundFill = value;
                SignalPropertyChanged(BackgroundFillChanged, () => BackgroundFill);
            }
        }

        private bool ShouldSerializeBackgroundFill()
        {
            return !_backgroundFill.Equals(BackgroundDefaultFill);
        }

        [Description(@"The border fill style of the overall component.")]
        [Category(@"Appearance")]
        [DisplayName(@"Border Fill")]
        public SerializableGradient BorderFill
        {
            get { return _borderFill; }
            set
            {
                _borderFill = value;
                SignalPropertyChanged(BorderFillChanged, () => BorderFill);
            }
        }

        private bool ShouldSerializeBorderFill()
        {
            return !_borderFill.Equals(BorderDefaultFill);
        }

        [Description(@"The thickness of the chart's overall border.")]
        [DisplayName(@"Border Thickness")]
        [Editor(typeof(SliderEditor), typeof(UITypeEditor))]
        [TypeConverter(typeof(PortionControlTypeConverter))]
        [Range(BorderMinimumThickness, BorderMaximumThickness)]
        [Category(@"Appearance")]
        [DefaultValue(BorderDefaultThickness)]
        public double BorderThickness
        {
            get { return _borderThickness; }
            set
            {
                // Rejects only values below 0, so zero is accepted. Values above the slider
                // maximum of 20 are stored unchanged.
                if (value < BorderMinimumThickness)
                {
                    throw new ArgumentException(@"Positive number required.");
                }

                _borderThickness = value;
                SignalPropertyChanged(BorderThicknessChanged, () => BorderThickness);
            }
        }

#endregion

#region Chart Appearance

        [Category(@"Grid Appearance")]
        [Description(@"The color of the chart grid's border.")]
        [DisplayName(@"Border Color")]
        public SerializableColor GridBorderColor
        {
            get { return _gridBorderColor; }
            set
            {
                _gridBorderColor = value;
                SignalPropertyChanged(GridBorderColorChanged, () => GridBorderColor);
            }
        }

        private bool ShouldSerializeGridBorderColor()
        {
            return !_gridBorderColor.Equals(GridBorderDefaultColor);
        }

        [TypeConverter(typeof(PortionControlTypeConverter))]
        [Description(@"The thickness of the chart grid's border.")]
        [Editor(typeof(SliderEditor), typeof(UITypeEditor))]
        [Category(@"Grid Appearance")]
        [Range(GridBorderMinimumThickness, GridBorderMaximumThickness)]
        [DefaultValue(GridBorderDefaultThickness)]
        [DisplayName(@"Border Thickness")]
        public double GridBorderThickness
        {
            get { return _gridBorderThickness; }
            set
            {
                // Same rule as BorderThickness, using GridBorderMinimumThickness: below 0 throws,
                // 0 and anything larger are stored.
                if (value < GridBorderMinimumThickness)
                {
                    throw new ArgumentException(@"Positive number required.");
                }

                _gridBorderThickness = value;
                SignalPropertyChanged(GridBorderThicknessChanged, () => GridBorderThickness);
            }
        }

        [Category(@"Grid Appearance")]
        [Description(@"The style of the chart grid's border.")]
        [DisplayName(@"Border Style")]
        public SerializableLineStyle GridBorderStyle
        {
            get { return _gridBorderStyle; }
            set
            {
                _gridBorderStyle = value;
                SignalPropertyChanged(GridBorderStyleChanged, () => GridBorderStyle);
            }
        }

        private bool ShouldSerializeGridBorderStyle()
        {
            // Line styles are compared only through their WpfDashStyle values and not as
            // SerializableLineStyle objects. A style with the default dash pattern is therefore
            // not saved.
            return !_gridBorderStyle.WpfDashStyle.Equals(GridBorderStyleDefault.WpfDashStyle);
        }

        [Category(@"Grid Appearance")]
        [DisplayName(@"Background Fill")]
        [Description(@"The background fill style of the chart grid.")]
        public SerializableGradient GridBackgroundFill
        {
            get { return _gridBackgroundFill; }
            set
            {
                _gridBackgroundFill = value;
                SignalPropertyChanged(GridBackgroundFillChanged, () => GridBackgroundFill);
            }
        }

        private bool ShouldSerializeGridBackgroundFill()
        {
            return !_gridBackgroundFill.Equals(GridBackgroundDefaultFill);
        }
        
        [Category(@"Grid Appearance")]
        [Description(@"The color of the chart's grid lines.")]
        [DisplayName(@"Line Color")]
        public SerializableColor GridLineColor
        {
            get { return _gridLineColor; }
            set
            {
                _gridLineColor = value;
                SignalPropertyChanged(GridLineColorChanged, () => GridLineColor);
            }
        }

        private bool ShouldSerializeGridLineColor()
        {
            return !_gridLineColor.Equals(GridLineDefaultColor);
        }

        [TypeConverter(typeof(PortionControlTypeConverter))]
        [Description(@"The thickness of the chart's grid lines.")]
        [Editor(typeof(SliderEditor), typeof(UITypeEditor))]
        [Category(@"Grid Appearance")]
        [Range(GridLineMinimumThickness, GridLineMaximumThickness)]
        [DefaultValue(GridLineDefaultThickness)]
        [DisplayName(@"Line Thickness")]
        public double GridLineThickness
        {
            get { return _gridLineThickness; }
            set
            {
                // Same lower-bound rule as the other thickness setters: negative values throw and
                // the slider maximum of 5 is not enforced.
                if (value < GridLineMinimumThickness)
                {
                    throw new ArgumentException(@"Positive number required.");
                }

                _gridLineThickness = value;
                SignalPropertyChanged(GridLineThicknessChanged, () => GridLineThickness);
            }
        }

        [DisplayName(@"Line Style")]
        [Description(@"The style of the chart surface's grid lines.")]
        [Category(@"Grid Appearance")]
        public SerializableLineStyle GridLineStyle
        {
            get { return _gridLineStyle; }
            set
            {
                _gridLineStyle = value;
                SignalPropertyChanged(GridLineStyleChanged, () => GridLineStyle);
            }
        }

        private bool ShouldSerializeGridLineStyle()
        {
            return !_gridLineStyle.WpfDashStyle.Equals(GridLineStyleDefault.WpfDashStyle);
        }

#endregion

#region Title

        [Description(@"The text that describes the chart.")]
        [Category(@"Appearance")]
        public LocalizedString Title
        {
            get { return _title; }
            set
            {
                _title = value;
                SignalPropertyChanged(TitleChanged, () => Title);
            }
        }

        [Description(@"The color of chart title.")]
        [Category(@"Appearance")]
        [DisplayName(@"Title Color")]
        public SerializableColor TitleColor
        {
            get { return _titleColor; }
            set
            {
                _titleColor = value;
                SignalPropertyChanged(TitleColorChanged, () => TitleColor);
            }
        }

        private bool ShouldSerializeTitleColor()
        {
            return !_titleColor.Equals(TitleDefaultColor);
        }

        [DisplayName(@"Title Size")]
        [DefaultValue(TitleDefaultSize)]
        [Editor(typeof(SliderEditor), typeof(UITypeEditor))]
        [TypeConverter(typeof(PortionControlTypeConverter))]
        [Range(TitleMinimumSize, TitleMaximumSize)]
        [Category(@"Appearance")]
        [Description(@"The amount of space that the title uses in the layout of the component.")]
        public double TitleSize
        {
            get { return _titleSize; }
            set
            {
                // No check against TitleMinimumSize or TitleMaximumSize; those only feed the Range
                // attribute for the editor.
                _titleSize = value;
                SignalPropertyChanged(TitleSizeChanged, () => TitleSize);
            }
        }

        /// <summary>
        /// One value sizes both axis titles, and AxisTitleSizeChanged is the only event for either
        /// of them.
        /// </summary>
        [DefaultValue(AxisTitlelDefaultSize)]
        [DisplayName(@"Axis Title Size")]
        [Editor(typeof(SliderEditor), typeof(UITypeEditor))]
        [TypeConverter(typeof(PortionControlTypeConverter))]
        [Range(AxisTitleMinimumSize, AxisTitleMaximumSize)]
        [Category(@"Appearance")]
        [Description(@"The amount of space that the horizontal and vertical title uses in the layout of the component.")]
        public double AxisTitleSize
        {
            get { return _axisTitleSize; }
            set
            {
                _axisTitleSize = value;
                SignalPropertyChanged(AxisTitleSizeChanged, () => AxisTitleSize);
            }
        }
#endregion

#region Horizontal Axis

        [Category(@"Horizontal Axis")]
        [Description(@"The text that describes the horizontal axis.")]
        [DisplayName(@"Title")]
        public LocalizedString HorizontalAxisTitle
        {
            get { return _xAxisTitle; }
            set
            {
                _xAxisTitle = value;
                SignalPropertyChanged(HorizontalAxisTitleChanged, () => HorizontalAxisTitle);
            }
        }

        [DefaultValue(HorizontalAxisMinDefault)]
        [DisplayName(@"Minimum")]
        [Category(@"Horizontal Axis")]
        [Description(@"The minimum range of the horizontal axis.")]
        public double HorizontalAxisMin
        {
            get { return _horizontalAxisMin; }
            set
            {
                // Stored without comparing it to HorizontalAxisMax, and HorizontalAxisInterval is
                // left unchanged when the range moves.
                _horizontalAxisMin = value;
                SignalPropertyChanged(HorizontalAxisMinChanged, () => HorizontalAxisMin);
            }
        }

        [Category(@"Horizontal Axis")]
        [DisplayName(@"Maximum")]
        [Description(@"The maximum range of the horizontal axis.")]
        [DefaultValue(HorizontalAxisMaxDefault)]
        public double HorizontalAxisMax
        {
            get { return _horizontalAxisMax; }
            set
            {
                _horizontalAxisMax = value;
                SignalPropertyChanged(HorizontalAxisMaxChanged, () => HorizontalAxisMax);
            }
        }

        [DisplayName(@"Division Interval")]
        [Category(@"Horizontal Axis")]
        [Description(@"The distance between the horizontal axis grid lines.")]
        public double HorizontalAxisInterval
        {
            get { return _horizontalAxisInterval; }
            set
            {
                if (value < 0) // division count of 0 allowed (displays only minimum and maximum tick marks)
                {
                    throw new ArgumentException(@"Positive number required.");
                }

                _horizontalAxisInterval = value;
                SignalPropertyChanged(HorizontalAxisIntervalChanged, () => HorizontalAxisInterval);
            }
        }

        /// <summary>
        /// Saves the interval only when it differs from the current range split into ten. For
        /// example, with min 0 and max 50, an interval of 5 is not saved and an interval of 10 is.
        /// The comparison is exact double equality against the computed quotient.
        /// </summary>
        private bool ShouldSerializeHorizontalAxisInterval()
        {
            return !(_horizontalAxisInterval == ((_horizontalAxisMax - _horizontalAxisMin)/HorizontalAxisDivisionsDefault));
        }

        [DisplayName(@"Color")]
        [Category(@"Horizontal Axis")]
        [Description(@"The color of the horizonal axis tick marks and labels.")]
        public SerializableColor HorizontalAxisColor
        {
            get { return _horizontalAxisColor; }
            set
            {
                _horizontalAxisColor = value;
                SignalPropertyChanged(HorizontalAxisColorChanged, () => HorizontalAxisColor);
            }
        }

        private bool ShouldSerializeHorizontalAxisColor()
        {
            return !_horizontalAxisColor.Equals(HorizontalAxisDefaultColor);
        }

        [Editor(typeof(SliderEditor), typeof(UITypeEditor))]
        [Category(@"Horizontal Axis")]
        [Description(@"The length of the tick marks along horizonal axis.")]
        [DisplayName(@"Marker Length")]
        [DefaultValue(HorizontalMarkerDefaultLength)]
        [TypeConverter(typeof(PortionControlTypeConverter))]
        [Range(HorizontalMarkerMinimumLength, HorizontalMarkerMaximumLength)]
        public double HorizontalAxisMarkerLength
        {
            get { return _horizontalAxisMarkerLength; }
            set
            {
                // Negative lengths throw; 0 and anything above the slider maximum of 20 are stored
                // as given.
                if (value < HorizontalMarkerMinimumLength)
                {
                    throw new ArgumentException(@"Positive number required.");
                }

                _horizontalAxisMarkerLength = value;
                SignalPropertyChanged(HorizontalAxisMarkerLengthChanged, () => HorizontalAxisMarkerLength);
            }
        }

        [Category(@"Horizontal Axis")]
        [Range(HorizontalMarkerMinimumThickness, HorizontalMarkerMaximumThickness)]
        [Description(@"The thickness of the tick marks along horizonal axis.")]
        [DisplayName(@"Marker Thickness")]
        [DefaultValue(HorizontalMarkerDefaultThickness)]
        [Editor(typeof(SliderEditor), typeof(UITypeEditor))]
        [TypeConverter(typeof(PortionControlTypeConverter))]
        public double HorizontalAxisMarkerThickness
        {
            get { return _horizontalAxisMarkerThickness; }
            set
            {
                if (value < HorizontalMarkerMinimumThickness)
                {
                    throw new ArgumentException(@"Positive number required.");
                }

                _horizontalAxisMarkerThickness = value;
                SignalPropertyChanged(HorizontalAxisMarkerThicknessChanged, () => HorizontalAxisMarkerThickness);
            }
        }

        [Category(@"Horizontal Axis")]
        [DisplayName(@"Number Format")]
        [Description(@"The number format of the horizonal axis labels.")]
        public NumberFormat HorizontalAxisNumberFormat
        {
            get { return _horizontalAxisNumberFormat; }
            set
            {
                _horizontalAxisNumberFormat = value;
                SignalPropertyChanged(HorizontalAxisNumberFormatChanged, () => HorizontalAxisNumberFormat);
            }
        }

        private bool ShouldSerializeHorizontalAxisNumberFormat()
        {
            return !(_horizontalAxisNumberFormat.ToString().Equals(HorizontalAxisDefaultNumberFormat.ToString()));
        }

        [DefaultValue(HorizontalTextDefaultSize)]
        [Category(@"Horizontal Axis")]
        [Description(@"The amount of space that the horizontal axis labels use in the layout of the component.")]
        [DisplayName(@"Marker Label Size")]
        [Range(HorizontalTextMinimumSize, HorizontalTextMaximumSize)]
        [Editor(typeof(SliderEditor), typeof(UITypeEditor))]
        [TypeConverter(typeof(PortionControlTypeConverter))]
        public double HorizontalAxisTextSize
        {
            get { return _horizontalAxisTextSize; }
            set
            {
                // Stored without a bounds check, like the other text size setters.
                _horizontalAxisTextSize = value;
                SignalPropertyChanged(HorizontalAxisTextSizeChanged, () => HorizontalAxisTextSize);
            }
        }

        /// <summary>
        /// With no ShouldSerialize method, the DefaultValue attribute alone tells the designer that
        /// true need not be saved.
        /// </summary>
        [DefaultValue(HorizontalLineDefault)]
        [Category(@"Horizontal Axis")]
        [Description(@"Controls whether to show the horizonal axis line.")]
        [DisplayName(@"Show Axis Line")]
        public bool ShowHorizontalAxisLine
        {
            get { return _horizontalAxisShowAxisLine; }
            set
            {
                _horizontalAxisShowAxisLine = value;
                SignalPropertyChanged(ShowHorizontalAxisLineChanged, () => ShowHorizontalAxisLine);
            }
        }

#endregion

#region Vertical Axis

        /// <summary>
        /// The vertical axis properties mirror the horizontal ones, with the same checks, events
        /// and serialization rules.
        /// </summary>
        [Category(@"Vertical Axis")]
        [Description(@"The text that describes the vertical axis.")]
        [DisplayName(@"Title")]
        public LocalizedString VerticalAxisTitle
        {
            get { return _yAxisTitle; }
            set
            {
                _yAxisTitle = value;
                SignalPropertyChanged(VerticalAxisTitleChanged, () => VerticalAxisTitle);
            }
        }

        [Category(@"Vertical Axis")]
        [Description(@"The minimum range of the vertical axis.")]
        [DisplayName(@"Minimum")]
        [DefaultValue(VerticalAxisMinDefault)]
        public double VerticalAxisMin
        {
            get { return _verticalAxisMin; }
            set
            {
                _verticalAxisMin = value;
                SignalPropertyChanged(VerticalAxisMinChanged, () => VerticalAxisMin);
            }
        }

        [Category(@"Vertical Axis")]
        [Description(@"The maximum range of the vertical axis.")]
        [DefaultValue(VerticalAxisMaxDefault)]
        [DisplayName(@"Maximum")]
        public double VerticalAxisMax
        {
            get { return _verticalAxisMax; }
            set
            {
                _verticalAxisMax = value;
                SignalPropertyChanged(VerticalAxisMaxChanged, () => VerticalAxisMax);
            }
        }
        
        [Category(@"Vertical Axis")]
        [DisplayName(@"Division Interval")]
        [Description(@"The distance between the vertical axis grid lines.")]
        public double VerticalAxisInterval
        {
            get { return _verticalAxisInterval; }
            set
            {
                if (value < 0) // division count of 0 allowed (displays only minimum and maximum tick marks)
                {
                    throw new ArgumentException(@"Positive number required.");
                }
                
                _verticalAxisInterval = value;
                SignalPropertyChanged(VerticalAxisIntervalChanged, () => VerticalAxisInterval);
            }
        }

        private bool ShouldSerializeVerticalAxisInterval()
        {
            // Same rule as the horizontal interval. For example, with min -20 and max 80, the
            // range over ten is 10, so an interval of 10 is not saved while 20 is.
            return !(_verticalAxisInterval == ((_verticalAxisMax - _verticalAxisMin)/VerticalAxisDivisionsDefault));
        }

        [DisplayName(@"Color")]
        [Category(@"Vertical Axis")]
        [Description(@"The color of the vertical axis tick marks and labels.")]
        public SerializableColor VerticalAxisColor
        {
            get { return _verticalAxisColor; }
            set
            {
                _verticalAxisColor = value;
                SignalPropertyChanged(VerticalAxisColorChanged, () => VerticalAxisColor);
            }
        }

        private bool ShouldSerializeVerticalAxisColor()
        {
            return !_verticalAxisColor.Equals(VerticalAxisDefaultColor);
        }

        [DefaultValue(VerticalMarkerDefaultLength)]
        [DisplayName(@"Marker Length")]
        [Category(@"Vertical Axis")]
        [Editor(typeof(SliderEditor), typeof(UITypeEditor))]
        [TypeConverter(typeof(PortionControlTypeConverter))]
        [Range(VerticalMarkerMinimumLength, VerticalMarkerMaximumLength)]
        [Description(@"The length of the tick marks along vertical axis.")]
        public double VerticalAxisMarkerLength
        {
            get { return _verticalAxisMarkerLength; }
            set
            {
                // Negative lengths throw; zero is accepted.
                if (value < VerticalMarkerMinimumLength)
                {
                    throw new ArgumentException(@"Positive number required.");
                }

                _verticalAxisMarkerLength = value;
                SignalPropertyChanged(VerticalAxisMarkerLengthChanged, () => VerticalAxisMarkerLength);
            }
        }

        [Category(@"Vertical Axis")]
        [Range(VerticalMarkerMinimumThickness, VerticalMarkerMaximumThickness)]
        [Description(@"The thickness of the tick marks along vertical axis.")]
        [DefaultValue(VerticalMarkerDefaultThickness)]
        [DisplayName(@"Marker Thickness")]
        [TypeConverter(typeof(PortionControlTypeConverter))]
        [Editor(typeof(SliderEditor), typeof(UITypeEditor))]
        public double VerticalAxisMarkerThickness
        {
            get { return _verticalAxisMarkerThickness; }
            set
            {
                if (value < VerticalMarkerMinimumThickness)
                {
                    throw new ArgumentException(@"Positive number required.");
                }

                _verticalAxisMarkerThickness = value;
                SignalPropertyChanged(VerticalAxisMarkerThicknessChanged, () => VerticalAxisMarkerThickness);
            }
        }

        [Category(@"Vertical Axis")]
        [DisplayName(@"Number Format")]
        [Description(@"The number format of the vertical axis labels.")]
        public NumberFormat VerticalAxisNumberFormat
        {
            get { return _verticalAxisNumberFormat; }
            set
            {
                _verticalAxisNumberFormat = value;
                SignalPropertyChanged(VerticalAxisNumberFormatChanged, () => VerticalAxisNumberFormat);
            }
        }

        private bool ShouldSerializeVerticalAxisNumberFormat()
        {
            return !(_verticalAxisNumberFormat.ToString().Equals(VerticalAxisDefaultNumberFormat.ToString()));
        }

        [Description(@"The amount of space that the vertical axis labels use in the layout of the component.")]
        [DisplayName(@"Marker Label Size")]
        [Category(@"Vertical Axis")]
        [Editor(typeof(SliderEditor), typeof(UITypeEditor))]
        [TypeConverter(typeof(PortionControlTypeConverter))]
        [Range(VerticalTextMinimumSize, VerticalTextMaximumSize)]
        [DefaultValue(VerticalTextDefaultSize)]
        public double VerticalAxisTextSize
        {
            get { return _verticalAxisTextSize; }
            set
            {
                // Any value is stored, including ones outside the Range of 0 to 100.
                _verticalAxisTextSize = value;
                SignalPropertyChanged(VerticalAxisTextSizeChanged, () => VerticalAxisTextSize);
            }
        }

        [Category(@"Vertical Axis")]
        [DisplayName(@"Show Axis Line")]
        [DefaultValue(VerticalLineDefault)]
        [Description(@"Controls whether to show the vertical axis line.")]
        public bool ShowVerticalAxisLine
        {
            get { return _verticalAxisShowAxisLine; }
            set
            {
                _verticalAxisShowAxisLine = value;
                SignalPropertyChanged(ShowVerticalAxisLineChanged, () => ShowVerticalAxisLine);
            }
        }

#endregion

#region Data Series Support

        [Category(@"Data")]
        [Description(@"The data series on the chart.")]
        [Editor(typeof(DataSeriesEditor), typeof(UITypeEditor))]
        [DisplayName(@"Data Series")]
        public ObservableCollection<DataSeries> Data
        {
            get { return _dataSeriesCollection; }
            set
            {
                // Before the swap, the handler is detached from the old collection and its series
                // are unregistered. Later edits to the old collection then no longer reach this
                // chart.
                if (_dataSeriesCollection != null)
                {
                    _dataSeriesCollection.CollectionChanged -= DataSeriesCollectionChanged;
                    UnregisterDataSeries(_dataSeriesCollection);
                }

                // The value must not be null, because the subscription on the next line
                // dereferences it. The new series are registered only when Register has already
                // stored a registry.
                _dataSeriesCollection = value;
                _dataSeriesCollection.CollectionChanged += DataSeriesCollectionChanged;
                RegisterDataSeries(_dataSeriesCollection);

                SignalPropertyChanged(DataChanged, () => Data);
            }
        }

        /// <summary>
        /// Write-only. The provider is stored for series that AddNewDataSeries creates later and is
        /// pushed to each current item, read as a Node. Series that arrive through the Data setter
        /// or by direct collection edits do not receive it here.
        /// </summary>
        public IServiceProvider ServiceProvider
        {
            set
            {
                _serviceProvider = value;
                foreach (Node node in _dataSeriesCollection)
                {
                    node.ServiceProvider = value;
                }
            }
        }
#endregion

#region Add And Remove Data Series

        /// <summary>
        /// Builds a series, picks its color and adds it to the collection. The Add triggers
        /// DataSeriesCollectionChanged, which registers the series and shows the legend for a first
        /// series, before DataChanged is raised.
        /// </summary>
        public void AddNewDataSeries()
        {
            // Uses the count before adding, so with two series present the new one is named
            // "DataSeries 2". After a removal, the same number can come up again.
            DataSeries series = new DataSeries("DataSeries " + Data.Count, _serviceProvider);

            // The color is chosen before the new series joins the collection, so only existing
            // series' colors are weighed, together with the background and the grid line color.
            series.Color = SerializableColor.GetRandomColor(GetColorRatios(), 75, GetVisiblePlotBackgroundColor());

            _dataSeriesCollection.Add(series);

            SignalDataChanged();
        }

        /// <summary>
        /// Weights are 4 for the visible plot background, 1 for the grid line color and 2 for each
        /// existing series. With three series, the list holds five entries.
        /// </summary>
        private List<ColorRatio> GetColorRatios()
        {
            var ratios = new List<ColorRatio>();

            ratios.Add(new ColorRatio(GetVisiblePlotBackgroundColor(), 4));
            ratios.Add(new ColorRatio(GridLineColor, 1));

            foreach (DataSeries dataSeries in Data)
            {
                ratios.Add( new ColorRatio(dataSeries.Color, 2) );
            }

            return ratios;
        }

        /// <summary>
        /// Falls back in order: the grid fill's primary color if opaque, then the chart background
        /// fill's primary color if opaque, then the control's BackColor. BackColor is a
        /// System.Drawing.Color and is copied component by component into a SerializableColor.
        /// </summary>
        private SerializableColor GetVisiblePlotBackgroundColor()
        {
            if (GridBackgroundFill.PrimaryColor.IsOpaque)
            {
                return GridBackgroundFill.PrimaryColor;
            }
            if (BackgroundFill.PrimaryColor.IsOpaque)
            {
                return BackgroundFill.PrimaryColor;
            }
            return new SerializableColor(BackColor.A, BackColor.R, BackColor.G, BackColor.B);
        }

        /// <summary>
        /// The argument is cast to DataSeries, so an object of another type throws
        /// InvalidCastException inside CanRemoveDataSeries. A series not in the collection throws
        /// ArgumentException. A successful removal runs the collection handler, which unregisters
        /// the series and may collapse the legend, and then raises DataChanged.
        /// </summary>
        public void RemoveDataSeries(object dataSeries)
        {
            if ( !CanRemoveDataSeries(dataSeries) )
            {
                throw new ArgumentException(@"Cannot remove specified data series.");
            }

            if (_dataSeriesCollection.Remove((DataSeries) dataSeries))
            {
                SignalDataChanged();
            }
    }

        public bool CanAddDataSeries()
        {
            // There is no limit on the number of series; adding is always allowed.
            return true;
        }

        public bool CanRemoveDataSeries(object dataSeries)
        {
            return _dataSeriesCollection.Contains((DataSeries) dataSeries);
    }
#endregion

        /// <summary>
        /// Raises DataChanged only. Unlike the Data setter, it sends no PropertyChanged
        /// notification for Data.
        /// </summary>
        private void SignalDataChanged()
        {
            if (DataChanged != null)
            {
                DataChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Raises the given property event if it has subscribers, then PropertyChanged for the
        /// property named by the expression. The event is passed in as a delegate value, so the
        /// null check and the call use the same handler list.
        /// </summary>
        private void SignalPropertyChanged(EventHandler eventHandler, Expression<Func<object>> property)
        {
            if (eventHandler != null)
            {
                eventHandler(this, new EventArgs());
}

            PropertyChanged.Notify(property);
        }

#region IParameterDocumentUser Members

        /// <summary>
        /// The chart itself reacts to none of these three IParameterDocumentUser callbacks; their
        /// bodies are empty.
        /// </summary>
        public void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroup pollingGroup)
        {

        }

        public void ParametersUnavailable(IParameterPollingGroup pollingGroup)
        {
        }

        public void SecurityLevelChanged(IParameterPollingGroup pollingGroup)
        {
        }

        public void Register(ParameterDocumentUserRegistry registrationService,
            ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
        {
            // The registry and delegate are stored first because RegisterDataSeries returns at
            // once while the registry field is null. Existing series are then registered before
            // the chart registers itself.
            _parameterDocumentRegistrationService = registrationService;
            _pollingGroupProviderDelegate = pollingGroupProvider;

            RegisterDataSeries(_dataSeriesCollection);

            _parameterDocumentRegistrationService.RegisterIndependentParameterDocumentUser(this, _pollingGroupProviderDelegate);
        }

        public void Unregister(ParameterDocumentUserRegistry registrationService)
        {
            // Returns at once if Register never ran or Unregister already ran, so calling it twice
            // is harmless. The passed registrationService is not used; the stored one is.
            if (_parameterDocumentRegistrationService == null)
            {
                return;
            }

            // Series are unregistered before the chart itself. The fields are then cleared, so
            // later collection changes no longer register or unregister anything.
            UnregisterDataSeries(_dataSeriesCollection);

            _parameterDocumentRegistrationService.UnregisterIndependentParameterDocumentUser(this);
            _parameterDocumentRegistrationService = null;
            _pollingGroupProviderDelegate = null;
        }

#endregion

        /// <summary>
        /// Keeps registration and legend visibility in step with the collection. Removed items are
        /// unregistered, added items are registered, and the legend is shown or collapsed by item
        /// count.
        /// </summary>
        private void DataSeriesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                UnregisterDataSeries(e.OldItems);
            }
            else if (e.Action == NotifyCollectionChangedAction.Add)
            {
                RegisterDataSeries(e.NewItems);

                // A count of 1 after an Add means the collection was empty before. Reassigning the
                // position reruns its setter, which restores the Auto width for Right after
                // SetMinimumLegendColumnWidth pinned it to 25 when the collection emptied.
                if (_dataSeriesCollection.Count == 1) // first data series
                {
                    LegendVisibility = Visibility.Visible;

                    // set the position, which also sets the legend column width
                    LegendPosition = LegendPosition;
                }
            }

            // Runs for every action, including Reset, Replace and Move, which skip both branches
            // above. For example, removing the last series unregisters it, collapses the legend
            // and sets the width to 25.
            if (_dataSeriesCollection.Count == 0)
            {
                LegendVisibility = Visibility.Collapsed;

                SetMinimumLegendColumnWidth();
            }
        }

        /// <summary>
        /// Changes only the width. Row, column and orientation keep the current placement, so
        /// LegendPosition still reads the same.
        /// </summary>
        private void SetMinimumLegendColumnWidth()
        {
            LegendColumnWidth = new GridLength(LegendMinimumWidth);

            PropertyChanged.Notify(() => LegendColumnWidth);
        }

        /// <summary>
        /// Takes an IList so it accepts both a whole collection and e.NewItems; each item is cast
        /// to DataSeries. Does nothing until Register has stored a registry.
        /// </summary>
        private void RegisterDataSeries(System.Collections.IList dataSeriesCollection)
        {
            if (_parameterDocumentRegistrationService == null)
            {
                return;
            }

            foreach (DataSeries dataSeries in dataSeriesCollection)
            {
                dataSeries.Register(_parameterDocumentRegistrationService, _pollingGroupProviderDelegate);
            }
        }

        /// <summary>
        /// Mirror of RegisterDataSeries, with the same early return when no registry is stored.
        /// </summary>
        private void UnregisterDataSeries(System.Collections.IList dataSeriesCollection)
        {
            if (_parameterDocumentRegistrationService == null)
            {
                return;
            }

            foreach (DataSeries dataSeries in dataSeriesCollection)
            {
                dataSeries.Unregister(_parameterDocumentRegistrationService);
            }
        }

#region Private Members
        /// <summary>
        /// Backing fields. Setters write them before raising events, and the constructor writes
        /// them directly without any events.
        /// </summary>
        private LocalizedString _title;
        private LocalizedString _xAxisTitle;
        private LocalizedString _yAxisTitle;

        private double _titleSize;
        private double _axisTitleSize;

        private double _horizontalAxisMin;
        private double _horizontalAxisMax;
        private double _horizontalAxisInterval;
        private SerializableColor _horizontalAxisColor;
        private double _horizontalAxisMarkerLength;
        private double _horizontalAxisMarkerThickness;
        private NumberFormat _horizontalAxisNumberFormat;
        private double _horizontalAxisTextSize;
        private bool _horizontalAxisShowAxisLine;

        private double _verticalAxisMin;
        private double _verticalAxisMax;
        private double _verticalAxisInterval;
        private SerializableColor _verticalAxisColor;
        private double _verticalAxisMarkerLength;
        private double _verticalAxisMarkerThickness;
        private NumberFormat _verticalAxisNumberFormat;
        private double _verticalAxisTextSize;
        private bool _verticalAxisShowAxisLine;

        private SerializableGradient _backgroundFill;
        private SerializableGradient _borderFill;
        private double _borderThickness;
        
        private double _gridLineThickness;
        private double _gridBorderThickness;

        private SerializableLineStyle _gridBorderStyle;
        private SerializableLineStyle _gridLineStyle;

        private SerializableColor _gridBorderColor;
        private SerializableGradient _gridBackgroundFill;
        private SerializableColor _gridLineColor;

        private SerializableColor _legendTextColor;
        private SerializableColor _legendBorderColor;
        private SerializableGradient _legendBackgroundFill;
        private double _legendTextSize;

        /// <summary>
        /// Left at its enum default, Visible, until DataSeriesCollectionChanged first assigns it.
        /// </summary>
        private Visibility _legendVisibility;

        /// <summary>
        /// Null until Register and set back to null by Unregister. It acts as the registered flag
        /// checked by both helper methods and by Unregister.
        /// </summary>
        private ParameterDocumentUserRegistry _parameterDocumentRegistrationService = null;
        private ParameterDocumentUserRegistry.PollingGroupProviderDelegate _pollingGroupProviderDelegate = null;
#endregion
    }
}
