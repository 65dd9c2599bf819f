namespace Obtanix.Automation
{
    /// <summary>
    /// Supported RS232/485 baud rates
    /// </summary>
    public enum SerialBaudRate
    {
        /// <summary>
        /// Auto detect baud rate
        /// </summary>
        AutoDetection = 0,

        /// <summary>
        /// Force 115200 baud
        /// </summary>
        Baud_115200 = 115200,

        /// <summary>
        /// Force 57600 baud
        /// </summary>
        Baud_57600 = 57600,

        /// <summary>
        /// Force 38400 baud
        /// </summary>
        Baud_38400 = 38400,

        /// <summary>
        /// Force 19200 baud
        /// </summary>
        Baud_19200 = 19200,

        /// <summary>
        /// Force 9600 baud
        /// </summary>
        Baud_9600 = 9600,
    }
}
