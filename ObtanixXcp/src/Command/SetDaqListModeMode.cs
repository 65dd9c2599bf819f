/*
 * Byte flags for DAQ list mode; only bits 1, 4 and 5 are named.
 */
namespace Obtanix.Xcp.Command {
    using System;
    
    
    [Flags]
    public enum SetDaqListModeMode : byte {
        
        Direction = 0X02,
        
        Timestamp = 0X10,
        
        PidOff = 0X20,
    }
}
