/*
 * Anything that has a readable and settable NumberFormat implements this.
 */
namespace Obtanix.ToolKit.Tool
{
    public interface IFormatable
    {
        NumberFormat NumberFormat { get; set; }
    }
}
