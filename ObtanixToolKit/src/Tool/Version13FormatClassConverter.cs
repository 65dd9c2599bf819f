using System;
using System.Runtime.Serialization;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Reads the number format class of tool files of version 13 and older (saved as
    /// Obtanix.ToolKit.Tool.Format, with its format type as a nested enum, which the legacy binder
    /// maps to NumberFormat.NumberFormats) and gives it as a NumberFormat. The entries are told apart
    /// by their types: the format type, and the number of decimal places.
    /// </summary>
    [Serializable]
    internal class Version13FormatClassConverter : ISerializable
    {
        private readonly NumberFormat.NumberFormats _numberFormatType;
        private readonly uint _decimalPlaces;

        protected Version13FormatClassConverter(SerializationInfo info, StreamingContext context)
        {
            foreach (SerializationEntry entry in info)
            {
                if (entry.Value is NumberFormat.NumberFormats)
                {
                    _numberFormatType = (NumberFormat.NumberFormats)entry.Value;
                }
                else if (entry.Value is IConvertible && !(entry.Value is string) && !(entry.Value is bool))
                {
                    _decimalPlaces = Convert.ToUInt32(entry.Value);
                }
            }
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            throw new NotSupportedException("The number format of version 13 is read, never written.");
        }

        public NumberFormat NumberFormat
        {
            get
            {
                // Older files knew a custom format that no longer exists; it reads as Auto.
                NumberFormat.NumberFormats type = Enum.IsDefined(typeof(NumberFormat.NumberFormats), _numberFormatType) ? _numberFormatType : NumberFormat.NumberFormats.Auto;
                return new NumberFormat(type, Math.Min(_decimalPlaces, 12u));
            }
        }
    }
}
