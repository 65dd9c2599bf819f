using System;

namespace Obtanix.Servlink.Serial
{
    /// <summary>
    /// The baud rate of a serial network: one rate, or the first of them at which the device
    /// answers. A rate's value is its number of bits per second.
    /// </summary>
    [Serializable]
    public enum BaudRateMode
    {
        AutoDetection = 0,
        Baud_115200 = 115200,
        Baud_57600 = 57600,
        Baud_38400 = 38400,
        Baud_19200 = 19200,
        Baud_9600 = 9600,
    }
}
