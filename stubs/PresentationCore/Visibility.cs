// Part of the stand-in for WPF's PresentationCore (see Color.cs): not product code. The visibility
// that the X-Y chart's view model keeps in a field, so that the chart's types load on Mono.
namespace System.Windows
{
    public enum Visibility
    {
        Visible,
        Hidden,
        Collapsed
    }
}
