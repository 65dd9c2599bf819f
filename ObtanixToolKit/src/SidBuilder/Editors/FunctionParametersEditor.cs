using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using Obtanix.Sid;
using Obtanix.ToolKit.SidBuilder.Specification;

namespace Obtanix.ToolKit.SidBuilder.Editors
{
    /// <summary>
    /// Property grid editor of a function's arguments (a dictionary of SpecItemDescriptors by
    /// name), which the parameters editor form changes in place. The host supplies ISidDocument and
    /// SidSpecDocument as services, as for the other function editors.
    /// </summary>
    public class FunctionParametersEditor : UITypeEditor
    {
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            var sidDocument = (ISidDocument)provider.GetService(typeof(ISidDocument));
            var sidSpecDocument = (SidSpecDocument)provider.GetService(typeof(SidSpecDocument));
            var editorService = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
            using (var form = new FunctionParametersEditorForm((IDictionary)value, sidDocument, sidSpecDocument))
            {
                editorService.ShowDialog(form);
            }
            return base.EditValue(context, provider, value);
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }
    }
}
