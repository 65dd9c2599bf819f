using System;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;


namespace Obtanix.ToolKit.SidBuilder.EventStatusDefinition
{
    /// <summary>
    /// Modal editor that picks a parameter name from the current document. The parameters offered
    /// are limited by the filter type T.
    /// </summary>
    class ParameterNameEditor<T> : UITypeEditor where T : IParameterDescriptorFilter, new()
    {
        #region Private Fields

        private IWindowsFormsEditorService _editorSvc;
        private readonly T _filter;

        #endregion

        // Ctor...
        public ParameterNameEditor()
        {
            // Value types use their default value; reference types are constructed
            _filter = default(T) != null ? default(T) : new T();
        }


        /// <summary>
        ///  Returns the editing Style available to our editor.
        /// </summary>
        /// <returns>returns UITypeEditorEditStyle.Modal for our modal dailog environment...</returns>
        public override UITypeEditorEditStyle GetEditStyle(System.ComponentModel.ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        /// <summary>
        /// Big guns are here - initializes and launches the modal window...
        /// </summary>
        /// <param name="context"></param>
        /// <param name="provider"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public override object EditValue(System.ComponentModel.ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // Both services are looked up again on every edit. If either one is missing, the value
            // comes back unchanged and no dialog is shown.
            Sid.ISidDocument sidDocument = (Sid.ISidDocument)provider.GetService(typeof(Sid.ISidDocument));

            _editorSvc = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
            if (_editorSvc == null || sidDocument == null)
            {
                return value;
            }

            // ParameterName is read inside the using block, before the form is disposed. Cancel or
            // any other result keeps the original value.
            using (ParameterSelectionForm selectionUi = new ParameterSelectionForm(_filter, sidDocument))
            {
                // show it!
                DialogResult diagResult = _editorSvc.ShowDialog(selectionUi);

                // Let them drop?
                return (diagResult == DialogResult.OK)
                    ? selectionUi.ParameterName
                    : value;
            }
        }
    }
}
