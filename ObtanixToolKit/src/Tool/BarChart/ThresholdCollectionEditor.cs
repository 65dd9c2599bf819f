using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Obtanix.ToolKit.Tool.ReferenceLine;
using Obtanix.ToolKit.WpfUtility;

namespace Obtanix.ToolKit.Tool.BarChart
{
    /// <summary>
    /// Opens a modal form for a threshold or reference-line collection; the collection object is
    /// edited in place, so the same reference is returned.
    /// </summary>
    internal class ThresholdCollectionEditor : UITypeEditor
    {
        /// <summary>
        /// Displays the ThresholdCollectionEditorForm form
        /// </summary>
        /// <param name="context">Type Descriptor Context is used to obtain the active site</param>
        /// <param name="provider">Service Provider contains the object with list of open services</param>
        /// <param name="value">The property value being edited.</param>
        /// <returns>Threshold collection</returns>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // A null value has no collection to edit, so it is handed back unchanged and no form
            // is shown.
            if ( value == null )
            {
                return value;
            }

            ThresholdCollectionEditorForm thresholdCollectionEditorForm;
            // Any value that is not a ReferenceLineCollection is cast to ThresholdCollection, so
            // another type fails here with an invalid cast.
            if ( value is ReferenceLineCollection )
            {
                thresholdCollectionEditorForm = new ThresholdCollectionEditorForm((ReferenceLineCollection) value);
            }
            else
            {
                // Threshold collections also take the shared static display type, which must be
                // set before editing starts.
                thresholdCollectionEditorForm = new ThresholdCollectionEditorForm((ThresholdCollection) value, ThresholdDisplayType);
            }

            using ( thresholdCollectionEditorForm )
            {
                // The form takes the designer site of the edited control or of the action list's
                // component; any other instance leaves the form without a site.
                if ( context.Instance is Control )
                {
                    thresholdCollectionEditorForm.Site = ((Control) context.Instance).Site;
                }
                else if ( context.Instance is DesignerActionList )
                {
                    thresholdCollectionEditorForm.Site = ((DesignerActionList) context.Instance).Component.Site;
                }
                // The WPF main window is wrapped so the WinForms dialog gets it as owner; this
                // needs a running WPF Application with a main window.
                thresholdCollectionEditorForm.ShowDialog(new WindowWrapper(System.Windows.Application.Current.MainWindow));
                
                // The dialog result is not checked, so the value comes back whether the form was
                // accepted or cancelled.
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

        /// <summary>
        /// Static, so one setting applies to every threshold editor in the process.
        /// </summary>
        public static Threshold.ThresholdDisplayType ThresholdDisplayType { get; set; }
    }
}
