namespace Obtanix.ToolKit.SidBuilder.Specification.Legacy
{
    /// <summary>
    /// This is the authoritative list of Data Type names and values.  MBEDIT i/o sid files use these names when
    /// processing.  Do not change the names unless MBEDIT i/o sid files is updated with the new name(s).
    /// Maintained for legacy document conversion processing.
    /// </summary>
    public enum ValueType
    {
        /// <summary>
        /// Legacy sid files refer to these names, so renaming a member breaks legacy conversion;
        /// the BitVector values give widths in bits.
        /// </summary>
        None,
        Real,
        Integer,
        Enumeration,
        String,
        BitVector8,
        BitVector16,
        BitVector32
    }
}
