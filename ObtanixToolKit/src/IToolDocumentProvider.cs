using System;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// The tool open in the program, and notice when one is opened (with the tool or sealed tool
    /// opened) or closed.
    /// </summary>
    public interface IToolDocumentProvider
    {
        ToolDocument ToolDocument { get; }

        event Action<object> ToolDocumentOpened;

        event Action ToolDocumentClosed;
    }
}
