using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Obtanix.ToolKit.Tool.SwitchablePanel
{
   /// <summary>
   /// This is a type editor that allows the user to alter the mapping of the panel in design view.
   /// It displays a dialog in which the designer can modify the mappings.
   /// </summary>
   internal class SwitchablePanelMappingEditor : UITypeEditor
   {
      /// <summary>
      /// Intializes a new instance of the <see cref="SwitchablePanelMappingEditor"/> class.
      /// </summary>
      public SwitchablePanelMappingEditor()
      {
      }

      /// <summary>
      /// Displays the dialog that allows the designer to update the mapping.
      /// </summary>
      /// <param name="context">the type context</param>
      /// <param name="provider">the service provider</param>
      /// <param name="value">the starting value</param>
      /// <returns>the updated panel mapping</returns>
      public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
      {
         //
         // Gets the context for this dialog.
         //
         SwitchablePanelView view = context.Instance as SwitchablePanelView;
         // Other instances return the value unchanged.
         if (view != null)
         {
            // Not checked for null; a provider without this service makes the call below throw.
            IWindowsFormsEditorService svc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));

            //
            // Display the dialog form to the user and select the result.  If the result
            // of the dialog is OK, the value is updated in the designer.
            //
            SwitchablePanelMappingEditorPanel editor = new SwitchablePanelMappingEditorPanel(view);

            //
            // If the user selected OK, the user mapping is updated.
            //
            if (svc.ShowDialog(editor) == DialogResult.OK)
            {
               // On cancel the starting value is kept.
               value = editor.PanelMapping;
            }
         }

         // The base editor returns the value it is given, so this hands back either the new
         // mapping or the original.
         return base.EditValue(context, provider, value);
      }

      /// <summary>
      /// Returns the editor style that is used for the SwitchablePanelView.
      /// </summary>
      /// <param name="context">the context</param>
      /// <returns>the editor style</returns>
      public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
      {
         // Modal makes the property grid show a button that opens the mapping dialog.
         return UITypeEditorEditStyle.Modal;
      }
   }
}
