using System.Collections.ObjectModel;
using Obtanix.ToolKit.Tool.ListView;

namespace Obtanix.ToolKit.Tool.EventStatusControl
{
    /// <summary>
    /// The columns of an event status list, in their order.
    /// </summary>
    public class ViewColumnCollection : Collection<ViewColumn>
    {
    }
}
