namespace Obtanix.Can
{
    /// <summary>
    /// The bit rate of a CAN network, in bits per second; with AutoDetection the channel finds the
    /// rate the bus runs at.
    /// </summary>
    public enum BaudRateMode
    {
        AutoDetection = 0,
        Baud_125KBit = 125000,
        Baud_250KBit = 250000,
        Baud_500KBit = 500000,
        Baud_1000KBit = 1000000,
    }
}
