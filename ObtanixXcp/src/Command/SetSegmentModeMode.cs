/*
 * Single-flag byte enum for segment mode; Freeze is bit 0.
 */
namespace Obtanix.Xcp.Command {
    using System;
    
    
    [Flags]
    public enum SetSegmentModeMode : byte {
        
        Freeze = 0X01,
    }
}
