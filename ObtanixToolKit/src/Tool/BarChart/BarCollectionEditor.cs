using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Obtanix.ToolKit.Tool.BarChart
{
    /// <summary>
    /// BarCollectionEditor is an UITypeEditor class that creates a modal form.
    /// </summary>
    public class BarCollectionEditor : UITypeEditor
    {
        /// <summary>
        /// Displays the BarCollectionEditorForm form
        /// </summary>
        /// <param name="context">Type Descriptor Context is used to obtain the active site</param>
        /// <param name="provider">Service Provider contains the object with list of open services</param>
        /// <param name="value">The property value being edited.</param>
        /// <returns>Barchart collection</returns>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // Unlike the threshold editor there is no null check; a null value reaches EditBars as
            // null.
            BarCollectionEditorForm barCollectionEditorForm = new BarCollectionEditorForm();
            using ( barCollectionEditorForm )
            {
                // The form gets the site of the edited control or of the action list's component,
                // so it can reach designer services.
                if ( context.Instance is Control )
                {
                    barCollectionEditorForm.Site = ((Control) context.Instance).Site;
                }
                else if ( context.Instance is DesignerActionList )
                {
                    barCollectionEditorForm.Site = ((DesignerActionList) context.Instance).Component.Site;
                }
                // EditBars changes the passed BarCollection in place, and the same reference goes
                // back to the property grid.
                barCollectionEditorForm.EditBars(context, provider, (BarCollection) value);
                return value;
            }
        }
        /// <summary>
        /// Gets the style of the modal property
        /// </summary>
        /// <param name="context">Type Descriptor Context is used to obtain the active site</param>
        /// <returns>Modal style</returns>
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }
    }
}
