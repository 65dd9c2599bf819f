/*
 * Two export layouts; Hierarchical is the zero value and so the default.
 */
namespace Obtanix.ToolKit.Settings
{
    public enum ExportFormat
    {
        Hierarchical,
        Tabular,
    }
}
