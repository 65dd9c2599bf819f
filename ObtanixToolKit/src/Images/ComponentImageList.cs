using System.Drawing;
using System.Windows.Forms;
using Obtanix.ToolKit.Properties;

namespace Obtanix.ToolKit.Images
{
    /// <summary>
    /// The images of the components list, by the index each kind of component is shown with.
    /// </summary>
    public class ComponentImageList
    {
        private readonly ImageList _images = new ImageList { ColorDepth = ColorDepth.Depth32Bit, ImageSize = new Size(16, 16) };

        public ComponentImageList()
        {
            Image[] images =
            {
                Resources.Blank,        // 0 pointer
                Resources.Blank,        // 1 label
                Resources.Blank,        // 2 navigation button
                Resources.Blank,        // 3 static image
                Resources.Number,       // 4 text
                Resources.Number,       // 5 text, read only
                Resources.Number,       // 6 text with up/down buttons
                Resources.String,       // 7 string
                Resources.String,       // 8 string, read only
                Resources.Number,       // 9 round gauge
                Resources.Blank,        // 10 image
                Resources.Blank,        // 11 switchable panel
                Resources.Enum,         // 12 drop-down list
                Resources.Enum,         // 13 (not used)
                Resources.Boolean,      // 14 check box
                Resources.Boolean,      // 15 toggle, function and momentary buttons
                Resources.Boolean,      // 16 LED
                Resources.Timer,        // 17 trend chart
                Resources.Number,       // 18 bar chart
                Resources.Table2D,      // 19 2D table
                Resources.Table3D,      // 20 3D table
                Resources.Bell,         // 21 event status
                Resources.LogicMgr,     // 22 logic manager
                Resources.Array1D,      // 23 array
                Resources.Blank,        // 24 offline editor button
                Resources.Function,     // 25 run button
                Resources.Blank,        // 26 X-Y chart
                Resources.Structure,    // 27 structure
                Resources.Blank,        // 28 buffered editing panel
                Resources.DateTime,     // 29 date and time
                Resources.DateTime,     // 30 date and time, read only
                Resources.TimeSpan,     // 31 time span, read only
            };
            _images.Images.AddRange(images);
        }

        public ImageList Images
        {
            get { return _images; }
        }
    }
}
