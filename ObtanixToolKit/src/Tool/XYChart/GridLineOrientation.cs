/*
 * Grid line direction; Horizontal is the zero value and so the default.
 */
namespace Obtanix.ToolKit.Tool.XYChart
{
    public enum GridLineOrientation
    {
        Horizontal,
        Vertical
    }
}
