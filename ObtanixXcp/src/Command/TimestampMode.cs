/*
 * Packs timestamp size, a fixed flag and unit into one mode byte.
 */
namespace Obtanix.Xcp.Command {
    using System;
    
    
    /// <summary>
    /// bit0..2: size, bit3: fixed, bit4..7: unit
    /// </summary>
    [Flags]
    public enum TimestampMode : byte {
        
        Size0 = 0X01,
        
        Size1 = 0X02,
        
        Size2 = 0X04,
        
        TimestampFixed = 0X08,
        
        /// <summary>
        /// Unit fields combine as a number: Unit0|Unit2 is 0x50, and 0x50 &gt;&gt; 4 gives unit 5.
        /// </summary>
        Unit0 = 0X10,
        
        Unit1 = 0X20,
        
        Unit2 = 0X40,
        
        Unit3 = 0X80,
    }
}
