using System.Windows.Forms;

namespace Obtanix.ToolKit.Images
{
    /// <summary>
    /// The pointer shown while a component taken from the components list is placed on a page.
    /// The program has no cursor images of its own: each is the cross of the system.
    /// </summary>
    public static class ToolKitCursors
    {
        public static Cursor OrientableLabelCursor
        {
            get { return Cursors.Cross; }
        }

        public static Cursor NavigationButtonCursor
        {
            get { return Cursors.Cross; }
        }

        public static Cursor ImageCursor
        {
            get { return Cursors.Cross; }
        }

        public static Cursor OfflineEditorButtonCursor
        {
            get { return Cursors.Cross; }
        }

        public static Cursor RunButtonCursor
        {
            get { return Cursors.Cross; }
        }

        public static Cursor XYChartCursor
        {
            get { return Cursors.Cross; }
        }

        public static Cursor BufferedEditingPanelCursor
        {
            get { return Cursors.Cross; }
        }
    }
}
