/*
 * Bar chart orientation; Vertical is the zero value and so the default.
 */
namespace Obtanix.ToolKit.Tool.BarChart
{
    public enum ChartOrientation
    {
        Vertical,
        Horizontal
    }
}
