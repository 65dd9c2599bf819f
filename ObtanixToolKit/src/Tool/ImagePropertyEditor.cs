namespace Obtanix.ToolKit.Tool
{
  using System;
  using System.Drawing;
  using System.Windows.Forms;
  using System.Drawing.Design;
  using System.Windows.Forms.Design;
  using System.ComponentModel;

  /// <summary>
  /// This class provides an editor for properties of type <see cref="Image" />.
  /// </summary>
  /// <seealso cref="System.Drawing.Design.UITypeEditor" />
  internal class ImagePropertyEditor : UITypeEditor
  {
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ImagePropertyEditor" /> class.
    /// </summary>
    public ImagePropertyEditor() :
      base()
    {
    }

    #endregion

    #region Methods

    /// <summary>Edits the specified object's value using the editor style indicated by GetEditStyle.</summary>
    /// <param name="context">An <see cref="ITypeDescriptorContext" /> that can be used to gain additional context information.</param>
    /// <param name="provider">An <see cref="IServiceProvider" /> that this editor can use to obtain services.</param>
    /// <param name="value">The object to edit.</param>
    /// <returns>The new value of the object. If the value of the object has not changed, this should return the same object it was passed.</returns>
    public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
    {
      // attempt to fetch the ui service and display the form as a dialog
      IWindowsFormsEditorService editorService = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));

      // The cast requires the value to be an Image or null; another type throws here.
      ImagePropertyEditorForm form = new ImagePropertyEditorForm((Image)value);
      // Only OK produces a new value. Any other result returns the original unchanged, so the grid
      // records no change.
      if (editorService.ShowDialog(form) == DialogResult.OK)
      {
        // return the new value
        return base.EditValue(context, provider, form.SelectedImage);
      }

      // return the current value
      return value;
    }

    /// <summary>Gets the editor style used by the EditValue method.</summary>
    /// <param name="context">An <see cref="ITypeDescriptorContext" /> that can be used to gain additional context information.</param>
    /// <returns>A <see cref="UITypeEditorEditStyle" /> value that indicates the style of editor used by EditValue.</returns>
    public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
    {
      return UITypeEditorEditStyle.Modal;
    }

    #endregion
  }

  /// <summary>
  /// Contains a value and its corresponding <see cref="Image"/>.
  /// </summary>
  public class ValueImagePairing
  {
    #region Fields

    private string _value;
    private Image _image;
    #endregion

    #region Constructors

    /// <summary>Initializes a new instance of the <see cref="ValueImagePairing" /> class.</summary>
    /// <param name="value">The value.</param>
    /// <param name="image">The <see cref="Image"/> paired with the value.</param>
    public ValueImagePairing(string value, Image image)
    {
      _value = value;
      _image = image;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets the value.
    /// </summary>
    /// <value>
    /// The value.
    /// </value>
    public string Value
    {
      get
      {
        return _value;
      }
    }

    /// <summary>
    /// Gets name of the image.
    /// </summary>
    /// <value>
    /// The name of the image.
    /// </value>
    public string ImageName
    {
      get
      {
        // The name is looked up on each read, so it follows the current Image and depends on the
        // repository knowing that image.
        return ImageRepository.Singleton.GetName(_image);
      }
    }

    /// <summary>
    /// Gets or sets the image.
    /// </summary>
    /// <value>
    /// The image.
    /// </value>
    public Image Image
    {
      get
      {
        return _image;
      }
      // Only the image is settable; Value stays fixed after construction, so the pairing keeps its
      // key while its image changes.
      set
      {
        _image = value;
      }
    }

    #endregion
  }
}
