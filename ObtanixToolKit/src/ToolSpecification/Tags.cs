/*
 * Collects, as compile-time string constants, the element and attribute names of the tool
 * specification format, so each name is spelled in one place. Constants prefixed Node name
 * elements and constants prefixed Attr name attributes; the value, not the identifier, is the text
 * that appears in a specification. Many Attr values such as "Name", "Type" and "Label" are shared,
 * so the element an attribute sits on decides its meaning. Being const, each value is substituted
 * into the code that uses it when that code is compiled.
 */
using System;

namespace Obtanix.ToolKit.ToolSpecification
{
	internal static class Tags
	{
		/// <summary>
		/// The root element's text is "ServiceTool" although the constant is named NodeTool;
		/// renaming the constant leaves specifications untouched, but changing the value changes
		/// the element name that is read and written.
		/// </summary>
		public const string NodeTool = "ServiceTool";
		public const string NodeOnlineView = "OnlineView";
		public const string NodeSettingsView = "SettingsView";
		public const string NodePage = "Page";
		public const string NodeTextRow = "TextRow";
		public const string NodeEnumerationRow = "EnumerationRow";
		public const string NodeSwitchablePanelView = "SwitchablePanelView";
		/// <summary>
		/// The value capitalises the B in "CheckBoxRow" while the identifier writes Checkbox, so
		/// text copied from the identifier would not match this value under a case-sensitive
		/// comparison.
		/// </summary>
		public const string NodeCheckboxRow = "CheckBoxRow";
		public const string NodeLedRow = "LedRow";
		public const string NodeLookupTable2D = "LookupTable2D";
		public const string NodeTrendChart = "TrendChart";
		public const string NodeBarChart = "BarChart";
		public const string NodeParameterGroup = "ParameterGroup";
		public const string NodeToolLabel = "ToolLabel";
		public const string NodeStaticImage = "StaticImage";
		public const string NodeFunctionButton = "FunctionButton";
		public const string NodeToggleButton = "ToggleButton";
		public const string NodeMomentaryButton = "MomentaryButton";
		public const string NodeNavigationButton = "NavigationButton";
		public const string NodeOfflineEditorButton = "OfflineEditorButton";
		public const string NodeRunButton = "RunButton";
		public const string NodeToolPropertiesPanel = "ToolPropertiesPanel";
		public const string NodeEventStatusControl = "EventStatusControl";
		public const string NodeLogicManager = "LogicManager";
		/// <summary>
		/// The value is "ImagePanel", without the ToolKit part of the identifier; the
		/// NodeToolKitImagePanel and AttrToolKitImagePanel constants further down go with it by
		/// name.
		/// </summary>
		public const string NodeToolKitImagePanel = "ImagePanel";
		/// <summary>
		/// The identifier says GaugePanel but the element text is "RoundGauge"; the AttrGaugePanel
		/// colour constants pair with it by name.
		/// </summary>
		public const string NodeGaugePanel = "RoundGauge";
		public const string NodePlot = "Plot";
		public const string NodeSwitchablePanel = "SwitchablePanel";
		public const string NodeLookupTable3D = "LookupTable3D";
		public const string NodeArray1D = "Array1D";
		public const string NodeStringRow = "StringRow";
        public const string NodeDeviceApplication = "DeviceApplication";
		/// <summary>
		/// Last of the top-level element names; further Node constants (PanelMapping, Bar,
		/// Threshold, ReferenceLine, ImageMapping, Column) are declared among the attributes below,
		/// so the prefix, not the region, marks an element name.
		/// </summary>
		public const string NodeUnsupportedControl = "UnsupportedControl";
		#region attribute

		/// <summary>
		/// The value "Name" here is the same string used for views, pages, parameter groups,
		/// functions, switchable panels, event status columns and device applications, so a lookup
		/// by any of these constants finds the name on whichever element it is applied to.
		/// </summary>
		public const string AttrToolName = "Name";
		public const string AttrToolVersion = "Version";
		public const string AttrToolDescription = "Description";
		public const string AttrToolHelpFileName = "HelpFileName";
		public const string AttrToolHideHomePage = "HideHomePage";
        public const string AttrToolShowPropsOnHomePage = "ShowPropertiesOnHomePage";

		public const string AttrViewName = "Name";
		public const string AttrPageName = "Name";
		/// <summary>
		/// Page ordering uses "Index", while navigation and offline editor buttons use the distinct
		/// value "PageIndex", so the two constants are not interchangeable.
		/// </summary>
		public const string AttrPageIndex = "Index";

		public const string AttrSidParamName = "SidParamName";
		public const string AttrSpecification = "Specification";
		public const string AttrIdentifier = "Identifier";
		public const string AttrDescription = "Description";
		public const string AttrUpdateContinuously = "UpdateContinuously";

		public const string AttrLocation = "Location";
		public const string AttrSize = "Size";
		public const string AttrReadOnly = "ReadOnly";
        public const string AttrIsShared = "IsShared";
		public const string AttrTabIndex = "TabIndex";
		public const string AttrFontSize = "FontSize";
		public const string AttrFontStyle = "FontStyle";
		public const string AttrHighlightColor = "HighlightColor";
		public const string AttrNumberFormat = "NumberFormat";
		public const string AttrUnits = "Units";
		public const string AttrMinValue = "MinValue";
		public const string AttrMaxValue = "MaxValue";
		public const string AttrMultiplier = "Multiplier";
		public const string AttrReverseLogic = "ReverseLogic";

        // for devices
        public const string AttrDeviceApplicationName = "Name";
        public const string AttrDeviceApplicationSpecification = "Specification";
        /// <summary>
        /// Unlike AttrDescription, the device application description is stored under
        /// "ApplicationDescription", while its Name, Specification and Identifier values equal the
        /// general attribute values.
        /// </summary>
        public const string AttrDeviceApplicationDescription = "ApplicationDescription";
        public const string AttrDeviceApplicationIdentifier = "Identifier";

        public const string AttrLedRowTrueColor = "TrueColor";
		public const string AttrLedRowFalseColor = "FalseColor";
		public const string AttrEnumerationRowControlType = "ControlType";
		public const string AttrTextRowShowUpDownButtons = "ShowUpDownButtons";
		public const string AttrTextRowFastIncrementPercentage = "FastIncrementPercentage";
		public const string AttrTextRowSlowIncrementPercentage = "SlowIncrementPercentage";
		
		#region SwitchablePanel
		
		/// <summary>
		/// A switchable panel names a default panel and an else panel, and each PanelMapping
		/// element ties a "ParamValue" to a "PanelName"; the panel's own Name attribute is again
		/// the shared "Name" text.
		/// </summary>
		public const string AttrSwitchablePanelDefaultPanelName = "DefaultPanelName";
		public const string AttrSwitchablePanelElsePanelName = "ElsePanelName";
		public const string AttrSwitchablePanelName = "Name";
		public const string NodeSwitchablePanelMapping = "PanelMapping";
		public const string AttrSwitchablePanelMappingValue = "ParamValue";
		public const string AttrSwitchablePanelMappingPanelName = "PanelName";

		#endregion

		#region LookupTable2D

		/// <summary>
		/// The 2D lookup table attributes split into an index side and an output side, each with
		/// label, number format, units and a continuous update flag, plus one range indexing flag.
		/// </summary>
		public const string AttrLookupTableIsRangeIndexing = "IsRangeIndexing";
		public const string AttrLookupTableIndexLabel = "IndexLabel";
		public const string AttrLookupTableIndexNumberFormat = "IndexNumberFormat";
		public const string AttrLookupTableIndexUnits = "IndexUnits";
		public const string AttrLookupTableUpdateIndexContinuously = "UpdateIndexContinuously";
		public const string AttrLookupTableOutputLabel = "OutputLabel";
		public const string AttrLookupTableOutputNumberFormat = "OutputNumberFormat";
		public const string AttrLookupTableOutputUnits = "OutputUnits";
		public const string AttrLookupTableUpdateOutputContinuously = "UpdateOutputContinuously";
		
		#endregion

		#region LookupTable3D

		public const string AttrLookupTable3DHorizontalIndexLabel = "HorizontalIndexLabel";
		public const string AttrLookupTable3DHorizontalIndexNumberFormat = "HorizontalIndexNumberFormat";
		public const string AttrLookupTable3DHorizontalIndexUnits = "HorizontalIndexUnits";
		public const string AttrLookupTable3DUpdateHorizontalIndexContinuously = "UpdateHorizontalIndexContinuously";
		public const string AttrLookupTable3DVerticalIndexLabel = "VerticalIndexLabel";
		public const string AttrLookupTable3DVerticalIndexNumberFormat = "VerticalIndexNumberFormat";
		public const string AttrLookupTable3DVerticalIndexUnits = "VerticalIndexUnits";
		public const string AttrLookupTable3DUpdateVerticalIndexContinuously = "UpdateVerticalIndexContinuously";		
		
		#endregion
		
		/// <summary>
		/// Element names Bar and Threshold sit among the bar chart attributes and are matched to it
		/// only by name.
		/// </summary>
		public const string NodeBarChartBar = "Bar";
		public const string NodeBarChartThreshold = "Threshold";
		public const string AttrBarChartLabel = "Label";
		public const string AttrBarChartTitle = "Title";
		public const string AttrBarChartBarColor = "BarColor";
		public const string AttrBarChartDisplayChartValues = "DisplayChartValues";
		public const string AttrBarChartGridAxisTitle = "GridAxisTitle";		
        public const string AttrBarChartHighValue = "HighValue";
		public const string AttrBarChartLowValue = "LowValue";
		public const string AttrBarChartMajorGrid = "MajorGrid";
		public const string AttrBarChartMinorGrid = "MinorGrid";
		public const string AttrBarChartOrientation = "Orientation";
		public const string AttrBarChartParameterNameAxisTitle = "ParameterNameGridAxisTitle";
		public const string AttrBarChartLineColor = "LineColor";
		public const string AttrBarChartAboveColor = "AboveColor";
		public const string AttrBarChartConstantValue = "ConstantValue";
		public const string AttrBarChartThresholdType = "Type";
		public const string AttrBarChartThresholdDisplayType = "DisplayType";
		
		/// <summary>
		/// Reference line attributes Type, ConstantValue and LineColor have the same values as the
		/// bar chart threshold type, constant value and line colour attributes, so the same text is
		/// read from either element.
		/// </summary>
		public const string NodeReferenceLine = "ReferenceLine";
		public const string AttrReferenceLineType = "Type";
		public const string AttrReferenceLineConstantValue = "ConstantValue";
		public const string AttrReferenceLineLineColor = "LineColor";
		public const string AttrTrendChartSampleRate = "SampleRate";
		public const string AttrTrendChartTimeSpan = "TimeSpan";
		public const string AttrTrendChartLegendHeight = "LegendHeight";
		/// <summary>
		/// "Label" is also the bar chart label value, and "Color" differs from the "LineColor" used
		/// for reference lines and thresholds.
		/// </summary>
		public const string AttrPlotLabel = "Label";
		public const string AttrPlotColor = "Color";
		public const string AttrPlotAutoScale = "AutoScale";
		public const string AttrPlotScaleLow = "ScaleLow";
		public const string AttrPlotScaleHigh = "ScaleHigh";
		public const string AttrPlotShowSamples = "ShowSamples";
		public const string AttrParameterGroupName = "Name";
		public const string AttrParameterGroupShowRightSeparator = "ShowRightSeparator";
		public const string AttrToolLabelText = "Text";		
		public const string AttrToolLabelTextDirection = "TextDirection";
		public const string AttrToolLabelTextTrimming = "TextTrimming";
		public const string AttrToolLabelTextFormat = "TextFormat";
		public const string AttrToolLabelTextAlign = "TextAlign";
		public const string AttrGaugePanelNeedleColor = "NeedleColor";
		public const string AttrGaugePanelSweepColor = "SweepColor";
		/// <summary>
		/// Function buttons are named with the shared "Name" value; the button text, colours and
		/// image name below are separate attributes.
		/// </summary>
		public const string AttrFunctionName = "Name";
		public const string AttrButtonText = "ButtonText";
		public const string AttrButtonColor = "ButtonColor";
		public const string AttrButtonTextColor = "TextColor";
		public const string AttrButtonImageName = "ImageName";
		/// <summary>
		/// A toggle button has true and false variants of text, button colour, text colour and
		/// image name, each with its own attribute value.
		/// </summary>
		public const string AttrToogleButtonFalseText = "FalseText";
		public const string AttrToogleButtonTrueText = "TrueText";
		public const string AttrToogleButtonFalseButtonColor = "FalseButtonColor";
		public const string AttrToogleButtonTrueButtonColor = "TrueButtonColor";
		public const string AttrToogleButtonFalseTextColor = "FalseTextColor";
		public const string AttrToogleButtonTrueTextColor = "TrueTextColor";
		public const string AttrToogleButtonFalseImageName = "FalseImageName";
		public const string AttrToogleButtonTrueImageName = "TrueImageName";
		public const string AttrToolPropertiesDockStyle = "DockStyle";
		
		/// <summary>
		/// The image panel pairs "ParamValue" with "ImageName" in each ImageMapping element and
		/// carries an "ElseImageName"; the ParamValue text is the same as in switchable panel
		/// mappings.
		/// </summary>
		public const string NodeToolKitImagePanelImageMapping = "ImageMapping";
		public const string AttrToolKitImagePanelElseImageName = "ElseImageName";
		public const string AttrToolKitImagePanelImageValue = "ParamValue";
		public const string AttrToolKitImagePanelImageName = "ImageName";
		public const string NodeEventStatusColumn = "Column";
		public const string AttrEventStatusColumnName = "Name";
		public const string AttrEventStatusColumnHeaderText = "HeaderText";
		public const string AttrEventStatusColumnWidth = "Width";
		public const string AttrEventStatusColumnVisible = "Visible";
		public const string AttrLogicManagerTitle = "Title";
		public const string AttrLogicManagerDelayOffText = "DelayOffText";
		public const string AttrLogicManagerDelayOffUnits = "DelayOffUnits";
		public const string AttrLogicManagerDelayOnText = "DelayOnText";
		public const string AttrLogicManagerDelayOnUnits = "DelayOnUnits";
		public const string AttrLogicManagerShowRightSeparator = "ShowRightSeparator";
		public const string AttrNavigationButtonPageIndex = "PageIndex";
		public const string AttrOfflineEditorButtonPageIndex = "PageIndex";
		public const string AttrRunButtonCommand = "Command";
		public const string AttrRunButtonCommandArguments = "CommandArguments";
		/// <summary>
		/// Shares the value "Type" with the threshold and reference line type attributes.
		/// </summary>
		public const string AttrUnsupportedControlType = "Type";

		#endregion
	}
}
