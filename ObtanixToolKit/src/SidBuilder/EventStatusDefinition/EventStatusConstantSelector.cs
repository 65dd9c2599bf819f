/*
 * Property-grid type editor that opens an EventStatusConstantDefinition dialog for a dictionary of
 * event constant attributes and passes along the host's site.
 */
using System;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using System.Collections.Generic;
using Obtanix.ToolKit;
using System.ComponentModel;
using Obtanix.ToolKit.SidBuilder.Specification.Descriptors;

namespace Obtanix.ToolKit.SidBuilder.EventStatusDefinition
{
    class EventStatusConstantSelector : UITypeEditor
    {
        private IWindowsFormsEditorService _wfes;

        public override UITypeEditorEditStyle
            GetEditStyle(System.ComponentModel.ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(
            System.ComponentModel.ITypeDescriptorContext context,
            IServiceProvider provider, object value)
        {
            _wfes = provider.GetService(typeof(IWindowsFormsEditorService))
                as IWindowsFormsEditorService;
            // Outside a property-grid context no editor service exists, and the value is returned
            // without showing a dialog.
            if (_wfes != null)
            {
                ISite site = (ISite)provider.GetService(typeof(ISite));

                EventStatusConstantDefinition dlg = new EventStatusConstantDefinition((IDictionary<EventConstantAttributeDescriptor, string>)value, site);
                dlg.ShowDialog();
                dlg.Dispose();
            }

            // The same dictionary instance is always returned, so the property only reflects
            // changes the dialog makes inside that object.
            return value;
        }
    }
}
