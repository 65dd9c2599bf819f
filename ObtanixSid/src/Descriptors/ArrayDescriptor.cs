/*
 * Describes a fixed-length array of one device item type and converts its values between device
 * form and user form. When an expression with an effect is present, every user-facing member works
 * on a float type, while stream reads, writes and byte counts stay on the device item type. Values
 * are TextValues: a single element, or a compound value whose elements are the items. UserToDevice
 * and DeviceToUser apply the expression one element at a time. The arithmetic members pass the
 * whole value to the numeric user type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Obtanix.Utility;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// Size elements of one type, back to back in device memory. With an expression the user sees
    /// each device element scaled (element * multiplier + offset) as a float.
    /// </summary>
    [Serializable]
    public class ArrayDescriptor : IArrayDescriptor
    {
        /// <summary>
        /// The device type of every element. Stream I/O and byte counts use it even when the array
        /// is scaled.
        /// </summary>
        private readonly IDataTypeDescriptor _itemType;
        /// <summary>
        /// The element count. It is fixed, so ReadValueFromStream, CanParse and CreateValue all
        /// expect exactly this many elements.
        /// </summary>
        private readonly int _size;
        /// <summary>
        /// May be null. A null expression, or one without an effect, leaves values unscaled.
        /// </summary>
        private readonly ExpressionDescriptor _expression;

        public ArrayDescriptor(IDataTypeDescriptor itemType, int size)
            : this(itemType, size, null)
        {
        }

        public ArrayDescriptor(IDataTypeDescriptor itemType, int size, ExpressionDescriptor expression)
        {
            _itemType = itemType;
            _size = size;
            _expression = expression;
        }

        public int Size => _size;

        public IDataTypeDescriptor DeviceDataType => _itemType;

        /// <summary>
        /// The user-side type. A new standard-precision FloatDescriptor is built on each read while
        /// the array is scaled; otherwise this is the item type itself.
        /// </summary>
        public IDataTypeDescriptor DataTypeDescriptor => IsScaled ? new FloatDescriptor(FloatDescriptor.PrecisionEnum.Standard) : _itemType;

        public bool IsMonotonicRestricted { get; set; }

        private bool IsScaled => _expression != null && _expression.HasAnEffect;

        /// <summary>
        /// The arithmetic and formatting members need the user-side type to be numeric; the cast
        /// throws InvalidCastException for a non-numeric type such as a structure.
        /// </summary>
        private INumericDescriptor NumericType => (INumericDescriptor)DataTypeDescriptor;

        public TextValue UserToDevice(TextValue userValue)
        {
            // Inverse-evaluates each element in that element's own culture, giving text in the
            // device item type. Unscaled values come back unchanged.
            return IsScaled ? Map(userValue, element => _expression.InverseEvaluate(element, element.CultureInfo, _itemType)) : userValue;
        }

        public TextValue DeviceToUser(TextValue deviceValue, string numberFormat, CultureInfo cultureInfo)
        {
            // Evaluates each device element into user form, formatted with the given number format
            // and culture.
            return IsScaled ? Map(deviceValue, element => _expression.Evaluate(element, numberFormat, cultureInfo)) : deviceValue;
        }

        private static TextValue Map(TextValue value, Converter<TextValue, TextValue> convert)
        {
            // Converts only one level: a non-compound value is converted whole, a compound one
            // element by element into a new compound value.
            return !value.IsCompound ? convert(value) : new TextValue(Array.ConvertAll(value.Elements, convert));
        }

        /// <summary>
        /// Each element of the value as one item of the array: the elements of a structure array
        /// come back as one structure value each, however the values are nested.
        /// </summary>
        public IList<TextValue> ExtractValues(TextValue value)
        {
            // Flattens any nesting into a flat list of leaf values, in order.
            List<TextValue> leaves = new List<TextValue>();
            AddLeaves(value, leaves);
            // Width is the number of leaves in one item: the structure's field count, or 1. For
            // example, a 3-field structure and leaves a b c d e f give the items (a b c) and (d e
            // f).
            int width = _itemType is StructureDescriptor ? ((StructureDescriptor)_itemType).Fields.Count : 1;
            List<TextValue> items = new List<TextValue>();
            // Only whole groups are taken. With 7 leaves and width 3 the loop yields 2 items, and
            // the seventh leaf is not returned.
            for (int i = 0; i + width <= leaves.Count; i += width)
            {
                // A single-leaf item is returned bare, not wrapped in a compound value.
                items.Add(width == 1 ? leaves[i] : new TextValue(leaves.GetRange(i, width).ToArray()));
            }
            return items;
        }

        private static void AddLeaves(TextValue value, List<TextValue> leaves)
        {
            if (!value.IsCompound)
            {
                leaves.Add(value);
                return;
            }
            foreach (TextValue element in value.Elements)
            {
                AddLeaves(element, leaves);
            }
        }

        /// <summary>
        /// Counts device bytes. For example, 10 items of a 2-byte type give 20, whatever the
        /// user-side float type is.
        /// </summary>
        public int ByteCount => _size * _itemType.ByteCount;

        public bool SupportsTextSearch => false;

        public RangeLimitDescriptor DefaultMinimumRangeLimit() => DataTypeDescriptor.DefaultMinimumRangeLimit();

        public RangeLimitDescriptor DefaultMaximumRangeLimit() => DataTypeDescriptor.DefaultMaximumRangeLimit();

        /// <summary>
        /// One valid element, or a whole array value (Size elements, or its space-separated text)
        /// of valid elements.
        /// </summary>
        public bool CanParse(TextValue value)
        {
            if (value == null)
            {
                return false;
            }
            // A lone element of the user-side type is accepted on its own, without the Size check.
            if (!value.IsCompound && DataTypeDescriptor.CanParse(value))
            {
                return true;
            }
            // A value already holding Size elements is used as it is. Any other value is re-split
            // from its text at spaces, so "1 2 3" becomes three elements for a Size of 3.
            TextValue elements = value.ElementCount == _size ? value : TextValue.FromSpaceDelimited(value.ToString());
            return elements.ElementCount == _size && Array.TrueForAll(elements.Elements, DataTypeDescriptor.CanParse);
        }

        public bool IsPartialInputValid(TextValue value) => DataTypeDescriptor.IsPartialInputValid(value);

        public bool IsRangeConstrained(RangeLimitDescriptor minimum, RangeLimitDescriptor maximum)
        {
            return DataTypeDescriptor.IsRangeConstrained(minimum, maximum);
        }

        /// <summary>
        /// Writes every element of the value (one item for a single element) as device items.
        /// </summary>
        public void WriteValueToStream(TextValue value, DataStream dataStream)
        {
            // Writes with the device item type, so the elements must already be in device form.
            foreach (TextValue element in value.Elements)
            {
                _itemType.WriteValueToStream(element, dataStream);
            }
        }

        /// <summary>
        /// The Size device items as one value.
        /// </summary>
        public TextValue ReadValueFromStream(DataStream dataStream)
        {
            // Always reads exactly Size items in order and returns a compound value, even when
            // Size is 1.
            TextValue[] elements = new TextValue[_size];
            for (int i = 0; i < _size; i++)
            {
                elements[i] = _itemType.ReadValueFromStream(dataStream);
            }
            return new TextValue(elements);
        }

        /// <summary>
        /// Writes only the item type's code; no array marker is written.
        /// </summary>
        public void WriteServlinkTypeIdToStream(DataStream dataStream) => _itemType.WriteServlinkTypeIdToStream(dataStream);

        public int Compare(TextValue value1, TextValue value2) => DataTypeDescriptor.Compare(value1, value2);

        public string FormatValue(IFormattable value, CultureInfo cultureInfo) => DataTypeDescriptor.FormatValue(value, cultureInfo);

        public string[] FormatValues(IFormattable[] values, CultureInfo cultureInfo) => DataTypeDescriptor.FormatValues(values, cultureInfo);

        public TextValue ConvertCulture(TextValue value, CultureInfo cultureInfo)
        {
            return Map(value, element => DataTypeDescriptor.ConvertCulture(element, cultureInfo));
        }

        /// <summary>
        /// Throws ArgumentException unless the text holds Size valid elements.
        /// </summary>
        public TextValue CreateValue(string value)
        {
            // Splits the text at spaces before checking, so a single text line can hold the whole
            // array.
            TextValue elements = TextValue.FromSpaceDelimited(value);
            if (!CanParse(elements))
            {
                throw new ArgumentException(string.Format("The value \"{0}\" is not {1} valid elements.", value, _size));
            }
            return elements;
        }

        public IConvertible[] ConvertToPrimitive(TextValue value)
        {
            // Gives one primitive per element. The cast requires a basic user-side type.
            return Array.ConvertAll(value.Elements, element => ((IBasicDataTypeDescriptor)DataTypeDescriptor).ConvertToPrimitive(element));
        }

        /// <summary>
        /// Formats one element, or every element of an array value separated by spaces.
        /// </summary>
        public string Format(TextValue value, string numberFormat, IFormatProvider provider)
        {
            // Each element is formatted through the numeric user type. For example, three elements
            // come back as "a b c".
            return string.Join(" ", Array.ConvertAll(value.Elements, element => NumericType.Format(element, numberFormat, provider)));
        }

        public string Increment(TextValue value, string numberFormat, CultureInfo cultureInfo, uint incrementPercentage)
        {
            return NumericType.Increment(value, numberFormat, cultureInfo, incrementPercentage);
        }

        public string Decrement(TextValue value, string numberFormat, CultureInfo cultureInfo, uint decrementPercentage)
        {
            return NumericType.Decrement(value, numberFormat, cultureInfo, decrementPercentage);
        }

        public string Add(TextValue value, string numberFormat, CultureInfo cultureInfo, TextValue addValue)
        {
            return NumericType.Add(value, numberFormat, cultureInfo, addValue);
        }

        public string Subtract(TextValue value, string numberFormat, CultureInfo cultureInfo, TextValue subtractValue)
        {
            return NumericType.Subtract(value, numberFormat, cultureInfo, subtractValue);
        }

        public string Multiply(TextValue value, string numberFormat, CultureInfo cultureInfo, TextValue multiplyValue)
        {
            return NumericType.Multiply(value, numberFormat, cultureInfo, multiplyValue);
        }

        public string Divide(TextValue value, string numberFormat, CultureInfo cultureInfo, TextValue divideValue)
        {
            return NumericType.Divide(value, numberFormat, cultureInfo, divideValue);
        }

        public uint MaximumPercentageChange
        {
            get => NumericType.MaximumPercentageChange;
            set => NumericType.MaximumPercentageChange = value;
        }

        public override bool Equals(object obj)
        {
            ArrayDescriptor other = obj as ArrayDescriptor;
            // Item types and expressions are compared with object.Equals, so either side may be
            // null.
            return other != null && other._size == _size && Equals(other._itemType, _itemType) && Equals(other._expression, _expression);
        }

        /// <summary>
        /// Uses only the size. This is consistent with Equals, because equal arrays always have
        /// equal sizes.
        /// </summary>
        public override int GetHashCode() => _size;

        /// <summary>
        /// For example, four Boolean8 items give "Boolean8[4]".
        /// </summary>
        public override string ToString() => _itemType + "[" + _size + "]";
    }
}
