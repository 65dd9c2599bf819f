/*
 * Byte-sized bit flags for calibration page mode, combinable by bitwise OR.
 */
namespace Obtanix.Xcp.Command {
    using System;
    
    
    [Flags]
    public enum SetCalPageMode : byte {
        
        Ecu = 0X01,
        
        Xcp = 0X02,
        
        All = 0X80,
    }
}
