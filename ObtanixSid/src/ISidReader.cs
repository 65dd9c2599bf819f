namespace Obtanix.Sid
{
    /// <summary>
    /// Reads SID files from where they are kept (a device, a file store) for a SID document
    /// provider that can take them in.
    /// </summary>
    public interface ISidReader
    {
    }
}
