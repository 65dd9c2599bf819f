/*
 * Opens a modal WPF dialog for editing a Guid array from a property grid. EditValue takes the
 * current tool document from the service provider and gives it, together with the existing array,
 * to the view model. The view model's Guids are returned only when the dialog closes with true; on
 * cancel or close the original value comes back unchanged.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Design;
using System.Windows.Interop;

namespace Obtanix.ToolKit.Tool
{
    public class PageGuidCollectionEditor : UITypeEditor
    {
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            IToolDocumentProvider toolDocumentProvider = (IToolDocumentProvider)provider.GetService(typeof(IToolDocumentProvider));

            PageGuidCollectionEditorView view = new PageGuidCollectionEditorView();
            // The cast requires the incoming value to be a Guid array or null.
            PageGuidCollectionEditorViewModel viewModel = new PageGuidCollectionEditorViewModel((Guid[])value, toolDocumentProvider.ToolDocument);

            view.DataContext = viewModel;
            WindowInteropHelper helper = new WindowInteropHelper(view);

            bool? result = view.ShowDialog();
            // A null or false dialog result leaves value as it was.
            if (result.HasValue && result.Value)
            {
                value = viewModel.Guids;
            }

            return value;
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }
    }
}
