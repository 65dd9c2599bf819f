using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Globalization;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Obtanix.ToolKit.Settings;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Shows the page count, so three guids display as "3 Pages". Because it cannot convert from
    /// any type, the value cannot be typed into the grid.
    /// </summary>
    internal class PageGuidsTypeConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return false;
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                return ((Guid[]) value).Length + " Pages";
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

    /// <summary>
    /// Editor for selecting an Syterel Page Guid.
    /// </summary>
    public class PageGuidEditor : UITypeEditor
    {
        #region data

        /// <summary>
        /// Held between EditValue and SelectedValueChanged so the handler can close the drop-down.
        /// </summary>
        private IWindowsFormsEditorService _editorService;

        /// <summary>
        /// Starts as the incoming value and is returned unchanged if the drop-down is dismissed
        /// without a selection.
        /// </summary>
        private object _value;

        #endregion data
        #region overrides
        /// <summary>
        /// Edits the value of the specified object using the editor style
        /// indicated by the <see cref="M:System.Drawing.Design.UITypeEditor.GetEditStyle"/> method.
        /// </summary>
        /// <returns>
        /// The new value of the object. If the value of the object has not changed, this should return the same object it was passed.
        /// </returns>
        /// <param name="context">An <see cref="T:System.ComponentModel.ITypeDescriptorContext"/> that can be used to gain additional context information. </param><param name="provider">An <see cref="T:System.IServiceProvider"/> that this editor can use to obtain services. </param><param name="value">The object to edit. </param>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // get the editor service for the property grid
            _editorService = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));

            // get the settings pages service from the project
            var pagesService = (ISettingsPagesService)provider.GetService(typeof(ISettingsPagesService));

            // cache the incoming value
            _value = value;

            // did we get our services?
            if (_editorService != null && pagesService != null)
            {
                // create the list for the drop down
                var list = new ListBox();

                // get the current set of pages from the edited instance
                Guid[] guids = null;
                // The offered pages are limited to the guids of the edited button or its action
                // list. Any other instance passes null.
                if (context.Instance is OfflineEditorButton )
                {
                    guids = ((OfflineEditorButton)context.Instance).PageGuids;
                }
                else if (context.Instance is OfflineEditorButtonDesigner.OfflineEditorButtonActionList )
                {
                    guids = ((OfflineEditorButtonDesigner.OfflineEditorButtonActionList)context.Instance).Pages;
                }
                // Cleared in finally once the list is filled. The ListBox keeps its own references
                // to the pages it was given.
                var contextPages = pagesService.GetSettingsPages(guids);
                try
                {
                    // The current page is selected before SelectedValueChanged is hooked, so
                    // preselecting does not commit or close the drop-down.
                    foreach (Page page in contextPages)
                    {
                        // add it to the list
                        list.Items.Add(page);

                        // is it the currently selected item in the grid?
                        if (value != null && value.Equals(page.Guid))
                        {
                            // yes, then highlight it in the list
                            list.SelectedItem = page;
                        }
                    }
                }
                finally
                {
                    contextPages.Clear();
                }

                // Handle some events
                list.SelectedValueChanged += SelectedValueChanged;

                // drop the list down, this will block until the drop down is dismissed
                _editorService.DropDownControl(list);
            }

            // supply a new value
            return _value;
        }

        /// <summary>
        /// The first selection commits that page's Guid and ends the edit.
        /// </summary>
        private void SelectedValueChanged(object sender, EventArgs e)
        {
            _value = ((Page)((ListBox)sender).SelectedItem).Guid;

            // close the drop down
            _editorService.CloseDropDown();
        }

        /// <summary>
        /// Gets the editing style of the <see cref="T:System.Drawing.Design.UITypeEditor"/>.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.Drawing.Design.UITypeEditorEditStyle"/> value that indicates the style of editor used by the <see cref="M:System.Drawing.Design.UITypeEditor.EditValue(System.IServiceProvider,System.Object)"/> method.
        /// If the <see cref="T:System.Drawing.Design.UITypeEditor"/> does not support this method, then <see cref="M:System.Drawing.Design.UITypeEditor.GetEditStyle"/> returns <see cref="F:System.Drawing.Design.UITypeEditorEditStyle.None"/>.
        /// </returns>
        /// <param name="context">An <see cref="T:System.ComponentModel.ITypeDescriptorContext"/> that can be used to gain additional context information. </param>
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            // DropDown makes the property grid show an arrow button and host the list returned by
            // EditValue.
            return UITypeEditorEditStyle.DropDown;
        }
        #endregion overrides
    }
}
