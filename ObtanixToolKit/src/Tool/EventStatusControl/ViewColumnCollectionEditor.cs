/*
 * Lets a property grid edit a ViewColumnCollection in a modal form. The form changes the
 * collection in place, so EditValue hands back the same object.
 */
namespace Obtanix.ToolKit.Tool.EventStatusControl
{
    using System;
    using System.ComponentModel;
    using System.Drawing.Design;

    public class ViewColumnCollectionEditor : UITypeEditor
    {
        public ViewColumnCollectionEditor()
        {
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // A null value returns at once without opening the form.
            if (value == null)
            {
                return value;
            }

            using (ViewColumnCollectionEditorForm form = new ViewColumnCollectionEditorForm((ViewColumnCollection)value))
            {
                form.ShowDialog();
            }

            return value;
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }
    }
}
