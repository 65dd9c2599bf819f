/*
 * Exposes the list of SwitchablePanel objects through a single get-only property.
 */
using System.Collections.Generic;
using Obtanix.ToolKit.Tool.SwitchablePanel;

namespace Obtanix.ToolKit.Tool.SwitchablePanel
{
    public interface ISwitchablePanelService
    {
        List<SwitchablePanel> Panels { get; }
    }
}
