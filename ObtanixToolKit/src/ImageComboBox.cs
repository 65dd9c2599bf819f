using System.Drawing;
using System.Windows.Forms;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// A drop-down list whose items (ImageComboBoxItem) show the image of the image list named by
    /// their key before their text.
    /// </summary>
    public class ImageComboBox : ComboBox
    {
        public ImageComboBox()
        {
            DrawMode = DrawMode.OwnerDrawFixed;
            DropDownStyle = ComboBoxStyle.DropDownList;
        }

        public ImageList ImageList { get; set; }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            e.DrawBackground();
            if (e.Index >= 0)
            {
                object item = Items[e.Index];
                ImageComboBoxItem imageItem = item as ImageComboBoxItem;
                int left = e.Bounds.Left;
                if (imageItem != null && ImageList != null && ImageList.Images.ContainsKey(imageItem.ImageKey))
                {
                    e.Graphics.DrawImage(ImageList.Images[imageItem.ImageKey], left, e.Bounds.Top);
                    left += ImageList.ImageSize.Width + 2;
                }
                TextRenderer.DrawText(e.Graphics, GetItemText(item), e.Font, new Point(left, e.Bounds.Top), e.ForeColor);
            }
            e.DrawFocusRectangle();
            base.OnDrawItem(e);
        }
    }

    /// <summary>
    /// An item of an ImageComboBox, with the key of its image.
    /// </summary>
    public class ImageComboBoxItem
    {
        public ImageComboBoxItem(string imageKey)
        {
            ImageKey = imageKey;
        }

        public string ImageKey { get; private set; }
    }
}
