namespace Obtanix.Automation
{
    /// <summary>
    /// Type of parameter
    /// </summary>
    internal enum ParameterType
    {
        /// <summary>
        /// Value of a single parameter.
        /// </summary>
        Value,
        
        /// <summary>
        /// Array of a single parameter.
        /// </summary>
        Array,
        
        /// <summary>
        /// Parameters arranged in a table.
        /// </summary>
        LookUpTable,
    }
}
