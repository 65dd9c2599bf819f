namespace Obtanix.Xcp
{
    /// <summary>
    /// Error codes of XCP error packets (0xFE). None stands for the code 0, which is no error but
    /// the answer to SYNCH: only SYNCH claims it, so it is dropped while any other command waits.
    /// </summary>
    public enum ErrorCode : byte
    {
        None = 0x00,
        ErrCmdSynch = 0x00,
        ErrCmdBusy = 0x10,
        ErrDaqActive = 0x11,
        ErrPgmActive = 0x12,
        ErrCmdUnknown = 0x20,
        ErrCmdSyntax = 0x21,
        ErrOutOfRange = 0x22,
        ErrWriteProtected = 0x23,
        ErrAccessDenied = 0x24,
        ErrAccessLocked = 0x25,
        ErrPageNotValid = 0x26,
        ErrModeNotValid = 0x27,
        ErrSegmentNotValid = 0x28,
        ErrSequence = 0x29,
        ErrDaqConfig = 0x2A,
        ErrMemoryOverflow = 0x30,
        ErrGeneric = 0x31,
        ErrVerify = 0x32,
    }
}
