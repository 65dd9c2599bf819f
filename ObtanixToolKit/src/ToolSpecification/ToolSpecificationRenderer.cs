/*
 * Turns the IGraphRenderer callbacks into XML elements. Each Render method appends one element
 * under the current parent through Add, which also records it as _last. BeginChildren then makes
 * that last element the parent, and EndChildren restores the previous one from a stack, so the
 * caller's Begin/End calls must pair up. All attribute writing ends in the string Set, which skips
 * null, so a missing value produces no attribute at all. Lists inside a node (device applications,
 * panel mappings, image mappings) are appended directly to their element without becoming _last.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.BarChart;
using Obtanix.ToolKit.Tool.SwitchablePanel;
using Obtanix.ToolKit.ToolGraph;
using static Obtanix.ToolKit.Tool.BarChart.Threshold;
using static Obtanix.ToolKit.Tool.EnumerationRow;
using static Obtanix.ToolKit.Tool.OrientableLabel;
using static Obtanix.ToolKit.Tool.SpinEditTextBox;

namespace Obtanix.ToolKit.ToolSpecification
{
    /// <summary>
    /// Writes the tool graph as the XML tool specification: one element per node (named by Tags),
    /// its settings as attributes, and the nodes between BeginChildren and EndChildren as child
    /// elements of the node rendered last. Texts are written as designed (their default text),
    /// colours as #AARRGGBB, points and sizes as "x,y" and "width,height", images by their name in
    /// the ImageRepository. Pages carry their Guid in Index, which the generator turns into page
    /// positions.
    /// </summary>
    internal class ToolSpecificationRenderer : IGraphRenderer
    {
        /// <summary>
        /// Creates every element, so all of them belong to this document.
        /// </summary>
        private readonly XmlDocument _document;
        /// <summary>
        /// Parents saved by BeginChildren and restored in reverse order by EndChildren; its depth
        /// is the current nesting level.
        /// </summary>
        private readonly Stack<XmlNode> _parents = new Stack<XmlNode>();
        /// <summary>
        /// The node that Add appends to. It starts as the document itself, so the first element
        /// rendered becomes the root; an XmlDocument holds a single root element, so only one node
        /// can be rendered at the top level.
        /// </summary>
        private XmlNode _parent;
        /// <summary>
        /// The element most recently added at this level, or the one just closed by EndChildren;
        /// BeginChildren nests under it.
        /// </summary>
        private XmlElement _last;

        public ToolSpecificationRenderer(XmlDocument document)
        {
            _document = document;
            _parent = document;
        }

        /// <summary>
        /// Needs an element already rendered. For example, RenderToolDocument, BeginChildren,
        /// RenderPage, EndChildren makes the page element a child of the tool element.
        /// </summary>
        public void BeginChildren()
        {
            if (_last == null)
            {
                // Thrown when nothing has been rendered yet, because there is no element to nest
                // the new nodes under.
                throw new InvalidXmlRendererNavigationException("There is no node to add children to.");
            }
            _parents.Push(_parent);
            _parent = _last;
        }

        public void EndChildren()
        {
            if (_parents.Count == 0)
            {
                // Guards against an EndChildren with no matching BeginChildren, which would
                // otherwise pop an empty stack.
                throw new InvalidXmlRendererNavigationException("EndChildren has no BeginChildren to end.");
            }
            // While the stack is not empty, _parent was set from _last by BeginChildren, so it is
            // always an element here. It becomes _last again, so a following BeginChildren reopens
            // this same element, not its last child.
            _last = (XmlElement)_parent;
            _parent = _parents.Pop();
        }

        #region Tool, views and pages

        /// <summary>
        /// Writes the root tool element; a null help file name leaves out that attribute.
        /// </summary>
        public void RenderToolDocument(LocalizedString toolName, LocalizedString version, LocalizedString description, string helpFileName, bool hideHomePage, bool showPropsOnHomePage)
        {
            XmlElement element = Add(Tags.NodeTool);
            Set(element, Tags.AttrToolName, toolName);
            Set(element, Tags.AttrToolVersion, version);
            Set(element, Tags.AttrToolDescription, description);
            Set(element, Tags.AttrToolHelpFileName, helpFileName);
            Set(element, Tags.AttrToolHideHomePage, hideHomePage);
            Set(element, Tags.AttrToolShowPropsOnHomePage, showPropsOnHomePage);
        }

        public void RenderPage(LocalizedString name, Guid guid, bool isShared)
        {
            XmlElement element = Add(Tags.NodePage);
            Set(element, Tags.AttrPageName, name);
            // Pages are identified by their Guid in default string form (hyphenated), not by a
            // position; navigation and offline editor buttons refer to pages by the same string.
            Set(element, Tags.AttrPageIndex, guid.ToString());
            Set(element, Tags.AttrIsShared, isShared);
        }

        public void RenderOnlineView(LocalizedString name, bool isShared, DeviceApplications deviceApplications)
        {
            RenderView(Tags.NodeOnlineView, name, isShared, deviceApplications);
        }

        public void RenderSettingsView(LocalizedString name, bool isShared, DeviceApplications deviceApplications)
        {
            RenderView(Tags.NodeSettingsView, name, isShared, deviceApplications);
        }

        /// <summary>
        /// Online and settings views differ only in their tag. Device applications become child
        /// elements created here directly, so _last stays on the view, and any nodes nested later
        /// through BeginChildren follow the device elements.
        /// </summary>
        private void RenderView(string tag, LocalizedString name, bool isShared, DeviceApplications deviceApplications)
        {
            XmlElement element = Add(tag);
            Set(element, Tags.AttrViewName, name);
            Set(element, Tags.AttrIsShared, isShared);
            foreach (DesignedDeviceApplication deviceApplication in deviceApplications)
            {
                XmlElement device = _document.CreateElement(Tags.NodeDeviceApplication);
                Set(device, Tags.AttrDeviceApplicationName, deviceApplication.Name.LocalizedName);
                Set(device, Tags.AttrDeviceApplicationSpecification, deviceApplication.Specification);
                // The description and identifier attributes are written only when a SID
                // description or SID document is attached; otherwise the device element has only
                // its name and specification.
                if (deviceApplication.SidDescription != null)
                {
                    Set(device, Tags.AttrDeviceApplicationDescription, deviceApplication.SidDescription.ApplicationDescription);
                }
                if (deviceApplication.SidDocument != null)
                {
                    // Formatted with the invariant culture, so the text does not change with the
                    // user's regional settings.
                    Set(device, Tags.AttrDeviceApplicationIdentifier, Convert.ToString(deviceApplication.SidDocument.Identifier, CultureInfo.InvariantCulture));
                }
                element.AppendChild(device);
            }
        }

        #endregion

        #region Containers

        /// <summary>
        /// Adds a group node with location, size, title and whether a separator is drawn on its
        /// right.
        /// </summary>
        public void RenderParameterGroup(LocalizedString title, bool showRightSeparator, Point location, Size size, bool isShared)
        {
            XmlElement element = Add(Tags.NodeParameterGroup, location, size, isShared);
            Set(element, Tags.AttrParameterGroupName, title);
            Set(element, Tags.AttrParameterGroupShowRightSeparator, showRightSeparator);
        }

        /// <summary>
        /// Writes the view that chooses one of its panels from a parameter's value.
        /// </summary>
        public void RenderSwitchablePanelView(ToolParameterName toolParameterName, Dictionary<string, SwitchablePanel> panelMapping, string defaultPanelName, string elsePanelKey, bool updateContinuously, Point location, Size size, bool isShared)
        {
            XmlElement element = Add(Tags.NodeSwitchablePanelView, location, size, isShared);
            Set(element, toolParameterName);
            Set(element, Tags.AttrSwitchablePanelDefaultPanelName, defaultPanelName);
            // The else key is written as its panel's name when it is a key of the mapping, and as
            // the key itself otherwise. For example, "3" mapped to a panel named "Idle" gives
            // "Idle", an unmapped "9" gives "9", and a null key gives no attribute.
            Set(element, Tags.AttrSwitchablePanelElsePanelName, elsePanelKey != null && panelMapping.ContainsKey(elsePanelKey) ? panelMapping[elsePanelKey].Name : elsePanelKey);
            Set(element, Tags.AttrUpdateContinuously, updateContinuously);
            // Each mapping becomes a child element holding its value and its panel's name; a
            // mapping with no panel keeps only the value.
            foreach (KeyValuePair<string, SwitchablePanel> mapping in panelMapping)
            {
                XmlElement mappingElement = _document.CreateElement(Tags.NodeSwitchablePanelMapping);
                Set(mappingElement, Tags.AttrSwitchablePanelMappingValue, mapping.Key);
                Set(mappingElement, Tags.AttrSwitchablePanelMappingPanelName, mapping.Value != null ? mapping.Value.Name : null);
                element.AppendChild(mappingElement);
            }
        }

        /// <summary>
        /// Only the panel's name is written; its content has no attributes here and is nested
        /// through BeginChildren and EndChildren.
        /// </summary>
        public void RenderSwitchablePanel(string name)
        {
            Set(Add(Tags.NodeSwitchablePanel), Tags.AttrSwitchablePanelName, name);
        }

        #endregion

        #region Rows

        /// <summary>
        /// Every row goes through AddRow for its common attributes, then adds its own.
        /// </summary>
        public void RenderCheckBox(ToolParameterName toolParameterName, LocalizedString identifier, bool reverseLogic, bool updateContinuously, Point location, Size size, bool isShared)
        {
            XmlElement element = AddRow(Tags.NodeCheckboxRow, toolParameterName, identifier, updateContinuously, location, size, isShared);
            Set(element, Tags.AttrReverseLogic, reverseLogic);
        }

        public void RenderLedRow(ToolParameterName toolParameterName, LocalizedString identifier, bool reverseLogic, Color trueColor, Color falseColor, bool updateContinuously, Point location, Size size, bool isShared)
        {
            XmlElement element = AddRow(Tags.NodeLedRow, toolParameterName, identifier, updateContinuously, location, size, isShared);
            Set(element, Tags.AttrReverseLogic, reverseLogic);
            Set(element, Tags.AttrLedRowTrueColor, trueColor);
            Set(element, Tags.AttrLedRowFalseColor, falseColor);
        }

        /// <summary>
        /// The enum is written by member name, and the unsigned and int values go through the
        /// IFormattable Set, using the invariant culture.
        /// </summary>
        public void RenderTextRow(ToolParameterName toolParameterName, LocalizedString identifier, NumberFormat numberFormat, LocalizedString units, ShowButtons showUpDownButtons, uint fastIncrementPercentage, uint slowIncrementPercentage, bool readOnly, int tabIndex, bool updateContinuously, Point location, Size size, bool isShared)
        {
            XmlElement element = AddRow(Tags.NodeTextRow, toolParameterName, identifier, updateContinuously, location, size, isShared);
            Set(element, Tags.AttrNumberFormat, numberFormat);
            Set(element, Tags.AttrUnits, units);
            Set(element, Tags.AttrTextRowShowUpDownButtons, showUpDownButtons.ToString());
            Set(element, Tags.AttrTextRowFastIncrementPercentage, fastIncrementPercentage);
            Set(element, Tags.AttrTextRowSlowIncrementPercentage, slowIncrementPercentage);
            Set(element, Tags.AttrReadOnly, readOnly);
            Set(element, Tags.AttrTabIndex, tabIndex);
        }

        public void RenderEnumerationRow(ToolParameterName toolParameterName, LocalizedString identifier, LocalizedString units, ControlType visibleControlType, bool updateContinuously, Point location, Size size, bool isShared)
        {
            XmlElement element = AddRow(Tags.NodeEnumerationRow, toolParameterName, identifier, updateContinuously, location, size, isShared);
            Set(element, Tags.AttrUnits, units);
            Set(element, Tags.AttrEnumerationRowControlType, visibleControlType.ToString());
        }

        public void RenderStringRow(ToolParameterName toolParameterName, LocalizedString identifier, bool readOnly, bool updateContinuously, Point location, Size size, bool isShared)
        {
            XmlElement element = AddRow(Tags.NodeStringRow, toolParameterName, identifier, updateContinuously, location, size, isShared);
            Set(element, Tags.AttrReadOnly, readOnly);
        }

        /// <summary>
        /// Shared by the rows and Array1D. It adds layout, parameter name, identifier and update
        /// flag, then returns the element so the caller can add its own attributes.
        /// </summary>
        private XmlElement AddRow(string tag, ToolParameterName toolParameterName, LocalizedString identifier, bool updateContinuously, Point location, Size size, bool isShared)
        {
            XmlElement element = Add(tag, location, size, isShared);
            Set(element, toolParameterName);
            Set(element, Tags.AttrIdentifier, identifier);
            Set(element, Tags.AttrUpdateContinuously, updateContinuously);
            return element;
        }

        #endregion

        #region Arrays and tables

        /// <summary>
        /// The array's label goes into the common identifier attribute through AddRow.
        /// </summary>
        public void RenderArray1D(ToolParameterName toolParameterName, LocalizedString Label, NumberFormat numberFormat, LocalizedString units, bool updateContinuously, Color highlightColor, Point location, Size size, bool isShared)
        {
            XmlElement element = AddRow(Tags.NodeArray1D, toolParameterName, Label, updateContinuously, location, size, isShared);
            Set(element, Tags.AttrNumberFormat, numberFormat);
            Set(element, Tags.AttrUnits, units);
            Set(element, Tags.AttrHighlightColor, highlightColor);
        }

        /// <summary>
        /// The 2D and 3D tables write their index settings under their own names, then share
        /// SetOutput for the output column, highlight colour and range indexing.
        /// </summary>
        public void RenderLookupTable2D(ToolParameterName toolParameterName, LocalizedString indexLabel, NumberFormat indexNumberFormat, LocalizedString indexUnits, bool updateIndexContinuously, LocalizedString outputLabel, NumberFormat outputNumberFormat, LocalizedString outputUnits, bool updateOutputContinuously, Color highlightColor, bool isRangeIndexing, Point location, Size size, bool isShared)
        {
            XmlElement element = Add(Tags.NodeLookupTable2D, location, size, isShared);
            Set(element, toolParameterName);
            Set(element, Tags.AttrLookupTableIndexLabel, indexLabel);
            Set(element, Tags.AttrLookupTableIndexNumberFormat, indexNumberFormat);
            Set(element, Tags.AttrLookupTableIndexUnits, indexUnits);
            Set(element, Tags.AttrLookupTableUpdateIndexContinuously, updateIndexContinuously);
            SetOutput(element, outputLabel, outputNumberFormat, outputUnits, updateOutputContinuously, highlightColor, isRangeIndexing);
        }

        public void RenderLookupTable3D(ToolParameterName toolParameterName, LocalizedString horizontalIndexLabel, NumberFormat horizontalIndexNumberFormat, LocalizedString horizontalIndexUnits, bool updateHorizontalIndexContinuously, LocalizedString verticalIndexLabel, NumberFormat verticalIndexNumberFormat, LocalizedString verticalIndexUnits, bool updateVerticalIndexContinuously, LocalizedString outputLabel, NumberFormat outputNumberFormat, LocalizedString outputUnits, bool updateOutputContinuously, Color highlightColor, bool isRangeIndexing, Point location, Size size, bool isShared)
        {
            XmlElement element = Add(Tags.NodeLookupTable3D, location, size, isShared);
            Set(element, toolParameterName);
            Set(element, Tags.AttrLookupTable3DHorizontalIndexLabel, horizontalIndexLabel);
            Set(element, Tags.AttrLookupTable3DHorizontalIndexNumberFormat, horizontalIndexNumberFormat);
            Set(element, Tags.AttrLookupTable3DHorizontalIndexUnits, horizontalIndexUnits);
            Set(element, Tags.AttrLookupTable3DUpdateHorizontalIndexContinuously, updateHorizontalIndexContinuously);
            Set(element, Tags.AttrLookupTable3DVerticalIndexLabel, verticalIndexLabel);
            Set(element, Tags.AttrLookupTable3DVerticalIndexNumberFormat, verticalIndexNumberFormat);
            Set(element, Tags.AttrLookupTable3DVerticalIndexUnits, verticalIndexUnits);
            Set(element, Tags.AttrLookupTable3DUpdateVerticalIndexContinuously, updateVerticalIndexContinuously);
            SetOutput(element, outputLabel, outputNumberFormat, outputUnits, updateOutputContinuously, highlightColor, isRangeIndexing);
        }

        /// <summary>
        /// Shared by both lookup tables, so their output attributes always use the same names.
        /// </summary>
        private void SetOutput(XmlElement element, LocalizedString outputLabel, NumberFormat outputNumberFormat, LocalizedString outputUnits, bool updateOutputContinuously, Color highlightColor, bool isRangeIndexing)
        {
            Set(element, Tags.AttrLookupTableOutputLabel, outputLabel);
            Set(element, Tags.AttrLookupTableOutputNumberFormat, outputNumberFormat);
            Set(element, Tags.AttrLookupTableOutputUnits, outputUnits);
            Set(element, Tags.AttrLookupTableUpdateOutputContinuously, updateOutputContinuously);
            Set(element, Tags.AttrHighlightColor, highlightColor);
            Set(element, Tags.AttrLookupTableIsRangeIndexing, isRangeIndexing);
        }

        #endregion

        #region Charts and gauges

        /// <summary>
        /// The float limits go through the IFormattable Set with the invariant culture, so for
        /// example 1.5 is written as "1.5" and never "1,5"; the orientation is written by member
        /// name.
        /// </summary>
        public void RenderBarChart(LocalizedString chartTitle, Color barColor, NumberFormat numberFormat, LocalizedString gridAxisTitle, LocalizedString parameterNameAxisTitle, float lowValue, float highValue, int minorGrid, int majorGrid, ChartOrientation orientation, bool displayChartValues, Point location, Size size, bool isShared)
        {
            XmlElement element = Add(Tags.NodeBarChart, location, size, isShared);
            Set(element, Tags.AttrBarChartTitle, chartTitle);
            Set(element, Tags.AttrBarChartBarColor, barColor);
            Set(element, Tags.AttrNumberFormat, numberFormat);
            Set(element, Tags.AttrBarChartGridAxisTitle, gridAxisTitle);
            Set(element, Tags.AttrBarChartParameterNameAxisTitle, parameterNameAxisTitle);
            Set(element, Tags.AttrBarChartLowValue, lowValue);
            Set(element, Tags.AttrBarChartHighValue, highValue);
            Set(element, Tags.AttrBarChartMinorGrid, minorGrid);
            Set(element, Tags.AttrBarChartMajorGrid, majorGrid);
            Set(element, Tags.AttrBarChartOrientation, orientation.ToString());
            Set(element, Tags.AttrBarChartDisplayChartValues, displayChartValues);
        }

        /// <summary>
        /// Bars carry no location or size, only the parameter name and label.
        /// </summary>
        public void RenderBar(ToolParameterName toolParameterName, LocalizedString label)
        {
            XmlElement element = Add(Tags.NodeBarChartBar);
            Set(element, toolParameterName);
            Set(element, Tags.AttrBarChartLabel, label);
        }

        /// <summary>
        /// The constant value and the update flag are nullable and written only when set. The line
        /// colour is an enum and written by member name, while the above colour is a Color and
        /// written as #AARRGGBB.
        /// </summary>
        public void RenderThreshold(ToolParameterName toolParameterName, float? constantValue, ThresholdDisplayType diplayType, ThresholdType type, LocalizedString label, ThresholdLineColor lineColor, Color aboveColor, bool? updateContinuously)
        {
            XmlElement element = Add(Tags.NodeBarChartThreshold);
            Set(element, toolParameterName);
            if (constantValue.HasValue)
            {
                Set(element, Tags.AttrBarChartConstantValue, constantValue.Value);
            }
            Set(element, Tags.AttrBarChartThresholdDisplayType, diplayType.ToString());
            Set(element, Tags.AttrBarChartThresholdType, type.ToString());
            Set(element, Tags.AttrBarChartLabel, label);
            Set(element, Tags.AttrBarChartLineColor, lineColor.ToString());
            Set(element, Tags.AttrBarChartAboveColor, aboveColor);
            if (updateContinuously.HasValue)
            {
                Set(element, Tags.AttrUpdateContinuously, updateContinuously.Value);
            }
        }

        /// <summary>
        /// As with thresholds, the constant value and the update flag appear only when they have a
        /// value.
        /// </summary>
        public void RenderReferenceLine(ToolParameterName toolParameterName, float? constantValue, Tool.ReferenceLine.ReferenceLine.ReferenceLineType type, Color lineColor, bool? updateContinuously)
        {
            XmlElement element = Add(Tags.NodeReferenceLine);
            Set(element, toolParameterName);
            Set(element, Tags.AttrReferenceLineType, type.ToString());
            if (constantValue.HasValue)
            {
                Set(element, Tags.AttrReferenceLineConstantValue, constantValue.Value);
            }
            Set(element, Tags.AttrReferenceLineLineColor, lineColor);
            if (updateContinuously.HasValue)
            {
                Set(element, Tags.AttrUpdateContinuously, updateContinuously.Value);
            }
        }

        /// <summary>
        /// TimeSpan.ToString() gives its constant form, so 90 seconds is written as "00:01:30"; the
        /// legend height is written only when given.
        /// </summary>
        public void RenderTrendChart(int sampleRate, TimeSpan timeSpan, int? legendHeight, Point location, Size size, bool isShared)
        {
            XmlElement element = Add(Tags.NodeTrendChart, location, size, isShared);
            Set(element, Tags.AttrTrendChartSampleRate, sampleRate);
            Set(element, Tags.AttrTrendChartTimeSpan, timeSpan.ToString());
            if (legendHeight.HasValue)
            {
                Set(element, Tags.AttrTrendChartLegendHeight, legendHeight.Value);
            }
        }

        /// <summary>
        /// The scale limits are written even when autoScale is true.
        /// </summary>
        public void RenderPlot(ToolParameterName toolParameterName, LocalizedString label, LocalizedString units, Color color, bool autoScale, float scaleLow, float scaleHigh, bool showSamples)
        {
            XmlElement element = Add(Tags.NodePlot);
            Set(element, toolParameterName);
            Set(element, Tags.AttrPlotLabel, label);
            Set(element, Tags.AttrUnits, units);
            Set(element, Tags.AttrPlotColor, color);
            Set(element, Tags.AttrPlotAutoScale, autoScale);
            Set(element, Tags.AttrPlotScaleLow, scaleLow);
            Set(element, Tags.AttrPlotScaleHigh, scaleHigh);
            Set(element, Tags.AttrPlotShowSamples, showSamples);
        }

        /// <summary>
        /// The round gauge is written under the gauge-panel tag, with its range, multiplier, format
        /// and two colours.
        /// </summary>
        public void RenderRoundGauge(ToolParameterName toolParameterName, LocalizedString identifier, float minimumValue, float maximumValue, float multiplier, NumberFormat numberFormat, LocalizedString units, Color needleColor, Color sweepColor, Point location, Size size, bool isShared)
        {
            XmlElement element = Add(Tags.NodeGaugePanel, location, size, isShared);
            Set(element, toolParameterName);
            Set(element, Tags.AttrIdentifier, identifier);
            Set(element, Tags.AttrMinValue, minimumValue);
            Set(element, Tags.AttrMaxValue, maximumValue);
            Set(element, Tags.AttrMultiplier, multiplier);
            Set(element, Tags.AttrNumberFormat, numberFormat);
            Set(element, Tags.AttrUnits, units);
            Set(element, Tags.AttrGaugePanelNeedleColor, needleColor);
            Set(element, Tags.AttrGaugePanelSweepColor, sweepColor);
        }

        #endregion

        #region Buttons

        /// <summary>
        /// The function's parameter name is written through ToString() under the function-name
        /// attribute, not the SID parameter attribute that other controls use; a null name omits
        /// it.
        /// </summary>
        public void RenderFunctionButton(ToolParameterName toolParameterName, LocalizedString buttonText, Color buttonColor, Color textColor, Image image, float fontSize, Point location, Size size, bool isShared)
        {
            XmlElement element = AddButton(Tags.NodeFunctionButton, buttonText, buttonColor, textColor, image, fontSize, location, size, isShared);
            Set(element, Tags.AttrFunctionName, toolParameterName != null ? toolParameterName.ToString() : null);
        }

        public void RenderToggleButton(ToolParameterName toolParameterName, bool reverseLogic, LocalizedString falseText, LocalizedString trueText, Color falseTextColor, Color trueTextColor, Color falseButtonColor, Color trueButtonColor, Image falseImage, Image trueImage, float fontSize, bool updateContinuously, Point location, Size size, bool isShared)
        {
            XmlElement element = Add(Tags.NodeToggleButton, location, size, isShared);
            Set(element, toolParameterName);
            Set(element, Tags.AttrReverseLogic, reverseLogic);
            Set(element, Tags.AttrToogleButtonFalseText, falseText);
            Set(element, Tags.AttrToogleButtonTrueText, trueText);
            Set(element, Tags.AttrToogleButtonFalseTextColor, falseTextColor);
            Set(element, Tags.AttrToogleButtonTrueTextColor, trueTextColor);
            Set(element, Tags.AttrToogleButtonFalseButtonColor, falseButtonColor);
            Set(element, Tags.AttrToogleButtonTrueButtonColor, trueButtonColor);
            // Images are written by their repository name; the attribute is left out whenever
            // GetName returns null.
            Set(element, Tags.AttrToogleButtonFalseImageName, ImageRepository.Singleton.GetName(falseImage));
            Set(element, Tags.AttrToogleButtonTrueImageName, ImageRepository.Singleton.GetName(trueImage));
            Set(element, Tags.AttrFontSize, fontSize);
            Set(element, Tags.AttrUpdateContinuously, updateContinuously);
        }

        public void RenderMomentaryButton(ToolParameterName toolParameterName, LocalizedString buttonText, Color buttonColor, Color textColor, Image image, float fontSize, Point location, Size size, bool isShared)
        {
            XmlElement element = AddButton(Tags.NodeMomentaryButton, buttonText, buttonColor, textColor, image, fontSize, location, size, isShared);
            Set(element, Tags.AttrFunctionName, toolParameterName != null ? toolParameterName.ToString() : null);
        }

        /// <summary>
        /// Refers to the target page by its Guid string, the same form RenderPage writes in the
        /// page index.
        /// </summary>
        public void RenderNavigationButton(LocalizedString buttonText, Guid guid, Color buttonColor, Color textColor, Image image, float fontSize, Point location, Size size, bool isShared)
        {
            XmlElement element = AddButton(Tags.NodeNavigationButton, buttonText, buttonColor, textColor, image, fontSize, location, size, isShared);
            Set(element, Tags.AttrNavigationButtonPageIndex, guid.ToString());
        }

        public void RenderOfflineEditorButton(LocalizedString buttonText, DeviceName deviceName, Guid[] pages, Color buttonColor, Color textColor, Image image, float fontSize, Point location, Size size, bool isShared)
        {
            XmlElement element = AddButton(Tags.NodeOfflineEditorButton, buttonText, buttonColor, textColor, image, fontSize, location, size, isShared);
            Set(element, Tags.AttrDeviceApplicationName, deviceName != null ? deviceName.LocalizedName : null);
            // The pages are joined with commas, so two pages give "guid1,guid2". A null array
            // omits the attribute, while an empty array writes it with an empty value, since
            // string.Join returns "" and not null.
            Set(element, Tags.AttrOfflineEditorButtonPageIndex, pages == null ? null : string.Join(",", pages.Select(page => page.ToString())));
        }

        public void RenderRunButton(string command, string commandArguments, LocalizedString buttonText, Color buttonColor, Color textColor, Image image, float fontSize, Point location, Size size, bool isShared)
        {
            XmlElement element = AddButton(Tags.NodeRunButton, buttonText, buttonColor, textColor, image, fontSize, location, size, isShared);
            Set(element, Tags.AttrRunButtonCommand, command);
            Set(element, Tags.AttrRunButtonCommandArguments, commandArguments);
        }

        /// <summary>
        /// Shared by the function, momentary, navigation, offline editor and run buttons: layout,
        /// text, the two colours, image name and font size.
        /// </summary>
        private XmlElement AddButton(string tag, LocalizedString buttonText, Color buttonColor, Color textColor, Image image, float fontSize, Point location, Size size, bool isShared)
        {
            XmlElement element = Add(tag, location, size, isShared);
            Set(element, Tags.AttrButtonText, buttonText);
            Set(element, Tags.AttrButtonColor, buttonColor);
            Set(element, Tags.AttrButtonTextColor, textColor);
            Set(element, Tags.AttrButtonImageName, ImageRepository.Singleton.GetName(image));
            Set(element, Tags.AttrFontSize, fontSize);
            return element;
        }

        #endregion

        #region Images, labels and others

        /// <summary>
        /// The image for each value becomes a child mapping element, as in the switchable panel
        /// view; the else image is an attribute.
        /// </summary>
        public void RenderToolKitImagePanel(ToolParameterName toolParameterName, Dictionary<string, Image> images, Image elseImage, bool updateContinuously, Point location, Size size, bool isShared)
        {
            XmlElement element = Add(Tags.NodeToolKitImagePanel, location, size, isShared);
            Set(element, toolParameterName);
            Set(element, Tags.AttrToolKitImagePanelElseImageName, ImageRepository.Singleton.GetName(elseImage));
            Set(element, Tags.AttrUpdateContinuously, updateContinuously);
            foreach (KeyValuePair<string, Image> mapping in images)
            {
                XmlElement mappingElement = _document.CreateElement(Tags.NodeToolKitImagePanelImageMapping);
                Set(mappingElement, Tags.AttrToolKitImagePanelImageValue, mapping.Key);
                Set(mappingElement, Tags.AttrToolKitImagePanelImageName, ImageRepository.Singleton.GetName(mapping.Value));
                element.AppendChild(mappingElement);
            }
        }

        public void RenderStaticImage(Image image, Point location, Size size, bool isShared)
        {
            XmlElement element = Add(Tags.NodeStaticImage, location, size, isShared);
            // The static image uses the same image-name attribute as the buttons.
            Set(element, Tags.AttrButtonImageName, ImageRepository.Singleton.GetName(image));
        }

        /// <summary>
        /// Enums are written by member name; FontStyle is a flags enum, so Bold with Italic is
        /// written as "Bold, Italic".
        /// </summary>
        public void RenderToolLabel(LocalizedString text, TextDir textDirection, StringTrimming textTrimming, StringFormats textFormat, ContentAlignment textAlign, float fontSize, FontStyle fontStyle, Point location, Size size, bool isShared)
        {
            XmlElement element = Add(Tags.NodeToolLabel, location, size, isShared);
            Set(element, Tags.AttrToolLabelText, text);
            Set(element, Tags.AttrToolLabelTextDirection, textDirection.ToString());
            Set(element, Tags.AttrToolLabelTextTrimming, textTrimming.ToString());
            Set(element, Tags.AttrToolLabelTextFormat, textFormat.ToString());
            Set(element, Tags.AttrToolLabelTextAlign, textAlign.ToString());
            Set(element, Tags.AttrFontSize, fontSize);
            Set(element, Tags.AttrFontStyle, fontStyle.ToString());
        }

        public void RenderEventStatus(ToolParameterName toolParameterName, Point location, Size size, bool isShared)
        {
            Set(Add(Tags.NodeEventStatusControl, location, size, isShared), toolParameterName);
        }

        /// <summary>
        /// Columns have no layout attributes, only name, header, width and visibility.
        /// </summary>
        public void RenderEventStatusColumn(string name, LocalizedString headerText, int width, bool visible)
        {
            XmlElement element = Add(Tags.NodeEventStatusColumn);
            Set(element, Tags.AttrEventStatusColumnName, name);
            Set(element, Tags.AttrEventStatusColumnHeaderText, headerText);
            Set(element, Tags.AttrEventStatusColumnWidth, width);
            Set(element, Tags.AttrEventStatusColumnVisible, visible);
        }

        public void RenderLogicManager(ToolParameterName toolParameterName, LocalizedString title, LocalizedString delayOffText, LocalizedString delayOffUnits, LocalizedString delayOnText, LocalizedString delayOnUnits, bool showRightSeparator, bool updateContinuously, Point location, Size size, bool isShared)
        {
            XmlElement element = Add(Tags.NodeLogicManager, location, size, isShared);
            Set(element, toolParameterName);
            Set(element, Tags.AttrLogicManagerTitle, title);
            Set(element, Tags.AttrLogicManagerDelayOffText, delayOffText);
            Set(element, Tags.AttrLogicManagerDelayOffUnits, delayOffUnits);
            Set(element, Tags.AttrLogicManagerDelayOnText, delayOnText);
            Set(element, Tags.AttrLogicManagerDelayOnUnits, delayOnUnits);
            Set(element, Tags.AttrLogicManagerShowRightSeparator, showRightSeparator);
            Set(element, Tags.AttrUpdateContinuously, updateContinuously);
        }

        public void RenderToolPropertiesPanel(DockStyle dockStyle, Point location, Size size, bool isShared)
        {
            Set(Add(Tags.NodeToolPropertiesPanel, location, size, isShared), Tags.AttrToolPropertiesDockStyle, dockStyle.ToString());
        }

        /// <summary>
        /// Records the node's full .NET type name, so the specification shows which kind of control
        /// could not be rendered.
        /// </summary>
        public void RenderUnsupportedControl(Node control)
        {
            Set(Add(Tags.NodeUnsupportedControl), Tags.AttrUnsupportedControlType, control.GetType().FullName);
        }

        #endregion

        #region Writing

        /// <summary>
        /// Every element goes through here, so each new element becomes _last and the target for
        /// the next BeginChildren.
        /// </summary>
        private XmlElement Add(string tag)
        {
            XmlElement element = _document.CreateElement(tag);
            _parent.AppendChild(element);
            _last = element;
            return element;
        }

        private XmlElement Add(string tag, Point location, Size size, bool isShared)
        {
            XmlElement element = Add(tag);
            // Written with the invariant culture as "x,y" and "width,height"; for example,
            // Point(12, -3) and Size(200, 30) give "12,-3" and "200,30".
            Set(element, Tags.AttrLocation, location.X.ToString(CultureInfo.InvariantCulture) + "," + location.Y.ToString(CultureInfo.InvariantCulture));
            Set(element, Tags.AttrSize, size.Width.ToString(CultureInfo.InvariantCulture) + "," + size.Height.ToString(CultureInfo.InvariantCulture));
            Set(element, Tags.AttrIsShared, isShared);
            return element;
        }

        private static void Set(XmlElement element, ToolParameterName toolParameterName)
        {
            // Writes nothing for a null name, or for a name without a SID parameter.
            if (toolParameterName != null && toolParameterName.ParameterName != null)
            {
                Set(element, Tags.AttrSidParamName, toolParameterName.ParameterName.ToString());
            }
        }

        private static void Set(XmlElement element, string name, LocalizedString value)
        {
            // Writes the designed default text, not the current translation; a null string omits
            // the attribute.
            Set(element, name, value != null ? value.DefaultText : null);
        }

        private static void Set(XmlElement element, string name, NumberFormat value)
        {
            Set(element, name, value != null ? value.ToString() : null);
        }

        private static void Set(XmlElement element, string name, Color value)
        {
            // ToArgb is a signed int, and X8 writes its 32 bits as 8 hex digits. For example,
            // opaque red gives -65536, which is written as "#FFFF0000".
            Set(element, name, "#" + value.ToArgb().ToString("X8", CultureInfo.InvariantCulture));
        }

        private static void Set(XmlElement element, string name, bool value)
        {
            // Written in lower case rather than bool.ToString()'s "True" and "False".
            Set(element, name, value ? "true" : "false");
        }

        private static void Set(XmlElement element, string name, IFormattable value)
        {
            // A null format means the general format; the invariant culture keeps numbers in the
            // same form whatever the user's culture.
            Set(element, name, value.ToString(null, CultureInfo.InvariantCulture));
        }

        private static void Set(XmlElement element, string name, string value)
        {
            // Null values are skipped so that a missing value means a missing attribute, but an
            // empty string is still written.
            if (value != null)
            {
                element.SetAttribute(name, value);
            }
        }

        #endregion
    }
}
