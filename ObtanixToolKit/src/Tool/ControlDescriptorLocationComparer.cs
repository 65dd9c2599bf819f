using System.Collections.Generic;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Orders control descriptors as they are read on a page: top to bottom, and left to right
    /// within the same top edge.
    /// </summary>
    public class ControlDescriptorLocationComparer : IComparer<IControlDescriptor>
    {
        public int Compare(IControlDescriptor x, IControlDescriptor y)
        {
            int result = x.Location.Y.CompareTo(y.Location.Y);
            return result != 0 ? result : x.Location.X.CompareTo(y.Location.X);
        }
    }
}
