using System;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// The pages of the view being shown, and the way to show one of them; PageChanged tells which
    /// page is shown now.
    /// </summary>
    public interface IPagesService
    {
        PageCollection PageCollection { get; }

        void GoToPage(Page page);

        event Action<Page> PageChanged;
    }
}
