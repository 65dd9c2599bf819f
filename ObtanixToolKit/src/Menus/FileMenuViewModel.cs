namespace Obtanix.ToolKit.Menus
{
    /// <summary>
    /// The File menu: the tool commands are the main window's; this holds the recent tools.
    /// </summary>
    public class FileMenuViewModel
    {
        public FileMenuViewModel(App app)
        {
            var properties = (ApplicationProperties)app.GetService(typeof(ApplicationProperties));
            ToolMruMenuViewModel = new MruMenuViewModel(properties.ToolMRUList, properties.ToolMruCount ?? 0);
        }

        public MruMenuViewModel ToolMruMenuViewModel { get; private set; }
    }
}
