// Stand-in part of WPF's PresentationCore (see Color.cs): the visibility the X-Y chart's Windows Forms
// host keeps for its legend, so that the chart's type loads where Mono runs the tests. Not product code.
namespace System.Windows
{
    public enum Visibility { Visible, Hidden, Collapsed }
}
