/*
 * Contract for a parameter that holds an indexed sequence of values, read and written as TextValue
 * and formatted element by element with a number format and culture. It extends
 * IBasicOrArrayParameter, so it shares the descriptor, units, write-constraint text and
 * whole-value TextValue with basic parameters. On top of that it adds per-index arithmetic that
 * returns formatted strings, ascending lookup, per-index validation, comparison with another
 * array, and ranged writes from a begin index.
 */
using System.Globalization;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;


namespace Obtanix.DataAccess
{
    public interface IArrayParameter : IBasicOrArrayParameter, IUpdateValue, IParameter
    {
        void Dispose();
        int Size { get; }
        int[] GetDifferenceIndexes(IArrayParameter otherArray);

        string[] FormattedValues(string numberFormat, CultureInfo cultureInfo);
        string GetValue(uint valueIndex, string numberFormat, CultureInfo cultureInfo);
        int AscendingLookup(TextValue value, bool isInclusive);
        string GetWriteConstraintString(uint valueIndex, string numberFormat, CultureInfo cultureInfo);
        bool IsMonotonicRestricted { get; }
        string GetAddedValue(uint valueIndex, TextValue addValue, string numberFormat, CultureInfo cultureInfo);
        string GetSubtractedValue(uint valueIndex, TextValue subtractValue, string numberFormat, CultureInfo cultureInfo);
        string GetMultipliedValue(uint valueIndex, TextValue multiplyValue, string numberFormat, CultureInfo cultureInfo);
        string GetDividedValue(uint valueIndex, TextValue divideValue, string numberFormat, CultureInfo cultureInfo);
        bool IsMultiParameterArray { get; }
        void WriteValues(uint beginIndex, TextValue[] newValues, WriteFinishedDelegate writeFinished, object writeLock = null);
        /// <summary>
        /// WriteValues2 adds an explicit priority argument that WriteValues lacks; both take an
        /// optional writeLock that defaults to null.
        /// </summary>
        void WriteValues2(uint beginIndex, TextValue[] newValues, WriteFinishedDelegate writeFinished, int priority, object writeLock = null);
        bool IsValidValue(uint valueIndex, TextValue inputValue);
    }
}
