/*
 * Byte-wide flag sets for XCP request and reply bytes, decoded by casting a raw byte straight to
 * the enum, as Connect does with reply bytes 0 and 1 and GetCommModeInfo with its second byte. The
 * cast keeps every bit of the byte, named or not, and callers then test single bits with HasFlag,
 * as ConnectOperation does for Pgm, Optional and MasterBlockMode.
 */
namespace Obtanix.Xcp.Command {
    using System;


    /// <summary>
    /// The bit fields of XCP requests and replies (see BitMaskParametersHelper); bits not declared
    /// here stay zero.
    /// </summary>
    [Flags]
    public enum Resource : byte {
        CalPag = 0X01,
        Daq = 0X04,
        Stim = 0X08,
        /// <summary>
        /// ConnectOperation.SupportsProgramming is true only when this bit is set in the CONNECT
        /// reply.
        /// </summary>
        Pgm = 0X10,
    }

    /// <summary>
    /// A set bit means the resource is protected until it is unlocked with seed and key.
    /// </summary>
    [Flags]
    public enum CurrentResourceProtection : byte {
        CalPag = 0X01,
        Daq = 0X04,
        Stim = 0X08,
        Pgm = 0X10,
    }

    /// <summary>
    /// ByteOrder clear means Intel (little-endian) order; Optional means GET_COMM_MODE_INFO is
    /// answered.
    /// </summary>
    [Flags]
    public enum CommModeBasic : byte {
        /// <summary>
        /// Connect.IsLittleEndian tests this bit, and it decides how MAX_DTO is put together: reply
        /// bytes 3 and 4 of 0x08 and 0x00 give 8 when the bit is clear and 2048 when it is set.
        /// </summary>
        ByteOrder = 0X01,
        /// <summary>
        /// The two granularity bits are read together as one two-bit value, (value &amp; 0x06)
        /// &gt;&gt; 1, from 0 to 3.
        /// </summary>
        AddressGranularity0 = 0X02,
        AddressGranularity1 = 0X04,
        SlaveBlockMode = 0X40,
        /// <summary>
        /// When set, ConnectOperation follows CONNECT with GET_COMM_MODE_INFO; when clear, the
        /// connection keeps a block size of 1.
        /// </summary>
        Optional = 0X80,
    }

    [Flags]
    public enum CommModeOptional : byte {
        /// <summary>
        /// This bit alone decides whether ConnectOperation takes the block size and separation time
        /// from the GET_COMM_MODE_INFO reply.
        /// </summary>
        MasterBlockMode = 0X01,
        InterleavedMode = 0X02,
    }

    [Flags]
    public enum CommModePgm : byte {
        MasterBlockMode = 0X01,
        InterleavedMode = 0X02,
        SlaveBlockMode = 0X40,
    }

    [Flags]
    public enum CurrentSessionStatus : byte {
        StoreCalReq = 0X01,
        StoreDaqReq = 0X04,
        ClearDaqReq = 0X08,
        DaqRunning = 0X40,
        Resume = 0X80,
    }

    [Flags]
    public enum DaqKeyByte : byte {
        OptimisationType0 = 0X01,
        OptimisationType1 = 0X02,
        OptimisationType2 = 0X04,
        OptimisationType3 = 0X08,
        AddressExtensionOdt = 0X10,
        AddressExtensionDaq = 0X20,
        IdentificationFieldType0 = 0X40,
        IdentificationFieldType1 = 0X80,
    }

    [Flags]
    public enum DaqProperties : byte {
        DaqConfigType = 0X01,
        PrescalerSupported = 0X02,
        ResumeSupported = 0X04,
        BitStimSupported = 0X08,
        TimestampSupported = 0X10,
        PidOffSupported = 0X20,
        OverloadMsb = 0X40,
        OverloadEvent = 0X80,
    }

    [Flags]
    public enum GetDaqListCurrentMode : byte {
        Selected = 0X01,
        Direction = 0X02,
        Timestamp = 0X10,
        PidOff = 0X20,
        Running = 0X40,
        Resume = 0X80,
    }

    [Flags]
    public enum DaqListProperties : byte {
        Predefined = 0X01,
        EventFixed = 0X02,
        Daq = 0X04,
        Stim = 0X08,
    }

    [Flags]
    public enum DaqEventProperties : byte {
        Daq = 0X04,
        Stim = 0X08,
        ConsistencyDaq = 0X40,
        ConsistencyEvent = 0X80,
    }

    [Flags]
    public enum PagProperties : byte {
        FreezeSupported = 0X01,
    }

    [Flags]
    public enum GetSegmentCurrentMode : byte {
        Freeze = 0X01,
    }

    [Flags]
    public enum PageProperties : byte {
        EcuAccessWithoutXcp = 0X01,
        EcuAccessWithXcp = 0X02,
        XcpReadAccessWithoutEcu = 0X04,
        XcpReadAccessWithEcu = 0X08,
        XcpWriteAccessWithoutEcu = 0X10,
        XcpWriteAccessWithEcu = 0X20,
    }

    [Flags]
    public enum PgmProperties : byte {
        AbsoluteMode = 0X01,
        FunctionalMode = 0X02,
        CompressionSupported = 0X04,
        CompressionRequired = 0X08,
        EncryptionSupported = 0X10,
        EncryptionRequired = 0X20,
        NonSeqPgmSupported = 0X40,
        NonSeqPgmRequired = 0X80,
    }
}
