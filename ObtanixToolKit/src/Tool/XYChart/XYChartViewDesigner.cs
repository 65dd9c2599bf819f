/*
 * Shapes how an X-Y chart behaves in the forms designer. Dragging onto the chart is turned off,
 * the property grid is cut down to the chart's own writable settings plus Location and Size, and
 * the smart tag offers the data series editor along with the sharing item that the base action
 * list supplies.
 */
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using Obtanix.ToolKit.Design;
using Obtanix.ToolKit.Tool.PlottingData;

namespace Obtanix.ToolKit.Tool.XYChart
{
    /// <summary>
    /// Design-time behaviour of an X-Y chart: the property grid shows the chart's own settings and
    /// its place; the smart tag opens the data series window and the sharing dialog.
    /// </summary>
    internal class XYChartViewDesigner : ShareableControlDesigner
    {
        private DesignerActionListCollection _actionLists;

        public override void Initialize(IComponent component)
        {
            base.Initialize(component);
            // Called after base.Initialize, so the base setup is complete before dragging is
            // turned off.
            EnableDragDrop(false);
        }

        protected override void PostFilterProperties(IDictionary properties)
        {
            // The keys are copied first, because removing entries from the dictionary while
            // enumerating its keys would throw.
            foreach (string name in properties.Keys.Cast<string>().ToList())
            {
                var property = (PropertyDescriptor)properties[name];
                // Only properties declared on XYChartViewModel pass here, so inherited control
                // properties are hidden unless they are Location or Size.
                bool chartSetting = property.ComponentType == typeof(XYChartViewModel) && property.IsBrowsable && !property.IsReadOnly;
                if (!chartSetting && name != "Location" && name != "Size")
                {
                    properties.Remove(name);
                }
            }
            base.PostFilterProperties(properties);
        }

        public override DesignerActionListCollection ActionLists
        {
            get
            {
                // Built on first request and reused afterward.
                if (_actionLists == null)
                {
                    _actionLists = new DesignerActionListCollection { new XYChartActionList(Component) };
                }
                return _actionLists;
            }
        }

        private class XYChartActionList : DesignerActionListEx
        {
            public XYChartActionList(IComponent component)
                : base(component)
            {
            }

            public override DesignerActionItemCollection GetSortedActionItems()
            {
                // The string "EditDataSeries" must match the public method name below, because the
                // action item finds its method by that name.
                var items = new DesignerActionItemCollection { new DesignerActionMethodItem(this, "EditDataSeries", "Data Series...") };
                AddSharingItem(items);
                return items;
            }

            public void EditDataSeries()
            {
                DataSeriesEditor.Edit((XYChartViewModel)Component);
            }
        }
    }
}
