using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace Obtanix.ToolKit.Tool
{
   /// <summary>
   /// Provides a static image, example a logo.
   /// </summary>
	[Designer(typeof(StaticImageDesigner))]
	internal class StaticImage : PictureBox
	{
		/// <summary>
		/// Fired when the <see cref="Image" /> changes.
		/// </summary>
		public new event System.EventHandler ImageChanged;



      public StaticImage()
		{
			// Stretching scales every image to the control's bounds.
			SizeMode = PictureBoxSizeMode.StretchImage;
		}

      /// <summary>
      /// Indicates the image displayed.
      /// </summary>
      [Category("Appearance"),Description("The image displayed.")]
      [Editor(typeof(ImagePropertyEditor),typeof(System.Drawing.Design.UITypeEditor))]
      public new Image Image
      {
         get
         {
            return base.Image;
         }
         set
         {
            // The control takes the image's size only when the first image is set. Later images
            // keep the current size and are stretched to fit it.
            if ( base.Image == null && value != null)
            {
               this.Size = value.Size;
            }
            base.Image = value;
            if ( ImageChanged != null )
            {
               ImageChanged( this, new System.EventArgs() );
            }
         }
      }
   }
}
