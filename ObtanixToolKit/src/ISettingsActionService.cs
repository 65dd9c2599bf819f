using System.Drawing;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// Runs the wizards that save a device's settings to a file and load a file into a device,
    /// with the main window's network suspended meanwhile.
    /// </summary>
    public interface ISettingsActionService
    {
        void RunSettingsSaveAction(string statusText, string procedureTitle, Image procedureImage);

        void RunSettingsLoadAction(string statusText, string procedureTitle, Image procedureImage);
    }
}
