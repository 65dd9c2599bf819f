using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using System.Windows.Forms;
using System.Collections.Generic;

namespace Obtanix.ToolKit.SidBuilder.Editors
{
    /// <summary>
    /// Modal editor for a Dictionary&lt;int, string&gt; of function error messages.
    /// </summary>
    public class FunctionErrorMessagesEditor : UITypeEditor
    {
        #region Ctor/Private Fields

        public FunctionErrorMessagesEditor()
        { }

        private IWindowsFormsEditorService _edSvc;

        #endregion

        #region Public Methods

        /// <summary>
        /// This is called when an editor is invoked for an object
        /// </summary>
        /// <param name="context">ITypeDescriptorContext containing the context information about the  context and who is invoking the editor</param>
        /// <param name="provider">An IServiceProvider from within the editor</param>
        /// <param name="value">The original value of the object being edited</param>
        /// <returns>The modified value of the object.</returns>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // This is a direct cast, so the provider must supply an IWindowsFormsEditorService.
            _edSvc = (IWindowsFormsEditorService)
                        provider.GetService(typeof(IWindowsFormsEditorService));

            // The value must be a Dictionary<int, string> or null. Any other type throws
            // InvalidCastException here.
            FunctionErrorMessagesEditorForm edForm = new FunctionErrorMessagesEditorForm((Dictionary<int, string>)value);

            // We only want to set the value when the ok button is clicked.
            if (_edSvc.ShowDialog(edForm) == DialogResult.OK)
            {
                // Set the new value
                return base.EditValue(context, provider, edForm.ErrorMessages);
            }
            // UITypeEditor.EditValue returns the value it is given, so cancelling returns the
            // original dictionary.
            return base.EditValue(context, provider, value);
        }

        /// <summary>
        /// Returns the style of the editor that is supported by an implementation of UITypeEditor.
        /// </summary>
        /// <param name="context">The ITypeDescriptorContext that indicates the context the editor style is being requested for information about the current context.</param>
        /// <returns>A UITypeEditorEditStyle enumeration value indicating the style of editor used by the EditValue method. If UITypeEditor does not support this method, then GetEditStyle returns None.</returns>
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            // Modal style makes the property grid show an ellipsis button that opens the form.
            return UITypeEditorEditStyle.Modal;
        }
        #endregion
    }
}
