/*
 * Basic parameter with arithmetic helpers, each returning a string formatted with the given number
 * format and culture. Increment and decrement take a percentage. Add, subtract, multiply and
 * divide take a TextValue operand. Format renders any TextValue it is given.
 */
using System.Globalization;
using Obtanix.Sid;


namespace Obtanix.DataAccess
{
    public interface INumericParameter : IBasicParameter, IBasicOrArrayParameter, IUpdateValue, IParameter
    {
        string Format(TextValue value, string numberFormat, CultureInfo cultureInfo);
        string GetIncrementedValue(string numberFormat, CultureInfo cultureInfo, uint incrementPercentage);
        string GetDecrementedValue(string numberFormat, CultureInfo cultureInfo, uint decrementPercentage);
        string GetAddedValue(TextValue addValue, string numberFormat, CultureInfo cultureInfo);
        string GetSubtractedValue(TextValue subtractValue, string numberFormat, CultureInfo cultureInfo);
        string GetMultipliedValue(TextValue multiplyValue, string numberFormat, CultureInfo cultureInfo);
        string GetDividedValue(TextValue divideValue, string numberFormat, CultureInfo cultureInfo);
    }
}
