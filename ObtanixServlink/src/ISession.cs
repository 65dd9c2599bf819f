namespace Obtanix.Servlink
{
    /// <summary>
    /// A session with a Servlink device: what the device tells of itself when it connects, and
    /// the connection its requests go over.
    /// </summary>
    public interface ISession : Obtanix.DataAccess.ISession
    {
        /// <summary>
        /// The device holds its SID file (GetSidFromDevice reads it).
        /// </summary>
        bool IsSidAvailable { get; }

        /// <summary>
        /// The device lists its variables (ServlinkSidDocument.CreateSidFromSymbolTable).
        /// </summary>
        bool IsSymbolTableSupported { get; }

        /// <summary>
        /// The device keeps its values least significant byte first.
        /// </summary>
        bool IsLittleEndian { get; }

        /// <summary>
        /// Names the hardware the application runs on, as firmware files name it.
        /// </summary>
        string PlatformId { get; }

        /// <summary>
        /// Null while the session is not connected.
        /// </summary>
        Connection Connection { get; }
    }
}
