namespace Obtanix.ToolKit.Tool.ListView
{
    using System.Collections;
    using System;

    using Obtanix.Sid.Descriptors;

    /// <summary>
    /// This is a view column that the user can choose to view or not and
    /// can be used to store string data.  String columns 
    /// cannot be added to trend plots since they cannot contain numbers.
    /// </summary>
    [Serializable]
    public sealed class StringViewColumn : ViewColumn
    {
        /// <summary>
        /// Initializes a new StringViewColumn.
        /// </summary>
        /// <param name="columnName">The name of the view column.</param>
        /// <param name="descriptor">The descriptor for the view column.</param>
        /// <param name="valueExtractor">The value extractor for the view column.</param>
        public StringViewColumn(string columnName, IEventAttributeDescriptor descriptor, IValueExtractor valueExtractor)
            : base(columnName, descriptor, valueExtractor)
        { }

        #region IComparer Members
        
        /// <summary>
        /// Implementation of the IComparer.Compare method.
        /// </summary>
        /// <param name="x">The first object to compare.</param>
        /// <param name="y">The second object to compare.</param>
        /// <returns>0 if the elements are equal.
        /// -1 if first element is less than second.  
        /// 1 if first element is greater than second.</returns>
        public override int Compare(object x, object y)
        {
            // Anything that is not a pair of strings, including null, compares as equal, so such
            // rows keep no defined order when sorted.
            if(x is string && y is string)
            {
                // string.CompareTo uses the current culture's ordering, not ordinal comparison.
                return ((string)x).CompareTo((string)y);
            }
            return 0;
        }

        #endregion
    }
}
