/*
 * Describes a fixed-size text field whose encoding is kept as its SID name and looked up through
 * EncodingMap on each use. Writing encodes the text and pads it with zero bytes up to MaxSize.
 * Reading always takes exactly MaxSize bytes and stops the text at the first zero character. Size
 * checks count encoded bytes, not characters, so an encoding that needs several bytes per
 * character fits fewer characters.
 */
using System;
using System.Globalization;
using System.Text;
using System.Xml;
using Obtanix.Utility;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// Text of at most MaxSize bytes in a named encoding. The device holds MaxSize bytes; shorter
    /// text is followed by zero bytes.
    /// </summary>
    [Serializable]
    public class StringDescriptor : BasicDataTypeDescriptor
    {
        private const string DefaultEncoding = "ASCII";

        private readonly string _encodingName;
        private readonly int _maxSize;

        /// <summary>
        /// Reads the MaximumSize and Encoding attributes of a String element.
        /// </summary>
        public StringDescriptor(XmlNode stringNode)
        {
            // Used when the element has no Encoding attribute.
            _encodingName = DefaultEncoding;
            foreach (XmlNode attribute in stringNode.Attributes)
            {
                if (attribute.Name.Equals("MaximumSize"))
                {
                    _maxSize = XmlConvert.ToInt32(attribute.Value);
                }
                else if (attribute.Name.Equals("Encoding"))
                {
                    _encodingName = attribute.Value;
                }
            }
            // Also rejects an omitted MaximumSize, since the field then keeps its initial value of
            // 0.
            if (_maxSize < 1)
            {
                throw new XmlException("Missing or invalid MaximumSize in String definition.");
            }
            // An unknown encoding name fails here rather than at the first read or write.
            EncodingMap.GetEncoding(_encodingName);
        }

        public StringDescriptor(Encoding encoding, int maxSize)
        {
            _encodingName = EncodingMap.GetSidName(encoding);
            _maxSize = maxSize;
        }

        /// <summary>
        /// Bytes.
        /// </summary>
        public int MaxSize => _maxSize;

        private Encoding Encoding => EncodingMap.GetEncoding(_encodingName);

        public string EncodingAsSidString() => _encodingName;

        public override int ByteCount => _maxSize;

        public override bool SupportsTextSearch => true;

        /// <summary>
        /// Text has no range.
        /// </summary>
        public override RangeLimitDescriptor DefaultMinimumRangeLimit() => null;

        public override RangeLimitDescriptor DefaultMaximumRangeLimit() => null;

        /// <summary>
        /// Counts bytes in the named encoding: in ASCII with MaxSize 4, "abcd" fits in 4 bytes and
        /// "abcde" needs 5, so it does not.
        /// </summary>
        public override bool CanParse(TextValue value) => value != null && Encoding.GetByteCount(value.AsString()) <= _maxSize;

        /// <summary>
        /// Partial input is judged like a whole value, because text already past MaxSize cannot
        /// become valid by typing more.
        /// </summary>
        public override bool IsPartialInputValid(TextValue value) => CanParse(value);

        public override void WriteValueToStream(TextValue value, DataStream dataStream)
        {
            byte[] text = Encoding.GetBytes(value.AsString());
            if (text.Length > _maxSize)
            {
                throw new ArgumentException(string.Format("The text is longer than {0} bytes.", _maxSize));
            }
            // A new array is all zeros, so the bytes after the copied text form the padding: "ab"
            // with MaxSize 4 is written as a, b, 0, 0.
            byte[] field = new byte[_maxSize];
            text.CopyTo(field, 0);
            dataStream.WriteBytes(field);
        }

        public override TextValue ReadValueFromStream(DataStream dataStream)
        {
            // Always consumes MaxSize bytes, so the stream is positioned after the whole field for
            // whatever is read next.
            string text = Encoding.GetString(dataStream.ReadBytes(_maxSize));
            // With no zero character the whole decoded field is returned; otherwise only the text
            // before the first zero.
            int end = text.IndexOf('\0');
            return new TextValue(end < 0 ? text : text.Substring(0, end));
        }

        /// <summary>
        /// Character codes decide the order, so the current culture plays no part.
        /// </summary>
        public override int Compare(TextValue value1, TextValue value2) => string.CompareOrdinal(value1.AsString(), value2.AsString());

        public override string FormatValue(IFormattable value, CultureInfo cultureInfo) => value.ToString(null, cultureInfo);

        public override TextValue ConvertCulture(TextValue value, CultureInfo cultureInfo) => new TextValue(value.AsString(), cultureInfo);

        public override IConvertible ConvertToPrimitive(TextValue value) => value.AsString();

        protected override byte ServlinkTypeId => 80;

        public override bool Equals(object obj)
        {
            StringDescriptor other = obj as StringDescriptor;
            // Encoding names match whatever their case, so descriptors naming "ascii" and "ASCII"
            // at the same size are equal.
            return other != null && other._maxSize == _maxSize &&
                   string.Equals(other._encodingName, _encodingName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Uses only the size, which equal descriptors share even when their encoding names differ
        /// in case.
        /// </summary>
        public override int GetHashCode() => _maxSize;

        public override string ToString() => "String" + _maxSize;
    }
}
