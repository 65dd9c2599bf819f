//------------------------------------------------------------------------------
// Strongly typed access to Resources.resx, in the shape the resource generator writes.
// Add a property here for each entry added to Resources.resx.
//------------------------------------------------------------------------------

namespace Obtanix.ToolKit.Properties
{
    using System.Drawing;
    using System.Globalization;
    using System.Resources;

    internal class Resources
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new ResourceManager("Obtanix.ToolKit.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static Bitmap Array1D { get { return (Bitmap)ResourceManager.GetObject("Array1D", resourceCulture); } }
        internal static Bitmap ArrowDown { get { return (Bitmap)ResourceManager.GetObject("ArrowDown", resourceCulture); } }
        internal static Bitmap ArrowUp { get { return (Bitmap)ResourceManager.GetObject("ArrowUp", resourceCulture); } }
        internal static Bitmap Bell { get { return (Bitmap)ResourceManager.GetObject("Bell", resourceCulture); } }
        internal static Bitmap BitVector { get { return (Bitmap)ResourceManager.GetObject("BitVector", resourceCulture); } }
        internal static Bitmap Blank { get { return (Bitmap)ResourceManager.GetObject("Blank", resourceCulture); } }
        internal static Bitmap BlueSquare { get { return (Bitmap)ResourceManager.GetObject("BlueSquare", resourceCulture); } }
        internal static Bitmap Boolean { get { return (Bitmap)ResourceManager.GetObject("Boolean", resourceCulture); } }
        internal static Bitmap ClosedFolder { get { return (Bitmap)ResourceManager.GetObject("ClosedFolder", resourceCulture); } }
        internal static Bitmap DateTime { get { return (Bitmap)ResourceManager.GetObject("DateTime", resourceCulture); } }
        internal static Bitmap Enum { get { return (Bitmap)ResourceManager.GetObject("Enum", resourceCulture); } }
        internal static Bitmap Function { get { return (Bitmap)ResourceManager.GetObject("Function", resourceCulture); } }
        internal static Bitmap LogicMgr { get { return (Bitmap)ResourceManager.GetObject("LogicMgr", resourceCulture); } }
        internal static Bitmap Number { get { return (Bitmap)ResourceManager.GetObject("Number", resourceCulture); } }
        internal static Bitmap Open { get { return (Bitmap)ResourceManager.GetObject("Open", resourceCulture); } }
        internal static Bitmap OpenFolder { get { return (Bitmap)ResourceManager.GetObject("OpenFolder", resourceCulture); } }
        internal static Bitmap Save { get { return (Bitmap)ResourceManager.GetObject("Save", resourceCulture); } }
        internal static Bitmap SelectionDown { get { return (Bitmap)ResourceManager.GetObject("SelectionDown", resourceCulture); } }
        internal static Bitmap SelectionUp { get { return (Bitmap)ResourceManager.GetObject("SelectionUp", resourceCulture); } }
        internal static Icon SidBuilderIcon { get { return (Icon)ResourceManager.GetObject("SidBuilderIcon", resourceCulture); } }
        internal static Bitmap SidBuilder_48x48 { get { return (Bitmap)ResourceManager.GetObject("SidBuilder_48x48", resourceCulture); } }
        internal static Bitmap String { get { return (Bitmap)ResourceManager.GetObject("String", resourceCulture); } }
        internal static Bitmap Structure { get { return (Bitmap)ResourceManager.GetObject("Structure", resourceCulture); } }
        internal static Bitmap Table2D { get { return (Bitmap)ResourceManager.GetObject("Table2D", resourceCulture); } }
        internal static Bitmap Table2D_48x48 { get { return (Bitmap)ResourceManager.GetObject("Table2D_48x48", resourceCulture); } }
        internal static Bitmap Table3D { get { return (Bitmap)ResourceManager.GetObject("Table3D", resourceCulture); } }
        internal static Bitmap TimeSpan { get { return (Bitmap)ResourceManager.GetObject("TimeSpan", resourceCulture); } }
        internal static Bitmap Timer { get { return (Bitmap)ResourceManager.GetObject("Timer", resourceCulture); } }
        internal static Bitmap Error { get { return (Bitmap)ResourceManager.GetObject("Error", resourceCulture); } }
        internal static Bitmap Lock { get { return (Bitmap)ResourceManager.GetObject("Lock", resourceCulture); } }
        internal static Bitmap ErrorCheckBox { get { return (Bitmap)ResourceManager.GetObject("ErrorCheckBox", resourceCulture); } }
        internal static Bitmap LockCheckBox { get { return (Bitmap)ResourceManager.GetObject("LockCheckBox", resourceCulture); } }
        internal static Bitmap Warning { get { return (Bitmap)ResourceManager.GetObject("Warning", resourceCulture); } }
        internal static Bitmap Disabled { get { return (Bitmap)ResourceManager.GetObject("Disabled", resourceCulture); } }
        internal static Bitmap Disconnect { get { return (Bitmap)ResourceManager.GetObject("Disconnect", resourceCulture); } }
        internal static Bitmap Connect { get { return (Bitmap)ResourceManager.GetObject("Connect", resourceCulture); } }
        internal static Bitmap SaveValues { get { return (Bitmap)ResourceManager.GetObject("SaveValues", resourceCulture); } }
        internal static Bitmap OpenLock { get { return (Bitmap)ResourceManager.GetObject("OpenLock", resourceCulture); } }
        internal static Bitmap Sharing { get { return (Bitmap)ResourceManager.GetObject("Sharing", resourceCulture); } }
        internal static Icon SharingIcon { get { return (Icon)ResourceManager.GetObject("SharingIcon", resourceCulture); } }
        internal static Bitmap plus { get { return (Bitmap)ResourceManager.GetObject("plus", resourceCulture); } }
        internal static Bitmap minus { get { return (Bitmap)ResourceManager.GetObject("minus", resourceCulture); } }
        internal static Bitmap DocumentExchange_48x48 { get { return (Bitmap)ResourceManager.GetObject("DocumentExchange_48x48", resourceCulture); } }
        internal static Bitmap LoadApplication_48x48 { get { return (Bitmap)ResourceManager.GetObject("LoadApplication_48x48", resourceCulture); } }
        internal static Bitmap ReadFromDevice_48x48 { get { return (Bitmap)ResourceManager.GetObject("ReadFromDevice_48x48", resourceCulture); } }
        internal static Bitmap HelpContents { get { return (Bitmap)ResourceManager.GetObject("HelpContents", resourceCulture); } }
        internal static Bitmap Search { get { return (Bitmap)ResourceManager.GetObject("Search", resourceCulture); } }
        internal static Icon ToolkitDocIcon { get { return (Icon)ResourceManager.GetObject("ToolkitDocIcon", resourceCulture); } }
        internal static Icon ToolKitIcon { get { return (Icon)ResourceManager.GetObject("ToolKitIcon", resourceCulture); } }
        internal static Bitmap BringToFront { get { return (Bitmap)ResourceManager.GetObject("BringToFront", resourceCulture); } }
        internal static Bitmap SendToBack { get { return (Bitmap)ResourceManager.GetObject("SendToBack", resourceCulture); } }
        internal static Bitmap DocumentOk { get { return (Bitmap)ResourceManager.GetObject("DocumentOk", resourceCulture); } }
        internal static Bitmap DocumentError { get { return (Bitmap)ResourceManager.GetObject("DocumentError", resourceCulture); } }
        internal static Icon ToolboxIcon { get { return (Icon)ResourceManager.GetObject("ToolboxIcon", resourceCulture); } }
        internal static Bitmap NavigateLeft { get { return (Bitmap)ResourceManager.GetObject("NavigateLeft", resourceCulture); } }
        internal static Bitmap NavigateRight { get { return (Bitmap)ResourceManager.GetObject("NavigateRight", resourceCulture); } }
        internal static Icon PropertiesIcon { get { return (Icon)ResourceManager.GetObject("PropertiesIcon", resourceCulture); } }
    }
}
