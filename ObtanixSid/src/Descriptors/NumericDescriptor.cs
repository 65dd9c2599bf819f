using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Obtanix.Utility;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// What the number types share. A value's text is a number in the value's culture; the type
    /// fixes the range and the step between numbers it can hold.
    /// </summary>
    [Serializable]
    public abstract class NumericDescriptor : BasicDataTypeDescriptor, INumericDescriptor
    {
        private uint _maximumPercentageChange = 10;

        /// <summary>
        /// Caps the percentage of Increment and Decrement.
        /// </summary>
        public uint MaximumPercentageChange
        {
            get => _maximumPercentageChange;
            set => _maximumPercentageChange = value;
        }

        protected abstract double MinimumValue { get; }
        protected abstract double MaximumValue { get; }

        /// <summary>
        /// False when only whole numbers are valid.
        /// </summary>
        protected virtual bool HoldsFractions => true;

        /// <summary>
        /// The nearest number the type holds.
        /// </summary>
        protected abstract double Quantize(double number);

        /// <summary>
        /// Writes the number with a .NET format, or the type's own when numberFormat is null.
        /// </summary>
        protected abstract string FormatNumber(double number, string numberFormat, IFormatProvider provider);

        protected abstract void WriteNumber(double number, DataStream dataStream);
        protected abstract double ReadNumber(DataStream dataStream);

        public override RangeLimitDescriptor DefaultMinimumRangeLimit() => Limit(MinimumValue);

        public override RangeLimitDescriptor DefaultMaximumRangeLimit() => Limit(MaximumValue);

        private RangeLimitDescriptor Limit(double number)
        {
            return new RangeLimitDescriptor(true, new TextValue(FormatNumber(number, null, CultureInfo.InvariantCulture)));
        }

        public override bool CanParse(TextValue value)
        {
            if (value == null || !value.IsNumeric)
            {
                return false;
            }
            double number = value.AsDouble();
            double held = Quantize(number);
            return (HoldsFractions || held == number) && held >= MinimumValue && held <= MaximumValue;
        }

        /// <summary>
        /// A sign, digits and (for types with fractions) the culture's decimal separator and an
        /// exponent, in the order a number has them.
        /// </summary>
        public override bool IsPartialInputValid(TextValue value)
        {
            string pattern = HoldsFractions
                ? @"^[+-]?\d*(" + Regex.Escape(value.CultureInfo.NumberFormat.NumberDecimalSeparator) + @"\d*)?([eE][+-]?\d*)?$"
                : @"^[+-]?\d*$";
            return Regex.IsMatch(value.AsString(), pattern);
        }

        public override void WriteValueToStream(TextValue value, DataStream dataStream)
        {
            WriteNumber(Quantize(value.AsDouble()), dataStream);
        }

        public override TextValue ReadValueFromStream(DataStream dataStream)
        {
            return new TextValue(FormatNumber(ReadNumber(dataStream), null, CultureInfo.InvariantCulture));
        }

        public override int Compare(TextValue value1, TextValue value2) => value1.AsDouble().CompareTo(value2.AsDouble());

        public override string FormatValue(IFormattable value, CultureInfo cultureInfo)
        {
            return FormatNumber(Quantize(Convert.ToDouble(value, cultureInfo)), null, cultureInfo);
        }

        public override TextValue ConvertCulture(TextValue value, CultureInfo cultureInfo)
        {
            return new TextValue(FormatNumber(value.AsDouble(), null, cultureInfo), cultureInfo);
        }

        public virtual string Format(TextValue value, string numberFormat, IFormatProvider provider)
        {
            return FormatNumber(Quantize(value.AsDouble()), numberFormat, provider);
        }

        /// <summary>
        /// Steps by the percentage (at most MaximumPercentageChange) of the value, or of 1 when
        /// the value is smaller; whole-number types step by at least 1.
        /// </summary>
        public string Increment(TextValue value, string numberFormat, CultureInfo cultureInfo, uint incrementPercentage)
        {
            return Result(value.AsDouble() + Step(value, incrementPercentage), numberFormat, cultureInfo);
        }

        public string Decrement(TextValue value, string numberFormat, CultureInfo cultureInfo, uint decrementPercentage)
        {
            return Result(value.AsDouble() - Step(value, decrementPercentage), numberFormat, cultureInfo);
        }

        public string Add(TextValue value, string numberFormat, CultureInfo cultureInfo, TextValue addValue)
        {
            return Result(value.AsDouble() + addValue.AsDouble(), numberFormat, cultureInfo);
        }

        public string Subtract(TextValue value, string numberFormat, CultureInfo cultureInfo, TextValue subtractValue)
        {
            return Result(value.AsDouble() - subtractValue.AsDouble(), numberFormat, cultureInfo);
        }

        public string Multiply(TextValue value, string numberFormat, CultureInfo cultureInfo, TextValue multiplyValue)
        {
            return Result(value.AsDouble() * multiplyValue.AsDouble(), numberFormat, cultureInfo);
        }

        public string Divide(TextValue value, string numberFormat, CultureInfo cultureInfo, TextValue divideValue)
        {
            return Result(value.AsDouble() / divideValue.AsDouble(), numberFormat, cultureInfo);
        }

        private double Step(TextValue value, uint percentage)
        {
            double step = Math.Max(Math.Abs(value.AsDouble()), 1) * Math.Min(percentage, _maximumPercentageChange) / 100;
            return HoldsFractions ? step : Math.Max(1, Math.Round(step));
        }

        private string Result(double number, string numberFormat, CultureInfo cultureInfo)
        {
            return FormatNumber(Quantize(number), numberFormat, cultureInfo);
        }

        public override IConvertible ConvertToPrimitive(TextValue value) => Quantize(value.AsDouble());
    }
}
