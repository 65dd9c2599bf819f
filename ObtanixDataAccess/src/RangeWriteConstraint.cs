using System;
using System.Globalization;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// Keeps a value between a minimum and a maximum, each inclusive or not. A limit is a constant
    /// or the value of another parameter of the document; such a constraint is ready only once
    /// that parameter has a value, and it follows the parameter's later values.
    /// </summary>
    public class RangeWriteConstraint : IWriteConstraint
    {
        private readonly RangeLimitDescriptor _minimumLimit;
        private readonly RangeLimitDescriptor _maximumLimit;
        private readonly IDataTypeDescriptor _dataType;
        private IBasicParameter _minimumParameter;
        private IBasicParameter _maximumParameter;

        public event WriteConstraintReadyDelegate WriteConstraintReady;

        public RangeWriteConstraint(ParameterDescriptor descriptor, IParameterDocument paramDocument)
            : this(descriptor.Minimum, descriptor.Maximum, descriptor.DataTypeDescriptor, paramDocument)
        {
        }

        /// <summary>
        /// A null limit leaves that side open. Parameter limits need the document; without one
        /// they are left open too.
        /// </summary>
        public RangeWriteConstraint(RangeLimitDescriptor minimum, RangeLimitDescriptor maximum, IDataTypeDescriptor dataType, IParameterDocument paramDocument)
        {
            _minimumLimit = minimum;
            _maximumLimit = maximum;
            _dataType = dataType;
            _minimumParameter = LimitParameter(minimum, paramDocument);
            _maximumParameter = LimitParameter(maximum, paramDocument);
        }

        public TextValue Minimum => LimitValue(_minimumLimit, _minimumParameter);

        public TextValue Maximum => LimitValue(_maximumLimit, _maximumParameter);

        public void Dispose()
        {
            if (_minimumParameter != null)
            {
                _minimumParameter.ValueUpdated -= LimitParameterUpdated;
                _minimumParameter = null;
            }
            if (_maximumParameter != null)
            {
                _maximumParameter.ValueUpdated -= LimitParameterUpdated;
                _maximumParameter = null;
            }
        }

        public bool IsReady()
        {
            return (_minimumParameter == null || _minimumParameter.IsValued) &&
                   (_maximumParameter == null || _maximumParameter.IsValued);
        }

        /// <summary>
        /// False while the limits are not known yet, or when the value cannot be compared.
        /// </summary>
        public bool IsValid(TextValue value)
        {
            if (value == null || !IsReady())
            {
                return false;
            }
            try
            {
                return IsWithin(value, Minimum, _minimumLimit, 1) && IsWithin(value, Maximum, _maximumLimit, -1);
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// For example "Min: 0, Max: 100", or "Min: > 10, Max: < 30" for exclusive limits.
        /// </summary>
        public string ToString(string numberFormat, CultureInfo cultureInfo)
        {
            return "Min: " + Describe(_minimumLimit, Minimum, "> ", numberFormat, cultureInfo) +
                   ", Max: " + Describe(_maximumLimit, Maximum, "< ", numberFormat, cultureInfo);
        }

        public override string ToString()
        {
            return ToString(null, CultureInfo.InvariantCulture);
        }

        /// <param name="side">1 when the limit is a minimum, -1 when it is a maximum.</param>
        private bool IsWithin(TextValue value, TextValue limitValue, RangeLimitDescriptor limit, int side)
        {
            if (limitValue == null)
            {
                return true;
            }
            int comparison = _dataType.Compare(value, limitValue) * side;
            return limit.Inclusive ? comparison >= 0 : comparison > 0;
        }

        private string Describe(RangeLimitDescriptor limit, TextValue value, string exclusivePrefix, string numberFormat, CultureInfo cultureInfo)
        {
            if (value == null)
            {
                return limit != null && !limit.IsConstant ? limit.ParameterName.DisplayName : string.Empty;
            }
            IFormatDescriptor format = _dataType as IFormatDescriptor;
            string text = format != null && value.IsNumeric ? format.Format(value, numberFormat, cultureInfo) : value.AsString();
            return (limit.Inclusive ? string.Empty : exclusivePrefix) + text;
        }

        private static TextValue LimitValue(RangeLimitDescriptor limit, IBasicParameter limitParameter)
        {
            if (limit == null)
            {
                return null;
            }
            if (limit.IsConstant)
            {
                return limit.ConstantValue;
            }
            return limitParameter != null && limitParameter.IsValued ? limitParameter.TextValue : null;
        }

        /// <summary>
        /// Listens to the limit's parameter and asks for its value.
        /// </summary>
        private IBasicParameter LimitParameter(RangeLimitDescriptor limit, IParameterDocument paramDocument)
        {
            if (limit == null || limit.IsConstant || paramDocument == null)
            {
                return null;
            }
            IBasicParameter limitParameter = paramDocument.Parameter(limit.ParameterName);
            if (limitParameter != null)
            {
                limitParameter.ValueUpdated += LimitParameterUpdated;
                limitParameter.UpdateValue();
            }
            return limitParameter;
        }

        private void LimitParameterUpdated(IUpdateValue limitParameter)
        {
            if (IsReady())
            {
                WriteConstraintReady?.Invoke();
            }
        }
    }
}
