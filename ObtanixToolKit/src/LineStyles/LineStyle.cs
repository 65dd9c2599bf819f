/*
 * Six line styles; Solid is the zero value and so the default.
 */
namespace Obtanix.ToolKit.LineStyles
{
    public enum LineStyle
    {
        Solid,
        Dash,
        Dot,
        DashDot,
        DashDotDot,
        LongDash,
    }
}
