/*
 * Declares one shared RoutedCommand per menu action. Because the fields are static and readonly,
 * every menu item and command binding that names a field refers to the same instance, and WPF
 * pairs an item with its handler by that identity.
 */
namespace Obtanix.ToolKit.Menus
{
    using System.Windows.Input;

    /// <summary>
    /// The commands of the menu items whose work the menus' view models do (the main window binds
    /// each to its view model's method); the program's own commands are ToolKitCommands.
    /// </summary>
    public static class MenuCommands
    {
        /// <summary>
        /// Each command is created with no name, owner type or input gestures, so none has a
        /// keyboard shortcut of its own. Executing one does nothing unless a CommandBinding for the
        /// same instance is found along the target element's route.
        /// </summary>
        public static readonly RoutedCommand OpenRecentTool = new RoutedCommand();

        public static readonly RoutedCommand ShowTrendWindow = new RoutedCommand();

        public static readonly RoutedCommand ConfigureConnection = new RoutedCommand();

        public static readonly RoutedCommand CreateSettingsFromSid = new RoutedCommand();

        public static readonly RoutedCommand LoadSettingsIntoDevice = new RoutedCommand();

        public static readonly RoutedCommand CompareSettingsFiles = new RoutedCommand();

        public static readonly RoutedCommand ReassociateSettingsFile = new RoutedCommand();

        public static readonly RoutedCommand ShowSidBuilder = new RoutedCommand();

        public static readonly RoutedCommand CreateToolSpecification = new RoutedCommand();

        public static readonly RoutedCommand EditSidFolders = new RoutedCommand();

        public static readonly RoutedCommand SelectLanguage = new RoutedCommand();

        public static readonly RoutedCommand ShowToolHelp = new RoutedCommand();

        public static readonly RoutedCommand ShowDiagnosticsLog = new RoutedCommand();

        public static readonly RoutedCommand AuthorizeLicense = new RoutedCommand();

        public static readonly RoutedCommand ShowAbout = new RoutedCommand();

        public static readonly RoutedCommand GoToHistoryItem = new RoutedCommand();
    }
}
