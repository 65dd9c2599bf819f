/*
 * Handler for TrackBarScrollEventArgs in the usual sender-and-arguments event shape.
 */
namespace Obtanix.ToolKit.Tool.Trending
{
    public delegate void TrackBarEventHandler(
        object sender, TrackBarScrollEventArgs e);
}
