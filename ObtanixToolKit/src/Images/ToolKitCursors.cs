using System.Windows.Forms;

namespace Obtanix.ToolKit.Images
{
    /// <summary>
    /// The pointer shown while a component taken from the components list is placed on a page.
    /// The program has no cursor images of its own: each is the cross of the system.
    /// </summary>
    public static class ToolKitCursors
    {
        public static Cursor OrientableLabelCursor => Cursors.Cross;

        public static Cursor NavigationButtonCursor => Cursors.Cross;

        public static Cursor ImageCursor => Cursors.Cross;

        public static Cursor OfflineEditorButtonCursor => Cursors.Cross;

        public static Cursor RunButtonCursor => Cursors.Cross;

        public static Cursor XYChartCursor => Cursors.Cross;

        public static Cursor BufferedEditingPanelCursor => Cursors.Cross;
    }
}
