/*
 * Generic handler whose only argument is the sender, typed as T.
 */
namespace Obtanix.ToolKit.Tool
{
    public delegate void PropertyChangedHandler<T>(
        T sender);
}
