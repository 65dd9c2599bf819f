// Part of the stand-in for WPF's PresentationCore (see Color.cs): not product code. The metadata
// class that the ToolKit's view models give their dependency properties (WindowsBase, which Mono
// has, holds the rest of the property system).
namespace System.Windows
{
    /// <summary>
    /// Property metadata of a user interface element: a default value and an optional change
    /// callback, kept by the base class.
    /// </summary>
    public class UIPropertyMetadata : PropertyMetadata
    {
        public UIPropertyMetadata()
        {
        }

        public UIPropertyMetadata(PropertyChangedCallback propertyChangedCallback)
            : base(propertyChangedCallback)
        {
        }

        public UIPropertyMetadata(object defaultValue)
            : base(defaultValue)
        {
        }

        public UIPropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback)
            : base(defaultValue, propertyChangedCallback)
        {
        }
    }
}
