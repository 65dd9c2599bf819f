/*
 * Lets a container add, remove or allow a shared Control, shallow-copy a control into a Node, and
 * give a display name.
 */
using System;
using Obtanix.ToolKit.ToolGraph;
using System.Windows.Forms;

namespace Obtanix.ToolKit.Tool
{
    public interface IContainerControlDescriptor
    {
        void AddShare(
            Control control);

        void RemoveShare(
            Control control);

        bool AllowShare(
            Control control);

        Node ShallowCopy(
            Control control);

        String DisplayName { get; }
    }
}
