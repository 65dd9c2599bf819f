using System;
using System.Globalization;
using System.Linq;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// The arrays of a lookup table: its output array and one index array per input (one for a
    /// 2-D table, two for a 3-D table, the first indexing the rows). A 3-D output array holds the
    /// rows one after another.
    /// </summary>
    [Serializable]
    public class LookupTableValue
    {
        private readonly IArrayParameter _outputArray;
        private readonly IArrayParameter[] _indexArrays;

        public LookupTableValue(IArrayParameter outputArray, IArrayParameter[] indexArrays)
        {
            _outputArray = outputArray;
            _indexArrays = indexArrays;
        }

        public IArrayParameter OutputArray => _outputArray;

        public IArrayParameter[] IndexArrays => _indexArrays;

        /// <summary>
        /// The output array followed by the index arrays.
        /// </summary>
        public IArrayParameter[] Arrays => new[] { _outputArray }.Concat(_indexArrays).ToArray();

        public void Export(IExportFormatter formatter, string numberFormat, CultureInfo cultureInfo)
        {
            IArrayParameter rows = _indexArrays[0];
            if (_indexArrays.Length == 1)
            {
                formatter.RenderLookupTable2DParameter(rows.Name, rows.FormattedValues(numberFormat, cultureInfo), rows.Units,
                    _outputArray.Name, _outputArray.FormattedValues(numberFormat, cultureInfo), _outputArray.Units);
                return;
            }
            IArrayParameter columns = _indexArrays[1];
            formatter.RenderLookupTable3DParameter(rows.Name, rows.FormattedValues(numberFormat, cultureInfo), rows.Units,
                columns.Name, columns.FormattedValues(numberFormat, cultureInfo), columns.Units,
                _outputArray.Name, _outputArray.FormattedValues(numberFormat, cultureInfo), _outputArray.Units);
        }

        /// <summary>
        /// Equal when every array holds the same values as its counterpart.
        /// </summary>
        public override bool Equals(object obj)
        {
            LookupTableValue other = obj as LookupTableValue;
            if (other == null || other._indexArrays.Length != _indexArrays.Length)
            {
                return false;
            }
            IArrayParameter[] arrays = Arrays;
            IArrayParameter[] otherArrays = other.Arrays;
            for (int i = 0; i < arrays.Length; i++)
            {
                if (!arrays[i].HasSameValueAs(otherArrays[i]))
                {
                    return false;
                }
            }
            return true;
        }

        public override int GetHashCode() => _outputArray.Name.GetHashCode();
    }
}
