/*
 * The property grid calls EditValue, which gets the editor service and IPagesService from the
 * provider. It lists the pages with the current value preselected and blocks in DropDownControl
 * until the drop-down closes. A selection change stores the chosen item in _value and closes the
 * drop-down, so EditValue returns it. Closing the drop-down any other way returns the value
 * unchanged.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Picks a page of the view being designed (IPagesService) from a drop-down list; the first
    /// page clicked is the new value.
    /// </summary>
    public class PageEditor : UITypeEditor
    {
        private IWindowsFormsEditorService _editorService;
        private object _value;

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            _editorService = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
            IPagesService pagesService = (IPagesService)provider.GetService(typeof(IPagesService));
            _value = value;
            // If either service or the page collection is missing, the value is returned as given.
            if (_editorService == null || pagesService == null || pagesService.PageCollection == null)
            {
                return value;
            }

            ListBox list = new ListBox();
            foreach (Page page in pagesService.PageCollection)
            {
                list.Items.Add(page);
                if (page == value)
                {
                    list.SelectedItem = page;
                }
            }
            // The handler is attached after the preselection, so selecting the current value does
            // not close the drop-down at once.
            list.SelectedValueChanged += SelectedValueChanged;
            _editorService.DropDownControl(list);
            return _value;
        }

        private void SelectedValueChanged(object sender, EventArgs e)
        {
            _value = ((ListBox)sender).SelectedItem;
            _editorService.CloseDropDown();
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }
    }
}
