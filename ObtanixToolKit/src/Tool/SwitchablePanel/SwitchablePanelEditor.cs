/*
 * Shows the panels of the object being edited in a borderless list box dropped down under the
 * property, and returns the one clicked. The context's instance must be an ISwitchablePanelService
 * and the provider must supply an IWindowsFormsEditorService; without either, the value comes back
 * unchanged.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Obtanix.ToolKit.Tool.SwitchablePanel
{
    /// <summary>
    /// Drop-down choice of one of the panels of the switchable panel being edited (the view or its
    /// smart tag, ISwitchablePanelService).
    /// </summary>
    internal class SwitchablePanelEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            ISwitchablePanelService service = context == null ? null : context.Instance as ISwitchablePanelService;
            IWindowsFormsEditorService editorService = provider == null ? null : (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
            if (service == null || editorService == null)
            {
                return value;
            }
            using (var list = new ListBox { BorderStyle = BorderStyle.None, IntegralHeight = false })
            {
                foreach (SwitchablePanel panel in service.Panels)
                {
                    list.Items.Add(panel);
                }
                list.SelectedItem = value;
                // The height leaves room for one spare item row and stops at 200 pixels: with 3
                // panels and an item height of 13 it is 13 * 4 = 52.
                list.Height = Math.Min(list.ItemHeight * (list.Items.Count + 1), 200);
                // A click in the list ends the drop-down. DropDownControl blocks until then, so
                // the selection is read only after it returns.
                list.Click += (sender, e) => editorService.CloseDropDown();
                editorService.DropDownControl(list);
                // When nothing is selected, the old value is returned.
                return list.SelectedItem ?? value;
            }
        }
    }
}
