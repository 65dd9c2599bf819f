/*
 * Adds a minimum table width and read-only switching to the NumberFormat from IFormatable.
 */
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Settings
{
    public interface ILookupTableControl : IFormatable
    {   
        int GetMinimumTableWidth();
        bool ReadOnly { get; set; }
    }
}
