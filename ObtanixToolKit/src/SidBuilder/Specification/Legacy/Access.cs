namespace Obtanix.ToolKit.SidBuilder.Specification.Legacy
{
    /// <summary>
    /// This is the authoritative list of Access names and values.  MBEDIT i/o sid files use these names when
    /// processing.  Do not change the names unless MBEDIT i/o sid files is updated with the new name(s).
    /// Maintained for legacy document conversion processing.
    /// </summary>
    public enum Access
    {
        /// <summary>
        /// Legacy sid files refer to these values by name, so renaming any member breaks conversion
        /// of those files.
        /// </summary>
        None,
        Read,
        Write,
        ReadWrite,
        ReadOnly,
    }
}
