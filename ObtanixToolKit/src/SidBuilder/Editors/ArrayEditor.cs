using System;
using System.Windows.Forms;
using System.Drawing.Design;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Forms.Design;

using Obtanix.Sid;
using Obtanix.ToolKit.SidBuilder.Specification;
using Obtanix.ToolKit.SidBuilder.Specification.Descriptors;
using Obtanix.ToolKit.SidBuilder;

namespace Obtanix.ToolKit.SidBuilder.Editors
{
    /// <summary>
    /// This UI type editor handles the creation of an array that is a component of a multiparam.
    /// Based on the selections made in the array creation form, this object will create the multiparam's array.
    /// </summary>
    public class ArrayEditor : UITypeEditor
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ArrayEditor()
        {
        }

        /// <summary>
        /// This method is called when the edit button (...) is hit. Inside of this method is where all the logic for
        /// creating the array component is done.
        /// </summary>
        /// <param name="context">Context information of the component being edited</param>
        /// <param name="provider">Provider of services</param>
        /// <param name="value">The value of the component being edited</param>
        /// <returns>object - The component's final data after editing.</returns>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // GetService returns null for a service it does not provide, and such a null is passed
            // to the form as is.
            ISidDocument sidDocument = (ISidDocument)provider.GetService(typeof(ISidDocument));

            SidSpecDocument sidSpecDocument = 
                (SidSpecDocument)provider.GetService(typeof(SidSpecDocument));

            context.GetService(typeof(SidProjectDocument));

            _edSvc = (IWindowsFormsEditorService)provider.GetService(
                typeof(IWindowsFormsEditorService));

            // value must be a List<MultiParamArrayElementDescriptor> or null, or the cast throws.
            // ShowDialog blocks until the form closes.
            _edSvc.ShowDialog(new ArrayCreationForm(" ", (List<MultiParamArrayElementDescriptor>)value, sidDocument, sidSpecDocument));          
            // base.EditValue returns the incoming value, so the property keeps the same list
            // instance that was handed to the form.
            return base.EditValue(context, provider, value);
        }

        /// <summary>
        /// Sets the edit style
        /// </summary>
        /// <param name="context">Context information of the component being edited</param>
        /// <returns>UITypeEditorEditStyle - the UI edit style</returns>
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            // Modal makes the property grid show the (...) button that leads to EditValue.
            return UITypeEditorEditStyle.Modal;
        }

        private IWindowsFormsEditorService _edSvc;
    }
}
