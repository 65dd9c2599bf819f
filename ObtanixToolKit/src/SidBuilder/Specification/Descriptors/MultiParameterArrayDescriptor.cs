/*
 * Presents a list of per-element descriptors as one array data type for the builder. Size and
 * ByteCount come from all the elements. Type-level behaviour such as parsing, formatting and the
 * default range limits comes from the first element's data type, or from a standard-precision
 * float when an expression with an effect is set. Values travel as a TextValue with one entry per
 * element: CanParse, CreateValue and ConvertToPrimitive insist that the entry count equals the
 * element count, and Validate reports empty arrays and mixed element types.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Globalization;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.SidBuilder.Editors;
using Obtanix.Utility;

namespace Obtanix.ToolKit.SidBuilder.Specification.Descriptors
{

    /// <summary>
    /// Multi-parameter array doesn't really have any useful implementation, just dummy implementations to make it behave okay in the builder
    /// </summary>
    class MultiParameterArrayDescriptor : IArrayDescriptor
    {

        /// <summary>
        /// Order matters, because ConvertToPrimitive pairs entry i of a value with element i.
        /// </summary>
        private List<MultiParamArrayElementDescriptor> _elementDescriptors;
        /// <summary>
        /// When set and having an effect, this switches DataTypeDescriptor to a float type.
        /// </summary>
        private ExpressionDescriptor _expression;
        private bool _isMonotonicRestricted;

        public MultiParameterArrayDescriptor(List<MultiParamArrayElementDescriptor> elementDescriptors)
        {
            _elementDescriptors = elementDescriptors;
        }

        /// <summary>
        /// Lets the property grid edit the element list with ArrayEditor; assigning a new list
        /// changes Size and ByteCount at once.
        /// </summary>
        [Editor(typeof(ArrayEditor), typeof(UITypeEditor))]
        public List<MultiParamArrayElementDescriptor> ElementDescriptors
        {
            get { return _elementDescriptors; }
            set { _elementDescriptors = value; }
        }

        [Browsable(false)]
        public int Size
        {
            get { return _elementDescriptors.Count; }
        }

        [Browsable(false)]
        public IDataTypeDescriptor DataTypeDescriptor
        {
            // A new FloatDescriptor is built on each read when the expression has an effect.
            // Otherwise the first element's type is used, and an empty list throws
            // ArgumentOutOfRangeException.
            get
            {
                if (_expression != null && _expression.HasAnEffect)
                {
                    return new Obtanix.Sid.Descriptors.FloatDescriptor(Obtanix.Sid.Descriptors.FloatDescriptor.PrecisionEnum.Standard);
                }
                else
                {
                    return _elementDescriptors[0].DataType;
                }
            }
        }

        public ExpressionDescriptor Expression
        {
            get { return _expression; }
            set { _expression = value; }
        }

        public bool IsMonotonicRestricted
        {
            get { return _isMonotonicRestricted; }
            set { _isMonotonicRestricted = value; }
        }

        #region IArrayDescriptor Members

        public TextValue UserToDevice(Obtanix.Sid.TextValue userValue)
        {
            throw new NotImplementedException();
        }

        public TextValue DeviceToUser(Obtanix.Sid.TextValue deviceValue, string format, CultureInfo cultureInfo)
        {
            throw new NotImplementedException();
        }

        #region INumbericDescriptor Members

        public IDataTypeDescriptor DeviceDataType
        {
            get { throw new NotImplementedException(); }
        }

        #endregion
        #endregion

        #region IDataTypeDescriptor Members

        public int ByteCount
        {
            get
            {
                // Sums the elements' sizes; for example, elements of 2, 2 and 4 bytes give 8, and
                // an empty list gives 0.
                int byteCount = 0;
                foreach (MultiParamArrayElementDescriptor element in _elementDescriptors)
                {
                    byteCount += element.DataType.ByteCount;
                }
                return byteCount;
            }
        }

        /// <summary>
        /// Both defaults come from the first element's data type and ignore the expression, so an
        /// empty list throws here too.
        /// </summary>
        public RangeLimitDescriptor DefaultMinimumRangeLimit()
        {
            return _elementDescriptors[0].DataType.DefaultMinimumRangeLimit();
        }

        public RangeLimitDescriptor DefaultMaximumRangeLimit()
        {
            return _elementDescriptors[0].DataType.DefaultMaximumRangeLimit();
        }

        /// <summary>
        /// Null fails. An input that already holds one entry per element is used as it is; any
        /// other is turned into text and split on spaces, so a single entry "1 2 3" for three
        /// elements becomes three entries. Each entry is then checked against the shared
        /// DataTypeDescriptor rather than its own element's type.
        /// </summary>
        public bool CanParse(TextValue inputValue)
        {
            if (inputValue == null)
            {
                return false;
            }

            TextValue value = (inputValue.ElementCount == _elementDescriptors.Count) ? inputValue : TextValue.FromSpaceDelimited(inputValue.ToString());
            if (value.ElementCount != _elementDescriptors.Count)
            {
                return false;
            }

            foreach (TextValue element in value.Elements)
            {
                if (!(DataTypeDescriptor.CanParse(element)))
                {
                    return false;
                }
            }

            return true;
        }

        public bool IsPartialInputValid(TextValue value)
        {
            return DataTypeDescriptor.IsPartialInputValid(value);
        }

        /// <summary>
        /// The cast requires DataTypeDescriptor to implement INumericDescriptor; otherwise it
        /// throws InvalidCastException.
        /// </summary>
        public string Format(TextValue value, string numberFormat, IFormatProvider provider)
        {
            return ((INumericDescriptor)DataTypeDescriptor).Format(value, numberFormat, provider);
        }

        /// <summary>
        /// True when either limit differs from the first element's default, so limits equal to
        /// those defaults count as unconstrained.
        /// </summary>
        public bool IsRangeConstrained(RangeLimitDescriptor minimum, RangeLimitDescriptor maximum)
        {
            return (!this.DefaultMinimumRangeLimit().Equals(minimum)) ||
                    (!this.DefaultMaximumRangeLimit().Equals(maximum));
        }

        public void WriteValueToStream(TextValue value, DataStream dataStream)
        {
            throw new NotImplementedException();
        }

        public TextValue ReadValueFromStream(DataStream dataStream)
        {
            throw new NotImplementedException();
        }

        public void WriteServlinkTypeIdToStream(DataStream dataStream)
        {
            throw new NotImplementedException();
        }

        public int Compare(TextValue value1, TextValue value2)
        {
            throw new NotImplementedException("Can't compare MultiParameterArray values");
        }

        public virtual string FormatValue(IFormattable value, CultureInfo cultureInfo)
        {
            return ((INumericDescriptor)DataTypeDescriptor).FormatValue(value, cultureInfo);
        }

        public string[] FormatValues(System.IFormattable[] values, CultureInfo cultureInfo)
        {
            string[] formattedValues = new string[values.Length];
            // Goes through the virtual FormatValue, so a derived class's override applies to each
            // item; an empty input gives an empty result.
            for (int i = 0; i < values.Length; i++)
            {
                formattedValues[i] = this.FormatValue(values[i], cultureInfo);
            }
            return formattedValues;
        }

        public TextValue ConvertCulture(TextValue value, CultureInfo cultureInfo)
        {
            // Converts to primitives first, so a count mismatch throws before each primitive is
            // rendered again in the given culture.
            return TextValue.From(ConvertToPrimitive(value), primitive => primitive.ToString(cultureInfo), cultureInfo);
        }

        public TextValue CreateValue(string value)
        {
            // The text is split on spaces and must pass CanParse, or ArgumentException is thrown.
            TextValue val = TextValue.FromSpaceDelimited(value);

            if (!this.CanParse(val))
            {
                throw new System.ArgumentException("Invalid value");
            }
            return val;
        }

        #endregion
        public bool SupportsTextSearch
        {
            get
            {
                return false;
            }
        }

        #region IBasicDataTypeDescriptor Members

        /// <summary>
        /// Converts entry i with element descriptor i, after checking that the entry and element
        /// counts match.
        /// </summary>
        public System.IConvertible[] ConvertToPrimitive(TextValue value)
        {
            if (_elementDescriptors.Count != value.ElementCount)
            {
                throw new System.ArgumentException("Specified value does not match size of array.");
            }

            List<System.IConvertible> primitiveElements = new List<System.IConvertible>();
            for (int i = 0; i < value.ElementCount; ++i)
            {
                primitiveElements.Add(((IBasicDataTypeDescriptor)_elementDescriptors[i]).ConvertToPrimitive(value[i]));
            }
            return primitiveElements.ToArray();
        }

        #endregion

        #region ICompoundDataTypeDescriptor Members

        /// <summary>
        /// Reports problems through messages rather than throwing. An empty list gets one error,
        /// and the type loop then runs zero times.
        /// </summary>
        public void Validate(string messagePrefix, IUserMessages messages)
        {
            if (ElementDescriptors.Count == 0)
            {
                messages.AddError(messagePrefix + "array does not have any elements.");
            }

            foreach (MultiParamArrayElementDescriptor elementDescriptor in ElementDescriptors)
            {
                // Compares exact runtime types against the first element, so subtypes count as
                // different; the break keeps it to one error however many elements differ.
                if (elementDescriptor.DataType.GetType() != ElementDescriptors[0].DataType.GetType())
                {
                    messages.AddError(messagePrefix + "array elements must be the same type.");
                    break;
                }
            }
        }

        #endregion

        #region IArithmeticDataTypeDescriptor Members

        public string Increment(Obtanix.Sid.TextValue value, string numberFormat, System.Globalization.CultureInfo cultureInfo, uint incrementPercentage)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public string Decrement(Obtanix.Sid.TextValue value, string numberFormat, System.Globalization.CultureInfo cultureInfo, uint decrementPercentage)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public string Add(Obtanix.Sid.TextValue value, string numberFormat, System.Globalization.CultureInfo cultureInfo, Obtanix.Sid.TextValue addValue)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public string Subtract(Obtanix.Sid.TextValue value, string numberFormat, System.Globalization.CultureInfo cultureInfo, Obtanix.Sid.TextValue subtractValue)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public string Multiply(Obtanix.Sid.TextValue value, string numberFormat, System.Globalization.CultureInfo cultureInfo, Obtanix.Sid.TextValue multiplyValue)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public string Divide(Obtanix.Sid.TextValue value, string numberFormat, System.Globalization.CultureInfo cultureInfo, Obtanix.Sid.TextValue divideValue)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public uint MaximumPercentageChange
        {
            get { throw new Exception("The method or operation is not implemented."); }
            set { throw new Exception("The method or operation is not implemented."); }
        }

        #endregion

    }
}
