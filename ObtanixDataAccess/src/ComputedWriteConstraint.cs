/*
 * Enforces write limits for a computed parameter: values arrive in computed units, are
 * inverse-evaluated into base units, and are judged by the base parameter's own write constraint.
 * Limits, readiness and ready notifications come from the base, with limits mapped forward through
 * the same expression.
 */
using System;
using System.Globalization;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    internal class ComputedWriteConstraint : IWriteConstraint
    {
        private readonly IBasicParameter _baseParameter;
        private readonly ParameterDescriptor _descriptor;

        /// <summary>
        /// When the base is writeable, this overwrites the computed descriptor's Minimum and
        /// Maximum with the mapped base limits in round-trip format, keeping the base limits'
        /// Inclusive flags.
        /// </summary>
        public ComputedWriteConstraint(ParameterDescriptor descriptor, IBasicParameter baseParameter)
        {
            _baseParameter = baseParameter;
            _descriptor = descriptor;

            if (_baseParameter.IsWriteable)
            {
                double minimum = ComputeValue(_baseParameter.Descriptor.Minimum.ConstantValue);
                double maximum = ComputeValue(_baseParameter.Descriptor.Maximum.ConstantValue);
                _descriptor.Minimum = new RangeLimitDescriptor(_baseParameter.Descriptor.Minimum.Inclusive, new TextValue(minimum.ToString("r", CultureInfo.InvariantCulture)));
                _descriptor.Maximum = new RangeLimitDescriptor(_baseParameter.Descriptor.Maximum.Inclusive, new TextValue(maximum.ToString("r", CultureInfo.InvariantCulture)));
            }
        }

        /// <summary>
        /// Holds nothing of its own to release.
        /// </summary>
        public void Dispose()
        {
            
        }

        /// <summary>
        /// Built from the base descriptor's constant limits, while the Minimum and Maximum
        /// properties use the base write constraint's current limits.
        /// </summary>
        public string ToString(string numberFormat, CultureInfo cultureInfo)
        {
            return "Min: " + ComputeValue(_baseParameter.Descriptor.Minimum.ConstantValue, numberFormat, cultureInfo) + ", Max: " + ComputeValue(_baseParameter.Descriptor.Maximum.ConstantValue, numberFormat, cultureInfo);
        }

        public override string ToString()
        {
            return "Min: " + BaseDataTypeDescriptor.FormatValue(ComputeValue(_baseParameter.Descriptor.Minimum.ConstantValue), CultureInfo.InvariantCulture) + ", Max: " +
                                                   BaseDataTypeDescriptor.FormatValue(ComputeValue(_baseParameter.Descriptor.Maximum.ConstantValue), CultureInfo.InvariantCulture);
         }

        public bool IsValid(TextValue value)
        {
            try
            {
                // A value that fails to parse or lies out of range during inverse evaluation is
                // rejected rather than thrown.
                TextValue inverseEvaluatedValue = _descriptor.ExpressionDescriptor.InverseEvaluate(value, value.CultureInfo, _baseParameter.Descriptor.DataTypeDescriptor);
                return _baseParameter.WriteConstraint.IsValid(inverseEvaluatedValue);
            }
            catch (FormatException)
            {
                return false;
            }
            catch (ArgumentOutOfRangeException)
            {
                return false;
            }
        }

        public bool IsReady()
        {
            return _baseParameter.WriteConstraint.IsReady();
        }

        /// <summary>
        /// Handlers go straight to the base constraint's event.
        /// </summary>
        public event WriteConstraintReadyDelegate WriteConstraintReady
        {
            add
            {
                _baseParameter.WriteConstraint.WriteConstraintReady += value;
            }
            remove
            {
                _baseParameter.WriteConstraint.WriteConstraintReady -= value;
            }
        }

        /// <summary>
        /// Recomputed on each read, so changes in the base constraint's limits show up immediately.
        /// </summary>
        public TextValue Minimum => new TextValue(BaseDataTypeDescriptor.FormatValue(ComputeValue(_baseParameter.WriteConstraint.Minimum), CultureInfo.InvariantCulture));

        public TextValue Maximum => new TextValue(BaseDataTypeDescriptor.FormatValue(ComputeValue(_baseParameter.WriteConstraint.Maximum), CultureInfo.InvariantCulture));

        private double ComputeValue(TextValue value)
        {
            return _descriptor.ExpressionDescriptor.Evaluate(value);
        }

        private string ComputeValue(TextValue value, string numberFormat, IFormatProvider provider)
        {
            return ComputeValue(value).ToString(numberFormat, provider);
        }

        private INumericDescriptor BaseDataTypeDescriptor => _baseParameter.Descriptor.DataTypeDescriptor as INumericDescriptor;
    }
}
