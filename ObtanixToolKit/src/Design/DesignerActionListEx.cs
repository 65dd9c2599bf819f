/*
 * Supplies helpers for designer smart-tag panels: reading a property's display name, category and
 * description from its attributes, and setting a property through its type descriptor. It also
 * adds a "Sharing..." item that opens a modal sharing dialog, passing the sharing service found
 * through the component's site.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows.Forms;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.Sharing;

namespace Obtanix.ToolKit.Design
{
    public class DesignerActionListEx: DesignerActionList
    {
        public DesignerActionListEx(IComponent component)
            : base(component)
        {
        }

        /// <summary>
        /// The services of the component's site (Mono's action list gives none).
        /// </summary>
        public new object GetService(Type serviceType)
        {
            // Yields null when the component or its site is absent, so ShareControl may receive a
            // null sharing service.
            return Component != null && Component.Site != null ? Component.Site.GetService(serviceType) : null;
        }

        protected void SetProperty(Expression<Func<Object>> property, Object value)
        {
            // The name comes from the lambda and must match a property descriptor of the
            // component, otherwise the lookup below yields null.
            string name = property.Name();
            PropertyDescriptor descriptor = TypeDescriptor.GetProperties(Component)[name];
            // Setting through the descriptor rather than the property itself lets the designer
            // host see the change.
            descriptor.SetValue(Component, value);
        }

        protected string GetDisplayText(string propertyName)
        {
            PropertyInfo info = Component.GetType().GetProperty(propertyName);
            // Only a DisplayName declared on this property counts; for example, a property Text
            // without it makes this method return "Text".
            var attributes = info.GetCustomAttributes(typeof(DisplayNameAttribute), false);
            if (attributes.Length == 0)
            {
                return propertyName;
            }
            if (attributes[0] == null)
            {
                return propertyName;
            }
            DisplayNameAttribute categoryAttributes = (DisplayNameAttribute)attributes[0];
            return categoryAttributes.DisplayName;
        }

        protected string GetCategory(string propertyName)
        {
            PropertyInfo info = Component.GetType().GetProperty(propertyName);
            var attributes = info.GetCustomAttributes(typeof(CategoryAttribute), false);
            if (attributes.Length == 0)
            {
                // Unlike GetDisplayText, a missing attribute yields null rather than the property
                // name.
                return null;
            }
            if (attributes[0] == null)
            {
                return null;
            }
            CategoryAttribute categoryAttributes = (CategoryAttribute)attributes[0];
            return categoryAttributes.Category;
        }

        protected string GetDescription(string propertyName)
        {
            PropertyInfo info = Component.GetType().GetProperty(propertyName);
            var attributes = info.GetCustomAttributes(typeof(DescriptionAttribute), false);
            if (attributes.Length == 0)
            {
                return null;
            }
            if (attributes[0] == null)
            {
                return null;
            }
            DescriptionAttribute categoryAttributes = (DescriptionAttribute)attributes[0];
            return categoryAttributes.Description;
        }

        protected void AddSharingItem(DesignerActionItemCollection items)
        {
            // The item invokes ShareControl by name through reflection on this list, so that
            // method must stay public and keep its name.
            items.Add(
                new DesignerActionMethodItem(
                    this,
                    "ShareControl",
                    "Sharing...")
                );
        }

        public void ShareControl()
        {
            // The component must be a Control, and the dialog is disposed once ShowDialog returns.
            using(var dialog = new SharingSelectionDialog((Control)Component, GetService(typeof(ISharingService)) as ISharingService))
            {
                dialog.ShowDialog();
            }
        }
    }
}
