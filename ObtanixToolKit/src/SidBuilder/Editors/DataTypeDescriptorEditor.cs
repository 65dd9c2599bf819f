/*
 * Lets a property grid edit a data-type property through a modal dialog. EditValue pulls the spec
 * document and the editor service from the provider, opens a DataTypeDescriptorEditorForm on the
 * current data type, and then hands either the untouched value or a new DataTypeProperty to the
 * base editor.
 */
using System;
using System.Drawing.Design;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Obtanix.ToolKit.SidBuilder.Specification;
using Obtanix.ToolKit.SidBuilder.Specification.Descriptors;
using SpecItemDescriptor=Obtanix.ToolKit.SidBuilder.Specification.Descriptors.SpecItemDescriptor;

namespace Obtanix.ToolKit.SidBuilder.Editors
{
	public class DataTypeDescriptorEditor: UITypeEditor
	{

        /// <summary>
        /// Holds the editor service from the latest EditValue call; each call replaces it and uses
        /// it only while that call runs.
        /// </summary>
        private IWindowsFormsEditorService _edSvc;

		public DataTypeDescriptorEditor()
		{

		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{

			SidSpecDocument sidDocument = (SidSpecDocument)provider.GetService(typeof(SidSpecDocument));
			_edSvc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));

			Obtanix.Sid.Descriptors.IDataTypeDescriptor dataType = ((SpecItemDescriptor.DataTypeProperty)value).DataTypeDescriptor;
		
            DataTypeDescriptorEditorForm dtDescriptorEditor = new DataTypeDescriptorEditorForm(dataType, sidDocument);
            using(dtDescriptorEditor)
			{
				_edSvc.ShowDialog(dtDescriptorEditor);
                // The descriptors are compared with ==, so a dialog that hands back the same
                // descriptor counts as unchanged.
                if(((SpecItemDescriptor.DataTypeProperty)value).Descriptor == dtDescriptorEditor.Descriptor)	//no change made -- don't want to mark file as dirty
                {
                    // Base implementation calls the one on the DataTypeProperty, which has Converter attribute causing the view control to be updated.
                    return base.EditValue(context, provider, value);
                }
                else
                {
                    // A fresh DataTypeProperty wraps the dialog's descriptor, so the caller gets a
                    // new value rather than a changed old one.
                    return base.EditValue(context, provider, new SpecItemDescriptor.DataTypeProperty(dtDescriptorEditor.Descriptor));
                }
			}
		}

		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			// Modal makes the property grid show an ellipsis button that invokes EditValue.
			return UITypeEditorEditStyle.Modal;
		}

    }
}
