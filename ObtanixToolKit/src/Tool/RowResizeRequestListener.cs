/*
 * Parameterless callback taken by the add and remove listener methods of IParameterGroupRow.
 */
namespace Obtanix.ToolKit.Tool
{
    public delegate void RowResizeRequestListener();
}
