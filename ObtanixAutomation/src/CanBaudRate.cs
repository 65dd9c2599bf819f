namespace Obtanix.Automation
{
    /// <summary>
    /// Supported CAN baud rates
    /// </summary>
    public enum CanBaudRate
    {
        /// <summary>
        /// Auto detect baud rate
        /// </summary>
        AutoDetection = 0,

        /// <summary>
        /// Force 125KBit
        /// </summary>
        Baud_125KBit = 1,

        /// <summary>
        /// Force 250KBit
        /// </summary>
        Baud_250KBit = 2,

        /// <summary>
        /// Force 500KBit
        /// </summary>
        Baud_500KBit = 3,

        /// <summary>
        /// Force 1MBit
        /// </summary>
        Baud_1000KBit = 4
    }
}
