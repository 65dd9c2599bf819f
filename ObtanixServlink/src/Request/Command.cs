namespace Obtanix.Servlink.Request
{
    /// <summary>
    /// The Servlink requests. The same messages go over TCP and over a serial line, each in one
    /// frame:
    ///     0xA5, payload length (2 bytes), payload, checksum (1 byte: the payload bytes summed)
    /// A request's payload is its sequence number (1 byte), the command and the arguments; the
    /// reply repeats sequence and command, then gives a <see cref="ReplyStatus"/> and the results.
    /// Numbers are big-endian; a text is its length (1 byte) and its UTF-8 bytes. Values are the
    /// device's memory bytes as they stand, in the device's byte order.
    /// </summary>
    public enum Command : byte
    {
        /// <summary>
        /// No arguments. Results: application identifier (text), platform identifier (text),
        /// flags (1 byte, <see cref="DeviceFlags"/>).
        /// </summary>
        Identify = 0x01,

        /// <summary>
        /// Handle (4), offset (2) and byte count (2). Results: the bytes at the handle's address
        /// plus the offset.
        /// </summary>
        Read = 0x02,

        /// <summary>
        /// Handle (4), offset (2), then the bytes to write there. ReadOnly for a handle that
        /// gives no write access.
        /// </summary>
        Write = 0x03,

        /// <summary>
        /// Security level (1) and authorization code (4). Result: the level granted (1); Denied
        /// when the code is not that of the level's password. Level 0 logs out.
        /// </summary>
        LogIn = 0x04,

        /// <summary>
        /// Group count (1), then the non-volatile group identifiers (4 each; none for all):
        /// the device keeps its values in non-volatile memory.
        /// </summary>
        SaveValues = 0x05,

        /// <summary>
        /// Index of the first entry (2). Results: the number of entries (2), the entries that
        /// follow in this reply (1), then each as name (text), address (4), Servlink type code (1),
        /// byte count (2) and access (1: 1 monitor, 2 tuneable).
        /// </summary>
        ReadSymbols = 0x06,

        /// <summary>
        /// Offset (4). Results: the size of the SID file the device holds (4), then its bytes
        /// from the offset on.
        /// </summary>
        ReadSid = 0x07,

        /// <summary>
        /// No arguments: the device stops its application for programming. Result: the seed
        /// naming the password asked for (none when no log-in is needed).
        /// </summary>
        ProgramRequest = 0x10,

        /// <summary>
        /// Authorization code of the programming password (4); Denied when wrong.
        /// </summary>
        ProgramLogIn = 0x11,

        /// <summary>
        /// First and last address (4 each) of the memory to erase.
        /// </summary>
        Erase = 0x12,

        /// <summary>
        /// Address (4), then the bytes to program there.
        /// </summary>
        Program = 0x13,

        /// <summary>
        /// No arguments: programming ends and the device starts the new application.
        /// </summary>
        ProgramEnd = 0x14,
    }

    public enum ReplyStatus : byte
    {
        Ok = 0,
        UnknownCommand = 1,
        BadRequest = 2,
        OutOfRange = 3,
        ReadOnly = 4,
        Denied = 5,
        NotSupported = 6,
    }

    [System.Flags]
    public enum DeviceFlags : byte
    {
        None = 0,
        LittleEndian = 0x01,
        SymbolTable = 0x02,
        Sid = 0x04,
    }
}
