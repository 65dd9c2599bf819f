// Part of the stand-in for WPF's PresentationCore (see Color.cs): not product code. The brush types
// that the tool's serializable fills name in their members (a fill's WPF brush, and the fills made
// from WPF brushes), and the dash style of its serializable line styles, so that these load and
// serialize there; here only the types, as no WPF view runs on Mono.
namespace System.Windows.Media
{
    public abstract class Brush
    {
    }

    public sealed class LinearGradientBrush : Brush
    {
    }

    public sealed class RadialGradientBrush : Brush
    {
    }

    public sealed class DashStyle
    {
    }
}
