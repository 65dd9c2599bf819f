namespace Obtanix.ToolKit.Tool.SwitchablePanel
{
  #region Using Directives

  using System.ComponentModel;
  using System.Drawing.Design;
  using System.Windows.Forms.Design;

  #endregion

  /// <summary>Solution to Panels collection editor</summary>
  internal class SwitchablePanelsEditor : UITypeEditor
  {
    #region Constructors

    public SwitchablePanelsEditor() :
      base()
    { }

    #endregion

    #region Methods

    /// <summary>Edit value</summary>
    /// <param name="context">context</param>
    /// <param name="provider">provider</param>
    /// <param name="value">value</param>
    /// <returns>Object value</returns>
    public override object EditValue(System.ComponentModel.ITypeDescriptorContext context, System.IServiceProvider provider, object value)
    {
      // The panels can be edited only when the grid is showing a SwitchablePanelView; otherwise
      // the value is returned unchanged.
      SwitchablePanelView spView = context.Instance as SwitchablePanelView;
      if (spView != null)
      {
        // attempt to fetch the ui service and display the form as a dialog
        IWindowsFormsEditorService editorService = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
        SwitchablePanelsEditorPanel spRuntimeBuilder = new SwitchablePanelsEditorPanel(spView);

        // Only OK replaces the value with the panels built in the dialog; cancelling keeps the
        // original collection.
        if (editorService.ShowDialog(spRuntimeBuilder) == System.Windows.Forms.DialogResult.OK)
        {
          value = spRuntimeBuilder.Panels;
        }
      }

      // return the current value, even if it hasnt changed
      return base.EditValue(context, provider, value);
    }

    /// <summary>Gets the edit style</summary>
    /// <param name="context">context</param>
    /// <returns>Edit style</returns>
    public override UITypeEditorEditStyle GetEditStyle(System.ComponentModel.ITypeDescriptorContext context)
    {
      return UITypeEditorEditStyle.Modal;
    }

    #endregion
  }
}
