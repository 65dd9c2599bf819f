// Part of the stand-in for WPF's PresentationFramework (see Window.cs): not product code. The layout
// types that the X-Y chart's view model keeps in its fields, so that the chart's types load on Mono
// (its saved model and defaults); here only the types, as its WPF view does not run there.
namespace System.Windows
{
    public enum HorizontalAlignment
    {
        Left,
        Center,
        Right,
        Stretch
    }

    public enum VerticalAlignment
    {
        Top,
        Center,
        Bottom,
        Stretch
    }

    public struct GridLength
    {
    }
}

namespace System.Windows.Controls
{
    public enum Orientation
    {
        Horizontal,
        Vertical
    }
}
