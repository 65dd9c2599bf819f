namespace Obtanix.ToolKit.SidBuilder.Editors
{
  #region using

  using System;
  using System.ComponentModel;
  using System.ComponentModel.Design;
  using System.Drawing.Design;
  using System.Windows;
  using System.Windows.Forms;
  using System.Windows.Forms.Design;
  using Obtanix.Sid;
  using Obtanix.ToolKit.SidBuilder.Specification;
  using Obtanix.ToolKit.SidBuilder.Specification.Descriptors;

  #endregion

  /// <summary>Editor that edits a function descriptor in a modal dialog.</summary>
  public class FunctionEditor : UITypeEditor
  {
    #region Fields

    private System.Windows.Forms.Design.IWindowsFormsEditorService _edSvc;

    #endregion

    #region Constructors

    public FunctionEditor()
    {
    }

    #endregion

    #region Methods

    /// <summary>Edits the specified object's value using the editor style indicated by GetEditStyle.</summary>
    /// <param name="context">An ITypeDescriptorContext that can be used to gain additional context information.</param>
    /// <param name="provider">An IServiceProvider that this editor can use to obtain services.</param>
    /// <param name="value">The object to edit.</param>
    /// <returns>The new value of the object. If the value of the object has not changed, this should return the same object it was passed.</returns>
    public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
    {
      // The host is expected to register ISidDocument and SidSpecDocument as services; a missing
      // one arrives here as null and is passed on to the dialog unchecked.
      ISidDocument sidDocument = (ISidDocument)provider.GetService(typeof(ISidDocument));
      SidSpecDocument sidSpecDocument = (SidSpecDocument)provider.GetService(typeof(SidSpecDocument));

      _edSvc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
      // The incoming value is cast to SpecItemDescriptor, so this editor applies only to
      // properties of that type.
      FunctionEditorForm editor = new FunctionEditorForm((SpecItemDescriptor)value, sidDocument, sidSpecDocument);
      // The form's ParameterDescriptor is returned only when the dialog was accepted; otherwise
      // the original value is kept.
      if (_edSvc.ShowDialog(editor) == System.Windows.Forms.DialogResult.OK)
      {
        value = editor.ParameterDescriptor;
      }

      return base.EditValue(context, provider, value);
    }

    /// <summary>Gets the editor style used by the EditValue method.</summary>
    /// <param name="context">An ITypeDescriptorContext that can be used to gain additional context information.</param>
    /// <returns>A UITypeEditorEditStyle value that indicates the style of editor used by EditValue.</returns>
    public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
    {
      // Modal style makes the property grid show an ellipsis button that calls EditValue.
      return UITypeEditorEditStyle.Modal;
    }

    #endregion
  }
}
