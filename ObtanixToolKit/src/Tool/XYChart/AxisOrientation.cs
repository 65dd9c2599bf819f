/*
 * Axis direction; Horizontal is the zero value and so the default.
 */
namespace Obtanix.ToolKit.Tool.XYChart
{
    public enum AxisOrientation
    {
        Horizontal,
        Vertical,
    }
}
