namespace Obtanix.Sid
{
    /// <summary>
    /// How the device saves values to non-volatile memory, from the SID's NonVolatileProtocol
    /// element. None, the default, stands for a SID that names no protocol.
    /// </summary>
    public enum NonVolatileProtocolType
    {
        None,
        NonVolatileGroup,
        LegacyNonVolatileGroup1,
        LegacyNonVolatileGroup2,
        LegacyNonVolatileGroup3,
        Modbus,
        DeviceBlock,
        DeviceBlockProtected,
        HostBlock,
        LegacyNonVolatile1_ExposureTimeGroupNumber,
        LegacyNonVolatile2_WriteOK,
        LegacyNonVolatile3_ParameterBlockSaveRequest,
    }
}
