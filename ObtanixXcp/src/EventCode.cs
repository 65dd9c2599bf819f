namespace Obtanix.Xcp
{
    /// <summary>
    /// Event codes of XCP event packets (0xFD).
    /// </summary>
    public enum EventCode : byte
    {
        ResumeMode = 0x00,
        ClearDaq = 0x01,
        StoreDaq = 0x02,
        StoreCal = 0x03,
        CmdPending = 0x05,
        DaqOverload = 0x06,
        SessionTerminated = 0x07,
        TimeSync = 0x08,
        StimTimeout = 0x09,
        Sleep = 0x0A,
        WakeUp = 0x0B,
        User = 0xFE,
        Transport = 0xFF,
    }
}
