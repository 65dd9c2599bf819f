// Stand-in part of WPF's PresentationFramework (see Window.cs): the layout types the X-Y chart's
// Windows Forms host keeps in its fields, so that the chart's type loads where Mono runs the tests (the
// components list makes an X-Y chart's descriptor, which reads the chart's defaults). Not product code.
namespace System.Windows
{
    public enum HorizontalAlignment { Left, Center, Right, Stretch }

    public enum VerticalAlignment { Top, Center, Bottom, Stretch }

    public enum GridUnitType { Auto, Pixel, Star }

    /// <summary>
    /// The width of a grid column: a number of pixels, a share of the rest (star) or its content's (auto).
    /// </summary>
    public struct GridLength
    {
        public GridLength(double pixels) : this(pixels, GridUnitType.Pixel)
        {
        }

        public GridLength(double value, GridUnitType type)
        {
            Value = value;
            GridUnitType = type;
        }

        public double Value { get; }

        public GridUnitType GridUnitType { get; }
    }
}

namespace System.Windows.Controls
{
    public enum Orientation { Horizontal, Vertical }
}
