using System.Windows.Forms;

namespace Obtanix.ToolKit.Settings
{
    /// <summary>
    /// Gives the window that dialogs opened from a settings row are owned by.
    /// </summary>
    public interface IWin32WindowService
    {
        IWin32Window GetParentWindow();
    }
}
