/*
 * Fetches settings pages by Guid, either one at a time or as a PageCollection for an array.
 */
using System;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Settings
{
    public interface ISettingsPagesService
    {
        PageCollection GetSettingsPages(Guid[] pageGuids);
        Page GetSettingsPage(Guid pageGuid);
    }
}
