/*
 * Builds one shared 16x16, 32-bit ImageList of status icons, added in the same order as the Images
 * enum so an enum value can be used directly as an image index. The Singleton getter creates a
 * single ComponentImageList the first time it is read. Every later read returns that instance's
 * list, so all callers share the same images.
 */
using System.ComponentModel;
using System.Drawing.Design;
using System.Drawing;
using System.Windows.Forms;
using Obtanix.ToolKit.Properties;

namespace Obtanix.ToolKit.Tool
{
    public class ComponentImageList : Control
    {
        private IContainer _components = null;
        private ImageList _imageList;

        /// <summary>
        /// After NoImage (-1), the values count up from 0 in the order the constructor adds images,
        /// so Warning is 5 and selects the sixth image; NoImage points at no image.
        /// </summary>
        public enum Images { NoImage = -1, Error, Restricted, CheckedError, CheckedRestricted, Disconnected, Warning, Disabled };

        /// <summary>
        /// Singleton.
        /// </summary>
        private static ComponentImageList _singleton = null;


        /// <summary>
        /// InitializeComponent.
        /// </summary>
        private void InitializeComponent()
        {

            _components = new Container();
            _imageList = new ImageList(_components);

            _imageList.ColorDepth = ColorDepth.Depth32Bit;
            _imageList.ImageSize = new Size(16, 16);


        }
        /// <summary>
        /// Constructor
        /// </summary>
        public ComponentImageList()
        {

            // Must run before the Add calls below, because it creates _imageList.
            InitializeComponent();
        

            // The order of these Add calls must stay in step with the Images enum; inserting or
            // reordering one shifts the index of every later value.
            _imageList.Images.Add(Resources.Error);
            _imageList.Images.Add(Resources.Lock);
            _imageList.Images.Add(Resources.ErrorCheckBox);
            _imageList.Images.Add(Resources.LockCheckBox);
            _imageList.Images.Add(Resources.Disconnect);
            _imageList.Images.Add(Resources.Warning);
            _imageList.Images.Add(Resources.Disabled);
            

        }

        /// <summary>
        /// Singleton property
        /// </summary>
        public static ImageList Singleton
        {
            get
            {
                if (_singleton != null)
                    return _singleton._imageList;

                // The instance is built only on first access; its control is never shown and
                // serves only to own the list.
                _singleton = new ComponentImageList();

                return _singleton._imageList;
            }
        }
    }
}
