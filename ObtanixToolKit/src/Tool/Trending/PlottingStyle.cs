/*
 * Two plotting modes; Oscilloscope is the zero value and so the default.
 */
namespace Obtanix.ToolKit.Tool.Trending
{
    public enum PlottingStyle
    {
        Oscilloscope,
        StripChart,
    }
}
