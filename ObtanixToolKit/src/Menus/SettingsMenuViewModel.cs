using System.ComponentModel.Design;
using System.Windows;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKit.WpfUtility;

namespace Obtanix.ToolKit.Menus
{
    /// <summary>
    /// The Settings menu: the settings files to create from a SID, compare and reassociate
    /// (through the settings service), a file to load into a device (through the settings action
    /// service), and the recent settings files. Opening a file and saving one from a device are the
    /// main window's commands.
    /// </summary>
    public class SettingsMenuViewModel
    {
        private readonly Window _owner;
        private readonly IServiceContainer _serviceContainer;

        public SettingsMenuViewModel(Window owner, IUserInteraction userInteraction, IServiceContainer serviceContainer)
        {
            _owner = owner;
            _serviceContainer = serviceContainer;
            var properties = (ApplicationProperties)serviceContainer.GetService(typeof(ApplicationProperties));
            SettingsMruMenuViewModel = new MruMenuViewModel(properties.SettingsMRUList, properties.SettingsMruCount ?? 0);
        }

        public MruMenuViewModel SettingsMruMenuViewModel { get; private set; }

        public void CreateNewFromSid()
        {
            SettingsManagerService.CreateNewFromSID(new WindowWrapper(_owner), _owner);
        }

        public void CompareSettingsFiles()
        {
            SettingsManagerService.CompareSettingsFiles(new WindowWrapper(_owner));
        }

        public void ReassociateSettingsFile()
        {
            SettingsManagerService.ReassociateSettingsFile(new WindowWrapper(_owner), _owner);
        }

        public void LoadSettingsIntoDevice()
        {
            var settingsActions = (ISettingsActionService)_serviceContainer.GetService(typeof(ISettingsActionService));
            settingsActions.RunSettingsLoadAction("Loading Settings", "Load Settings File into Device", Properties.Resources.DocumentExchange_48x48);
        }

        private SettingsManagerService SettingsManagerService
        {
            get { return (SettingsManagerService)_serviceContainer.GetService(typeof(SettingsManagerService)); }
        }
    }
}
