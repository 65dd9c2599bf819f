namespace Obtanix.ToolKit.Tool.Trending.DataLogging
{
    using System;

    /// <summary>
    /// Exception thrown when an attempt is made to open a partially-completed DataLog file.
    /// </summary>
    class PartialDataLogFileException : Exception
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public PartialDataLogFileException()
            : base("DataLog file did not get closed properly")
        {
        }
    }
}
