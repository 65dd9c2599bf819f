/*
 * A list-view column whose comparer orders two strings with the default culture-aware string
 * comparison and treats any other pair as equal.
 */
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Tool.ListView
{
    [System.Serializable]
    public sealed class BooleanViewColumn : ViewColumn
    {
        public BooleanViewColumn(string columnName, IEventAttributeDescriptor descriptor, IValueExtractor valueExtractor)
            : base(columnName, descriptor, valueExtractor)
		{
		}
        #region IComparer Members

        public override int Compare(object x, object y)
        {
            if (x is string && y is string)
            {
                return string.Compare((string)x, (string)y);
            }

            return 0;
        }

        #endregion
    }
}
