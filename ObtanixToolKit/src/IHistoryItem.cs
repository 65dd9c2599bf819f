using System;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// Presents an interface for classes that provide history operations.
    /// </summary>
    public interface IHistoryItem
    {
        #region Methods

        /// <summary>
        /// Gets the string self representation.
        /// </summary>
        /// <returns>A string reprsenetation of the item.</returns>
        string ToString();

        /// <summary>
        /// Determines whether two items are equal.
        /// </summary>
        /// <param name="obj">The object to compare with.</param>
        /// <returns>True if the items are equal.</returns>
        bool Equals(object obj);

        #endregion Methods

        #region Properties

        /// <summary>
        /// Gets the globally unique Id for this instance.
        /// </summary>
        Guid Guid { get; }

        #endregion Properties

        #region Events

        /// <summary>
        /// This event is fired when the name has changed.
        /// </summary>
        event Action<IHistoryItem> NameChanged;

        #endregion Events
    }
}
