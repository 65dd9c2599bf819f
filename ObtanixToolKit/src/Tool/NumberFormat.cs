/*
 * Describes how numbers are shown: a format type (Auto, Fixed or Scientific) and a count of
 * decimal places from 0 to 12. It writes its two fields by name for serialization and reads them
 * back, mapping one legacy type value to Auto. ToString turns the pair into a .NET numeric format
 * string.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using Obtanix.DataAccess;

namespace Obtanix.ToolKit.Tool
{
    [Serializable]
    [TypeConverter(typeof (NumberFormatTypeConverter))]
    public class NumberFormat : ISerializable
    {
        /// <summary>
        /// Indexed by the NumberFormats value: Auto gives "g", Fixed gives "f", and Scientific
        /// gives "e".
        /// </summary>
        private static string[] _numberFormatTypeMap = new[] {"g", "f", "e"};

        // Format type value used by older documents for a custom format
        private const NumberFormats LegacyCustomFormat = (NumberFormats) 3;

        private NumberFormats _numFormatType;
        private uint _decimalPlaces;

        public NumberFormat()
        {
        }

        public NumberFormat(NumberFormats numFormatType, uint decimalPlaces)
        {
            NumberFormatType = numFormatType;
            Precision = decimalPlaces;
        }

        public NumberFormat(SerializationInfo info, StreamingContext context)
        {
            NumberFormats numFormatType = (NumberFormats) info.GetValue("_numFormatType", typeof (NumberFormats));
            // This is a temporary fix until the new file format is adopted
            if (context.Context != null && ((DocumentSerializationContext)context.Context).Version == 14 && numFormatType == LegacyCustomFormat)
                _numFormatType = NumberFormats.Auto;
            else
                _numFormatType = (NumberFormats) info.GetValue("_numFormatType", typeof(NumberFormats));

            _decimalPlaces = info.GetUInt32("_decimalPlaces");
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_numFormatType", _numFormatType);
            info.AddValue("_decimalPlaces", _decimalPlaces);
        }

        public enum NumberFormats
        {
            Auto = 0,
            Fixed = 1,
            Scientific = 2
        }

        [Description(
            "Number will be displayed: Auto = All digits; Fixed = # digits in DecimalPlaces; Scientific = In scientific notation."
            )]
        public NumberFormats NumberFormatType
        {
            get { return _numFormatType; }
            set { _numFormatType = value; }
        }

        [Description("The number of decimal places displayed using Fixed or Scientific.")]
        public uint Precision
        {
            get { return _decimalPlaces; }
            set
            {
                if (value < 0 || value > 12)
                    throw new ArgumentOutOfRangeException("Precision range: 0 - 12");
                _decimalPlaces = value;
            }
        }

        #region Object overrides

        /// <summary>
        /// Fixed with 3 places gives "f3", and Scientific with 2 gives "e2"; Auto always gives "g",
        /// whatever Precision holds.
        /// </summary>
        public override string ToString()
        {
            string format = _numberFormatTypeMap[(int) _numFormatType];

            if (_numFormatType != NumberFormats.Auto)
                format += _decimalPlaces;

            return format;
        }

        #endregion
    }
}
