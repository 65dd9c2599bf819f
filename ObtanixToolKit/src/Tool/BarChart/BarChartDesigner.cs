/*
 * Gives the bar chart control its design-time behaviour: drag and drop of toolbox parameters, a
 * trimmed property grid and a smart-tag panel. OnDragEnter decides whether a dragged
 * ToolKitToolboxItem may be dropped, and OnDragDrop then adds each of its plain
 * ParameterDescriptor entries to the chart as a bar, inside one component-change pair.
 * PostFilterProperties cuts the grid down to a fixed list of chart properties. ActionLists builds
 * a nested action list once; its properties read and write the chart directly, and its
 * ShareControl method opens the sharing dialog.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Obtanix.Sid.Descriptors;
using System.Collections;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Tool.Sharing;
using Obtanix.Sid;
using Obtanix.Localize;
using System.Collections.Generic;
using Obtanix.ToolKit.ColorRepresentations;

namespace Obtanix.ToolKit.Tool.BarChart
{
    /// <summary>
    /// The designed Control is cast to BarChart in OnDragDrop, so that cast throws
    /// InvalidCastException if this designer is attached to any other control type.
    /// </summary>
    internal class BarChartDesigner : ShareableControlDesigner
    {
        /// <summary>
        /// Null until ActionLists is first read, then holds the one collection reused from then on.
        /// </summary>
        private DesignerActionListCollection _actionLists;

        #region Construction/Dispose
        public BarChartDesigner()
            : base()
        {
        }

        /// <summary>
        /// base.Initialize runs first so the component and control are set before drag and drop is
        /// enabled.
        /// </summary>
        public override void Initialize(IComponent component)
        {
            base.Initialize(component);
            // Drag and drop is turned on here and off only in Dispose when disposing.
            EnableDragDrop(true);
        }

        protected override void Dispose(bool disposing)
        {
            // Managed cleanup happens only on an explicit dispose, which balances the
            // EnableDragDrop(true) call made in Initialize.
            if (disposing)
            {
                EnableDragDrop(false);
            }
            base.Dispose(disposing);
        }
        #endregion Construction/Dispose


        #region Other Members
        //event that is raised when mouse enters display
        protected override void OnDragEnter(DragEventArgs de)
        {
            // The base handler runs first, but every path below overwrites de.Effect, so whatever
            // the base set is replaced.
            base.OnDragEnter(de);

            // Only plain parameters with a numeric data type may be dropped on this bar chart;
            // anything else is refused.
            if (de.Data.GetDataPresent(typeof(ToolKitToolboxItem)))
            {
                ToolKitToolboxItem item = de.Data.GetData(typeof(ToolKitToolboxItem)) as ToolKitToolboxItem;

                // The "as" cast gives null when the stored object is not a ToolKitToolboxItem,
                // even though GetDataPresent reported that format.
                if (item == null)
                {
                    de.Effect = DragDropEffects.None;
                    return;
                }

                // One bad descriptor refuses the whole item. For example, an item with one numeric
                // and one string parameter gets None. An item with no descriptors at all passes
                // the loop and is accepted.
                foreach (KeyValuePair<ToolParameterName, IParameterDescriptor> pair in item.ParameterDescriptors)
                {
                    // Exact type match: a type derived from ParameterDescriptor is refused just
                    // like any other descriptor.
                    if ((pair.Value != null) && (!pair.Value.GetType().Equals(typeof(ParameterDescriptor))))
                    {
                        de.Effect = DragDropEffects.None;
                        return;
                    }

                    // Null descriptors are skipped, so an item holding only nulls is still
                    // accepted.
                    if ((pair.Value != null) && !(((ParameterDescriptor)pair.Value).DataTypeDescriptor is INumericDescriptor))
                    {
                        de.Effect = DragDropEffects.None;
                        return;
                    }
                }

                // Accepts with every effect the drag source allows, rather than choosing a single
                // effect such as Copy.
                de.Effect = de.AllowedEffect;
                return;
            }

            // Dragged data that carries no ToolKitToolboxItem format, such as plain text or files,
            // is refused.
            de.Effect = DragDropEffects.None;
        }

        protected override void OnDragDrop(DragEventArgs de)
        {
            base.OnDragDrop(de);

            // Wrapping the adds in changing and changed events lets the designer host record the
            // drop as one edit.
            RaiseComponentChanging(null);
            // OnDragEnter accepts only this item type, so the cast is expected to succeed here.
            ToolKitToolboxItem item = ((ToolKitToolboxItem)de.Data.GetData(typeof(ToolKitToolboxItem)));
            // Each pair that passes gives one Add call on the chart, keyed by its
            // ToolParameterName and given the item's DescriptorProvider.
            foreach (KeyValuePair<ToolParameterName, IParameterDescriptor> pair in item.ParameterDescriptors)
            {
                // The same filter as OnDragEnter: null entries and non-exact descriptor types are
                // skipped.
                if ((pair.Value != null) && (pair.Value.GetType().Equals(typeof(ParameterDescriptor))))
                {
                    ((BarChart)Control).Add(pair.Key, (ParameterDescriptor)pair.Value, item.DescriptorProvider);
                }
            }
            // Null member and values report that the component as a whole changed, not one named
            // property.
            RaiseComponentChanged(null, null, null);
        }

        /// <summary>
        /// The incoming dictionary is rebuilt in place, so the grid and the base class both see
        /// only the names listed below.
        /// </summary>
        protected override void PostFilterProperties(IDictionary properties)
        {
            // remove all except a few properties from the property grid and then add them back
            string[] propertyNames = {"Size", "Location", "Height", "Width"
                             , "Top", "Bottom", "Bars", "HighValue"
                             , "LowValue", "BarColor", "Thresholds"
                             , "ChartTitle", "GridAxisTitle", "ParameterNameAxisTitle"
                             , "MajorGrid", "MinorGrid", "Orientation", "DisplayChartValues", "NumberFormat", "ReferenceLines"};

            // Names missing from the incoming set are stored as null entries after the refill.
            PropertyDescriptor[] props = new PropertyDescriptor[propertyNames.Length];

            // Values must be copied out before the Clear below, which empties this same
            // dictionary.
            for (int i = 0; i < propertyNames.Length; ++i)
            {
                props[i] = (PropertyDescriptor)properties[propertyNames[i]];
            }
            // Clearing and refilling keeps only the listed properties, in the listed order.
            properties.Clear();
            for (int i = 0; i < propertyNames.Length; ++i)
            {
                properties[propertyNames[i]] = props[i];
            }
            // The base post-filter runs last, so it works on the reduced set.
            base.PostFilterProperties(properties);
        }

        public override DesignerActionListCollection ActionLists
        {
            get
            {
                // Built once on first use and reused afterwards.
                if (_actionLists == null)
                {
                    _actionLists = new DesignerActionListCollection();
                    // Component is the BarChart being designed; the action list binds to it once,
                    // in its constructor.
                    _actionLists.Add(new FunctionActionList(Component));
                }
                return _actionLists;
            }
        }
        #endregion

        /// <summary>
        /// Class that presents the properties of the BarChart on the action menus of the BarChartDesigner
        /// </summary>
        private class FunctionActionList : DesignerActionList
        {
            //to get the BarChart control
            private BarChart _barChart;

            /// <summary>
            /// Built by ActionLists each time it creates its collection, with the designer's
            /// component.
            /// </summary>
            public FunctionActionList(IComponent component)
                : base(component)
            {
                // With a component that is not a BarChart, _barChart is null and every member
                // below that reads it throws.
                _barChart = component as BarChart;
            }

            /// <summary>
            /// Each property item names a member of this class that is found by name at run time,
            /// so the strings must match the property names below exactly.
            /// </summary>
            public override DesignerActionItemCollection GetSortedActionItems()
            {
                DesignerActionItemCollection actionItems = new DesignerActionItemCollection();

                // Titles that already have a localization index are left out of the smart tag, so
                // the menu does not offer to overwrite localized text.
                if (string.IsNullOrEmpty(_barChart.ChartTitle.LocalizationIndex))
                {
                    actionItems.Add(new DesignerActionPropertyItem("ChartTitle", "Chart Title", "Appearance"));
                }
                if (string.IsNullOrEmpty(_barChart.GridAxisTitle.LocalizationIndex))
                {
                    actionItems.Add(new DesignerActionPropertyItem("GridAxisTitle", "Grid Axis Title", "Axis Title"));
                }
                if (string.IsNullOrEmpty(_barChart.ParameterNameAxisTitle.LocalizationIndex))
                {
                    actionItems.Add(new DesignerActionPropertyItem("ParameterNameAxisTitle", "Parameter Name Axis Title", "Axis Title"));
                }
                // The ten property items from here on are always shown. With the Sharing entry
                // that makes 11 items at least and 14 when all three titles are unlocalized.
                actionItems.Add(new DesignerActionPropertyItem("DisplayChartValues", "Display Chart Values", "Appearance"));
                actionItems.Add(new DesignerActionPropertyItem("BarColor", "Bar Color", "Appearance"));
                actionItems.Add(new DesignerActionPropertyItem("Orientation", "Orientation", "Layout"));
                actionItems.Add(new DesignerActionPropertyItem("HighValue", "High Value", "Scale"));
                actionItems.Add(new DesignerActionPropertyItem("LowValue", "Low Value", "Scale"));
                actionItems.Add(new DesignerActionPropertyItem("MajorGrid", "Major Grid", "Scale"));
                actionItems.Add(new DesignerActionPropertyItem("MinorGrid", "Minor Grid", "Scale"));
                actionItems.Add(new DesignerActionPropertyItem("Bars", "Charted Parameters", "Data"));
                actionItems.Add(new DesignerActionPropertyItem("Thresholds", "Thresholds", "Data"));
                actionItems.Add(new DesignerActionPropertyItem("ReferenceLines", "Reference Lines", "Data"));
                // Runs ShareControl by name through reflection, so renaming that method breaks
                // this entry.
                actionItems.Add(new DesignerActionMethodItem(this, "ShareControl", "Sharing..."));
                // Items of one category are grouped together in the panel: Appearance, Axis Title,
                // Layout, Scale and Data.
                return actionItems;
            }

            /// <summary>
            /// The editor attribute makes the panel open the threshold collection editor;
            /// ReferenceLines uses the same collection type and editor as Thresholds.
            /// </summary>
            [EditorAttribute(typeof(ThresholdCollectionEditor), typeof(System.Drawing.Design.UITypeEditor))]
            public ThresholdCollection ReferenceLines
            {
                get
                {
                    return _barChart.ReferenceLines;
                }
                set
                {
                    _barChart.ReferenceLines = value;
                }
            }

            [EditorAttribute(typeof(ThresholdCollectionEditor), typeof(System.Drawing.Design.UITypeEditor))]
            public ThresholdCollection Thresholds
            {
                get
                {
                    return _barChart.Thresholds;
                }
                set
                {
                    _barChart.Thresholds = value;
                }
            }

            /// <summary>
            /// Bars are edited with BarCollectionEditor; edits to the returned collection reach the
            /// chart through its collection instance.
            /// </summary>
            [EditorAttribute(typeof(BarCollectionEditor), typeof(System.Drawing.Design.UITypeEditor))]
            public BarCollection Bars
            {
                get
                {
                    return _barChart.Bars;
                }
                set
                {
                    _barChart.Bars = value;
                }
            }

            /// <summary>
            /// No check is made here: MajorGrid, MinorGrid and the other plain values go straight
            /// to the chart's own setter.
            /// </summary>
            public int MajorGrid
            {
                get
                {
                    return _barChart.MajorGrid;
                }
                set
                {
                    _barChart.MajorGrid = value;
                }
            }

            public int MinorGrid
            {
                get
                {
                    return _barChart.MinorGrid;
                }
                set
                {
                    _barChart.MinorGrid = value;
                }
            }

            public SerializableColor BarColor
            {
                get
                {
                    return _barChart.BarColor;
                }
                set
                {
                    _barChart.BarColor = value;
                }
            }

            /// <summary>
            /// HighValue and LowValue are forwarded separately, so this list does nothing to relate
            /// one to the other.
            /// </summary>
            public float HighValue
            {
                get
                {
                    return _barChart.HighValue;
                }
                set
                {
                    _barChart.HighValue = value;
                }
            }

            public float LowValue
            {
                get
                {
                    return _barChart.LowValue;
                }
                set
                {
                    _barChart.LowValue = value;
                }
            }

            public string ParameterNameAxisTitle
            {
                get
                {
                    // The panel shows and edits the title's ToString text, not the LocalizedString
                    // itself.
                    return _barChart.ParameterNameAxisTitle.ToString();
                }
                set
                {
                    // Each edit makes a new LocalizedString from plain text with no localization
                    // index.
                    _barChart.ParameterNameAxisTitle = new LocalizedString(value);
                }
            }

            public string GridAxisTitle
            {
                get
                {
                    return _barChart.GridAxisTitle.ToString();
                }
                set
                {
                    // Same conversion as the other titles: any text set here replaces the whole
                    // LocalizedString.
                    _barChart.GridAxisTitle = new LocalizedString(value);
                }
            }

            public string ChartTitle
            {
                get
                {
                    return _barChart.ChartTitle.ToString();
                }
                set
                {
                    _barChart.ChartTitle = new LocalizedString(value);
                }
            }

            public bool DisplayChartValues
            {
                get
                {
                    return _barChart.DisplayChartValues;
                }
                set
                {
                    _barChart.DisplayChartValues = value;
                }
            }

            /// <summary>
            /// The enum value is passed through as is; the panel shows its members as a drop-down.
            /// </summary>
            public ChartOrientation Orientation
            {
                get
                {
                    return _barChart.Orientation;
                }
                set
                {
                    _barChart.Orientation = value;
                }
            }

            /// <summary>
            /// Target of the Sharing... method item, which finds it by this name, so the name must
            /// stay the same and the method must take no parameters.
            /// </summary>
            public void ShareControl()
            {
                // GetService looks the service up through the component's site; the "as" cast
                // passes null to the dialog when no ISharingService is registered.
                using (SharingSelectionDialog dialog = new SharingSelectionDialog(_barChart,
                    GetService(typeof(ISharingService)) as ISharingService))
                {
                    // Shown modally with its result ignored; the using block disposes the dialog
                    // once it closes.
                    dialog.ShowDialog();
                }
            }
        }
    }
}
