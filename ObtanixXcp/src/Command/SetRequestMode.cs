/*
 * Byte flags for request mode; bit 1 has no named member.
 */
namespace Obtanix.Xcp.Command {
    using System;
    
    
    [Flags]
    public enum SetRequestMode : byte {
        
        StoreCalReq = 0X01,
        
        StoreDaqReq = 0X04,
        
        ClearDaqReq = 0X08,
    }
}
