using System;

namespace Obtanix.Automation
{
    /// <summary>
    /// Represents an object containing a value and optional error message.
    /// </summary>
    public interface IValue
    {
        /// <summary>
        /// Gets timestamp that the value was retrieved  
        /// </summary>
        DateTime TimeStamp { get; }

        /// <summary>
        /// Gets optional error message that will contain failure information.
        /// </summary>
        string ErrorMessage { get; }
    }
}
