/*
 * Declares the contract for descriptors that do arithmetic on numbers held as text; each operation
 * takes the value with a number format and culture for parsing or formatting, and returns its
 * result as a string.
 */
namespace Obtanix.Sid.Descriptors {
    using System.Globalization;

    public interface INumericDescriptor : IFormatDescriptor, IDataTypeDescriptor {
        /// <summary>
        /// Increment and Decrement take their step as an unsigned percentage, so a negative step
        /// cannot be passed.
        /// </summary>
        string Increment(TextValue value, string numberFormat, CultureInfo cultureInfo, uint incrementPercentage);
        string Decrement(TextValue value, string numberFormat, CultureInfo cultureInfo, uint decrementPercentage);
        string Add(TextValue value, string numberFormat, CultureInfo cultureInfo, TextValue addValue);
        string Subtract(TextValue value, string numberFormat, CultureInfo cultureInfo, TextValue subtractValue);
        string Multiply(TextValue value, string numberFormat, CultureInfo cultureInfo, TextValue multiplyValue);
        string Divide(TextValue value, string numberFormat, CultureInfo cultureInfo, TextValue divideValue);

        uint MaximumPercentageChange {
            get;
            set;
        }
    }
}
