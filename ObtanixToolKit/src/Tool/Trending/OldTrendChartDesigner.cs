/*
 * Lets parameters be dragged from the toolbox onto a trend chart in the designer and limits the
 * property grid to a fixed set of the chart's properties. A drag is accepted only when every
 * parameter of the toolbox item is a plain ParameterDescriptor with a numeric or boolean data
 * type. On a drop, each parameter is added to the chart between component-changing and
 * component-changed notifications, so the design host records the change. Drag and drop is
 * switched on when the designer is initialized and off again when it is disposed.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Tool.Trending
{
    /// <summary>
    /// Designer of the trend charts: numeric and boolean parameters dropped from the toolbox are
    /// plotted (ITrendChart.Add); the property grid shows the chart's own properties only.
    /// </summary>
    internal class OldTrendChartDesigner : ShareableControlDesigner
    {
        /// <summary>
        /// Only these properties stay in the grid, in this order; a name the control lacks is
        /// skipped.
        /// </summary>
        private static readonly string[] PropertyNames =
        {
            "Size", "Location", "Plots", "TimeSpan", "SampleRate", "PlottingStyle", "LegendHeight", "DataLogFileName"
        };

        public override void Initialize(IComponent component)
        {
            base.Initialize(component);
            EnableDragDrop(true);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                EnableDragDrop(false);
            }
            base.Dispose(disposing);
        }

        protected override void OnDragEnter(DragEventArgs de)
        {
            base.OnDragEnter(de);
            ToolKitToolboxItem item = de.Data.GetData(typeof(ToolKitToolboxItem)) as ToolKitToolboxItem;
            // An item with no parameters is refused here. At a drop, an empty item passes
            // AllPlottable but adds nothing.
            de.Effect = item != null && item.ParameterDescriptors.Count > 0 && AllPlottable(item) ? de.AllowedEffect : DragDropEffects.None;
        }

        protected override void OnDragDrop(DragEventArgs de)
        {
            base.OnDragDrop(de);
            ToolKitToolboxItem item = de.Data.GetData(typeof(ToolKitToolboxItem)) as ToolKitToolboxItem;
            if (item == null || !AllPlottable(item))
            {
                return;
            }
            // A null member reports the whole component as changing rather than a single property.
            RaiseComponentChanging(null);
            foreach (KeyValuePair<ToolParameterName, IParameterDescriptor> pair in item.ParameterDescriptors)
            {
                // The cast holds because AllPlottable has accepted every descriptor.
                ParameterDescriptor descriptor = (ParameterDescriptor)pair.Value;
                ((ITrendChart)Control).Add(pair.Key, descriptor, LocalizedEnumerationOf(descriptor));
            }
            RaiseComponentChanged(null, null, null);
        }

        protected override void PostFilterProperties(IDictionary properties)
        {
            // The kept entries are copied out before Clear, then written back in PropertyNames
            // order.
            var kept = new Dictionary<string, object>();
            foreach (string name in PropertyNames)
            {
                if (properties.Contains(name))
                {
                    kept[name] = properties[name];
                }
            }
            properties.Clear();
            foreach (KeyValuePair<string, object> pair in kept)
            {
                properties[pair.Key] = pair.Value;
            }
            base.PostFilterProperties(properties);
        }

        /// <summary>
        /// A trend plots single numeric or boolean values.
        /// </summary>
        private static bool AllPlottable(ToolKitToolboxItem item)
        {
            foreach (IParameterDescriptor descriptor in item.ParameterDescriptors.Values)
            {
                ParameterDescriptor parameterDescriptor = descriptor as ParameterDescriptor;
                // The exact type is compared, so subclasses of ParameterDescriptor are refused as
                // well as other descriptor kinds.
                if (parameterDescriptor == null || parameterDescriptor.GetType() != typeof(ParameterDescriptor)
                    || !(parameterDescriptor.DataTypeDescriptor is INumericDescriptor || parameterDescriptor.DataTypeDescriptor is BooleanDescriptor))
                {
                    return false;
                }
            }
            return true;
        }

        private static Localize.LocalizedEnumeration LocalizedEnumerationOf(ParameterDescriptor descriptor)
        {
            return Localize.LocalizedEnumeration.Get(Localize.LocalizedEnumeration.NullLocalizedEnumeration, descriptor);
        }
    }
}
