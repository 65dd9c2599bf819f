/*
 * Chooses a data template from the runtime type of one property's value, read by reflection, and
 * returns null whenever any step finds nothing.
 */
namespace Obtanix.ToolKit.WpfUtility
{
    using System.Diagnostics;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Selects a data template by the type of the value of a named property.
    /// </summary>
    internal class ByPropertyTypeDataTemplateSelector : DataTemplateSelector
    {
        public string PropertyName { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item == null)
            {
                return null;
            }

            var element = container as FrameworkElement;
            if (PropertyName == null || element == null)
            {
                TraceError("PropertyName is null or container is not a FrameworkElement");
                return null;
            }

            // GetProperty finds a public property of the item's runtime type by exact name.
            var pi = item.GetType().GetProperty(PropertyName);
            if (pi == null)
            {
                TraceError("The specified property can't be found");
                return null;
            }

            var value = pi.GetValue(item, null);
            if (value == null)
            {
                return null;
            }

            var itemType = value.GetType();
            // This is the key an implicit, DataType-keyed template uses, searched from the
            // container upward; a resource that is not a DataTemplate yields null.
            var key = new DataTemplateKey(itemType);
            return element.TryFindResource(key) as DataTemplate;
        }

        private void TraceError(string msg)
        {
            // Prefixing the selector's full type name makes the trace line show its source.
            Trace.WriteLine(GetType().FullName + " Error: " + msg);
        }
    }
}
