/*
 * Shared WPF routed commands, grouped by area. Views and menus bind to them by static reference,
 * and the code that runs for each command is supplied by CommandBindings elsewhere.
 */
namespace Obtanix.ToolKit.WpfUtility.Commands
{
    using System.Windows;
    using System.Windows.Input;

    /// <summary>
    /// Every member is static. The public constructor does nothing, and instances carry no state.
    /// </summary>
    public class ToolKitCommands
    {
        #region Dynamic Commands

        /// <summary>
        /// Each command is created with no name, owner type or input gestures. Each is a distinct
        /// object, so bindings tell commands apart by reference.
        /// </summary>
        public static RoutedCommand OpenTool = new RoutedCommand();

        public static RoutedCommand CloseTool = new RoutedCommand();

        public static RoutedCommand CreateSealedTool = new RoutedCommand();

        public static RoutedCommand Exit = new RoutedCommand();

        public static RoutedCommand LoadApplication = new RoutedCommand();

        public static RoutedCommand ShowDesignToolsWindow = new RoutedCommand();

        #endregion

        #region Log Commands

        /// <summary>
        /// Separate from the settings group, which has its own save command.
        /// </summary>
        public static RoutedCommand SaveValues = new RoutedCommand();

        #endregion

        #region Settings Commands

        public static RoutedCommand OpenSettings = new RoutedCommand();

        public static RoutedCommand OpenSettingsFile = new RoutedCommand();

        public static RoutedCommand SaveSettingsFromDevice = new RoutedCommand();

        #endregion

        #region Comm Commands

        public static RoutedCommand Disconnect = new RoutedCommand();

        public static RoutedCommand Connect = new RoutedCommand();

        #endregion

        #region Paged Control Commands
        /// <summary>
        /// Navigation, insertion, deletion and z-order commands for paged views.
        /// </summary>
        public static RoutedCommand NextPage = new RoutedCommand();
        public static RoutedCommand PreviousPage = new RoutedCommand();
        public static RoutedCommand InsertPageBefore = new RoutedCommand();
        public static RoutedCommand InsertPageAfter = new RoutedCommand();
        public static RoutedCommand PageNavigateBackward = new RoutedCommand();
        public static RoutedCommand PageNavigateForward = new RoutedCommand();
        public static RoutedCommand DeletePage = new RoutedCommand();
        public static RoutedCommand BringToFront = new RoutedCommand();
        public static RoutedCommand SendToBack = new RoutedCommand();
        public static RoutedCommand ShowAllHistory = new RoutedCommand();
        #endregion

        /// <summary>
        /// Empty.
        /// </summary>
        public ToolKitCommands()
        {
            
        }
    }
}
