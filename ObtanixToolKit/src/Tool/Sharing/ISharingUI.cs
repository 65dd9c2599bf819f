using System.Collections.Generic;

namespace Obtanix.ToolKit.Tool.Sharing
{
    /// <summary>
    /// Defines the interface for specifying which objects to highlight
    /// within the interface as well as setting adding objects to the sharing
    /// process.
    /// </summary>
    public interface ISharingUI
    {
        /// <summary>
        /// Adds a child node corresponding to a control.
        /// </summary>
        /// <param name="data">The control to add.</param>
        void Add(
            object data, 
            string dataName,
            object parent, 
            string parentName,
            bool selectable,
            bool selected);

        /// <summary>
        /// Gets the children referenced by a parent in the sharing process.
        /// </summary>
        /// <param name="data">The corresponding data to a sharing parent.</param>
        IDictionary<IContainerControlDescriptor, bool> GetChildren(
            object data);

        /// <summary>
        /// Returns the top-level items, each flagged with whether it is selected.
        /// </summary>
        IDictionary<object, bool> GetRootChildren();
    }
}
