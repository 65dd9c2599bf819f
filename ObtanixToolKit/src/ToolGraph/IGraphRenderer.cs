/*
 * Declares callbacks through which a caller hands over a tool's elements one at a time. Each
 * Render method receives that element's settings as plain values rather than as the control
 * itself, and only RenderUnsupportedControl is given a Node. BeginChildren and EndChildren take no
 * arguments, so an implementer can tell which elements sit inside which only from the order of
 * calls around them. Most element methods end with location, size and isShared; the bar,
 * threshold, reference line, plot, event status column and switchable panel methods carry no
 * placement of their own.
 */
using System.Collections.Generic;
using System.Drawing;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.BarChart;
using static Obtanix.ToolKit.Tool.BarChart.Threshold;
using static Obtanix.ToolKit.Tool.EnumerationRow;
using static Obtanix.ToolKit.Tool.OrientableLabel;
using Obtanix.ToolKit.Tool.ReferenceLine;
using static Obtanix.ToolKit.Tool.SpinEditTextBox;
using Obtanix.ToolKit.Tool.SwitchablePanel;

namespace Obtanix.ToolKit.ToolGraph
{
    public interface IGraphRenderer
    {
        /// <summary>
        /// Takes no arguments, so a renderer that needs nesting must keep its own depth or stack
        /// and push a level here.
        /// </summary>
        void BeginChildren();

        /// <summary>
        /// Counterpart to BeginChildren; a renderer that tracks depth pops one level here, so an
        /// unmatched call leaves its depth off by one.
        /// </summary>
        void EndChildren();

        /// <summary>
        /// Carries only document-wide settings: localized strings, a plain help file name and two
        /// home page flags, with no placement or sharing flag.
        /// </summary>
        void RenderToolDocument(
            LocalizedString toolName,
            LocalizedString version,
            LocalizedString description,
            string helpFileName,
            bool hideHomePage,
            bool showPropsOnHomePage);

        /// <summary>
        /// A page is identified by its Guid, the same type that RenderNavigationButton takes and
        /// that RenderOfflineEditorButton takes as an array.
        /// </summary>
        void RenderPage(
            LocalizedString name,
            System.Guid guid,
            bool isShared);

        /// <summary>
        /// Has the same signature as RenderSettingsView, so a renderer tells the two view kinds
        /// apart only by which method is called.
        /// </summary>
        void RenderOnlineView(
             LocalizedString name,
             bool isShared,
             DeviceApplications deviceApplications);

        void RenderSettingsView(
            LocalizedString name,
            bool isShared,
            DeviceApplications deviceApplications);

        /// <summary>
        /// showRightSeparator is the same plain flag that RenderLogicManager receives.
        /// </summary>
        void RenderParameterGroup(
             LocalizedString title,
             bool showRightSeparator,
             Point location,
             Size size,
             bool isShared);

        /// <summary>
        /// panelMapping maps string keys to SwitchablePanel objects; nothing in the signature
        /// guarantees that defaultPanelName or elsePanelKey appear among those keys, so an
        /// implementer should handle a missing key.
        /// </summary>
        void RenderSwitchablePanelView(
             ToolParameterName toolParameterName,
             Dictionary<string, SwitchablePanel> panelMapping,
             string defaultPanelName,
             string elsePanelKey,
             bool updateContinuously,
             Point location,
             Size size,
             bool isShared);

        /// <summary>
        /// Takes only a name, with no placement or sharing flag.
        /// </summary>
        void RenderSwitchablePanel(string name);

        /// <summary>
        /// reverseLogic is passed through as given; what it does to the displayed value is decided
        /// by the implementer.
        /// </summary>
        void RenderCheckBox(
             ToolParameterName toolParameterName,
             LocalizedString identifier,
             bool reverseLogic,
             bool updateContinuously,
             Point location,
             Size size,
             bool isShared);

        /// <summary>
        /// Takes the same leading arguments as RenderCheckBox, plus one colour for true and one for
        /// false.
        /// </summary>
        void RenderLedRow(
             ToolParameterName toolParameterName,
             LocalizedString identifier,
             bool reverseLogic,
             Color trueColor,
             Color falseColor,
             bool updateContinuously,
             Point location,
             Size size,
             bool isShared);

        /// <summary>
        /// The increment percentages are uint, so no negative value can be passed; tabIndex appears
        /// in no other method here.
        /// </summary>
        void RenderTextRow(
             ToolParameterName toolParameterName,
             LocalizedString identifier,
             NumberFormat numberFormat,
             Localize.LocalizedString units,
             ShowButtons showUpDownButtons,
             uint fastIncrementPercentage,
             uint slowIncrementPercentage,
             bool readOnly,
             int tabIndex,
             bool updateContinuously,
             Point location,
             Size size,
             bool isShared);

        /// <summary>
        /// Unlike RenderTextRow, it receives no NumberFormat, readOnly flag or increment settings,
        /// only a ControlType to show.
        /// </summary>
        void RenderEnumerationRow(
             ToolParameterName toolParameterName,
             LocalizedString identifier,
             LocalizedString units,
             ControlType visibleControlType,
             bool updateContinuously,
             Point location,
             Size size,
             bool isShared);

        /// <summary>
        /// Has a readOnly flag like RenderTextRow but no number format, units or increments.
        /// </summary>
        void RenderStringRow(
             ToolParameterName toolParameterName,
             LocalizedString identifier,
             bool readOnly,
             bool updateContinuously,
             Point location,
             Size size,
             bool isShared);

        /// <summary>
        /// highlightColor appears here and in both lookup table methods.
        /// </summary>
        void RenderArray1D(
             ToolParameterName toolParameterName,
             LocalizedString Label,
             NumberFormat numberFormat,
             LocalizedString units,
             bool updateContinuously,
             Color highlightColor,
             Point location,
             Size size,
             bool isShared);

        /// <summary>
        /// The index and the output each get their own label, format, units and continuous-update
        /// flag; isRangeIndexing is a single flag for the whole table.
        /// </summary>
        void RenderLookupTable2D(
             ToolParameterName toolParameterName,
             LocalizedString indexLabel,
             NumberFormat indexNumberFormat,
             LocalizedString indexUnits,
             bool updateIndexContinuously,
             LocalizedString outputLabel,
             NumberFormat outputNumberFormat,
             LocalizedString outputUnits,
             bool updateOutputContinuously,
             Color highlightColor,
             bool isRangeIndexing,
             Point location,
             Size size,
             bool isShared);

        /// <summary>
        /// Matches RenderLookupTable2D with the index split into horizontal and vertical sets,
        /// giving three groups of label, format, units and update flag.
        /// </summary>
        void RenderLookupTable3D(
             ToolParameterName toolParameterName,
             LocalizedString horizontalIndexLabel,
             NumberFormat horizontalIndexNumberFormat,
             LocalizedString horizontalIndexUnits,
             bool updateHorizontalIndexContinuously,
             LocalizedString verticalIndexLabel,
             NumberFormat verticalIndexNumberFormat,
             LocalizedString verticalIndexUnits,
             bool updateVerticalIndexContinuously,
             LocalizedString outputLabel,
             NumberFormat outputNumberFormat,
             LocalizedString outputUnits,
             bool updateOutputContinuously,
             Color highlightColor,
             bool isRangeIndexing,
             Point location,
             Size size,
             bool isShared);

        /// <summary>
        /// lowValue and highValue are floats, and the signature does not enforce that low is below
        /// high; minorGrid and majorGrid are ints.
        /// </summary>
        void RenderBarChart(
             LocalizedString chartTitle,
             Color barColor,
             NumberFormat numberFormat,
             LocalizedString gridAxisTitle,
             LocalizedString parameterNameAxisTitle,
             float lowValue,
             float highValue,
             int minorGrid,
             int majorGrid,
             ChartOrientation orientation,
             bool displayChartValues,
             Point location,
             Size size,
             bool isShared);

        /// <summary>
        /// Has no placement or shared flag, only the parameter and its label.
        /// </summary>
        void RenderBar(
            ToolParameterName toolParameterName,
            LocalizedString label);

        /// <summary>
        /// constantValue and updateContinuously are nullable, so null is a legal argument here,
        /// unlike the plain bool updateContinuously of the row methods.
        /// </summary>
        void RenderThreshold(
            ToolParameterName toolParameterName,
            float? constantValue,
            ThresholdDisplayType diplayType,
            ThresholdType type,
            LocalizedString label,
            ThresholdLineColor lineColor,
            Color aboveColor,
            bool? updateContinuously);

        /// <summary>
        /// Takes the same nullable pair as RenderThreshold, with a single line colour and a
        /// ReferenceLine.ReferenceLineType.
        /// </summary>
        void RenderReferenceLine(
             ToolParameterName toolParameterName,
             float? constantValue,
             ReferenceLine.ReferenceLineType type,
             Color lineColor,
             bool? updateContinuously);

        /// <summary>
        /// legendHeight is nullable, so a caller may pass no height at all; sampleRate is an int
        /// and timeSpan a TimeSpan.
        /// </summary>
        void RenderTrendChart(
             int sampleRate,
             System.TimeSpan timeSpan,
             int? legendHeight,
             Point location,
             Size size,
             bool isShared);

        /// <summary>
        /// scaleLow and scaleHigh are passed even when autoScale is true, and the signature gives
        /// no rule for which of them takes precedence.
        /// </summary>
        void RenderPlot(
             ToolParameterName toolParameterName,
             LocalizedString label,
             LocalizedString units,
             Color color,
             bool autoScale,
             float scaleLow,
             float scaleHigh,
             bool showSamples);

        /// <summary>
        /// The signature does not exclude a zero multiplier or a minimumValue above maximumValue.
        /// </summary>
        void RenderRoundGauge(
             ToolParameterName toolParameterName,
             LocalizedString identifier,
             float minimumValue,
             float maximumValue,
             float multiplier,
             NumberFormat numberFormat,
             LocalizedString units,
             Color needleColor,
             Color sweepColor,
             Point location,
             Size size,
             bool isShared);

        /// <summary>
        /// Has exactly the argument list of RenderMomentaryButton, so only the method name tells
        /// these two button kinds apart.
        /// </summary>
        void RenderFunctionButton(
             ToolParameterName toolParameterName,
             LocalizedString buttonText,
             Color buttonColor,
             Color textColor,
             Image image,
             float fontSize,
             Point location,
             Size size,
             bool isShared);

        /// <summary>
        /// Each visual setting comes as a false and true pair: text, text colour, button colour and
        /// image; reverseLogic is passed as well.
        /// </summary>
        void RenderToggleButton(
             ToolParameterName toolParameterName,
             bool reverseLogic,
             LocalizedString falseText,
             LocalizedString trueText,
             Color falseTextColor,
             Color trueTextColor,
             Color falseButtonColor,
             Color trueButtonColor,
             Image falseImage,
             Image trueImage,
             float fontSize,
             bool updateContinuously,
             Point location,
             Size size,
             bool isShared);

        /// <summary>
        /// Has the same arguments as RenderFunctionButton.
        /// </summary>
        void RenderMomentaryButton(
             ToolParameterName toolParameterName,
             LocalizedString buttonText,
             Color buttonColor,
             Color textColor,
             Image image,
             float fontSize,
             Point location,
             Size size,
             bool isShared);

        /// <summary>
        /// Has no ToolParameterName; the button's only link is the Guid.
        /// </summary>
        void RenderNavigationButton(
             LocalizedString buttonText,
             System.Guid guid,
             Color buttonColor,
             Color textColor,
             Image image,
             float fontSize,
             Point location,
             Size size,
             bool isShared);

        /// <summary>
        /// As far as the signature goes, pages may be empty or null; deviceName comes as a
        /// DeviceName.
        /// </summary>
        void RenderOfflineEditorButton(
             LocalizedString buttonText,
             DeviceName deviceName,
             System.Guid[] pages,
             Color buttonColor,
             Color textColor,
             Image image,
             float fontSize,
             Point location,
             Size size,
             bool isShared);

        /// <summary>
        /// command and commandArguments are plain strings passed as given.
        /// </summary>
        void RenderRunButton(
             string command,
             string commandArguments,
             LocalizedString buttonText,
             Color buttonColor,
             Color textColor,
             Image image,
             float fontSize,
             Point location,
             Size size,
             bool isShared);

        /// <summary>
        /// images maps string keys to Image objects, with elseImage as a separate argument outside
        /// the dictionary.
        /// </summary>
        void RenderToolKitImagePanel(
            ToolParameterName toolParameterName,
            Dictionary<string, Image> images,
            Image elseImage,
            bool updateContinuously,
             Point location,
             Size size,
             bool isShared);

        /// <summary>
        /// The only image element with no ToolParameterName.
        /// </summary>
        void RenderStaticImage(
             Image image,
             Point location,
             Size size,
             bool isShared);

        /// <summary>
        /// StringTrimming, ContentAlignment and FontStyle are System.Drawing types, passed
        /// alongside fontSize.
        /// </summary>
        void RenderToolLabel(
             LocalizedString text,
             TextDir textDirection,
             StringTrimming textTrimming,
             StringFormats textFormat,
             ContentAlignment textAlign,
             float fontSize,
             FontStyle fontStyle,
             Point location,
             Size size,
             bool isShared);

        /// <summary>
        /// Carries no column settings; those have their own method, RenderEventStatusColumn.
        /// </summary>
        void RenderEventStatus(
             ToolParameterName toolParameterName,
             Point location,
             Size size,
             bool isShared);

        /// <summary>
        /// name is a plain string next to the localized headerText; width is an int and visible a
        /// flag.
        /// </summary>
        void RenderEventStatusColumn(
             string name,
             LocalizedString headerText,
             int width,
             bool visible);

        /// <summary>
        /// Delay off and delay on each get a localized text and a units string.
        /// </summary>
        void RenderLogicManager(
             ToolParameterName toolParameterName,
             LocalizedString title,
             LocalizedString delayOffText,
             LocalizedString delayOffUnits,
             LocalizedString delayOnText,
             LocalizedString delayOnUnits,
             bool showRightSeparator,
             bool updateContinuously,
             Point location,
             Size size,
             bool isShared);

        /// <summary>
        /// Receives a DockStyle in addition to location and size.
        /// </summary>
        void RenderToolPropertiesPanel(
             System.Windows.Forms.DockStyle dockStyle,
             Point location,
             Size size,
             bool isShared);

        /// <summary>
        /// The only method given a Node rather than unpacked settings.
        /// </summary>
        void RenderUnsupportedControl(
             Node control);
    }
}
