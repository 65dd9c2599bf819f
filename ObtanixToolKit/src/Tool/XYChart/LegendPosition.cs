/*
 * Legend placement; Right is the zero value and so the default.
 */
namespace Obtanix.ToolKit.Tool.XYChart
{
    public enum LegendPosition
    {
        Right,
        Bottom,
    }
}
