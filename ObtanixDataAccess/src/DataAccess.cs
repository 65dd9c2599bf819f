/*
 * Holds one logic-manager setting, where three selected inputs each pass through a unary operator
 * and are combined by two binary operators, with on and off delays. The setting is converted
 * between descriptor defaults, a nine-field stream record, indexed field values, a readable
 * expression and delay text. A second type wraps one output array and several index arrays as a
 * single lookup-table parameter. It combines their flags, timestamps and change events, and writes
 * the arrays one after another through chained completion callbacks. Delays are kept as whole
 * hundredths of the displayed number, so 150 is shown and typed as 1.5.
 */
namespace Obtanix.DataAccess
{
    #region Using Directives
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using Sid;
    using Sid.Descriptors;
    using Utility;
    using System.Runtime.Serialization;
    using System.Security.Permissions;
    using System.Security;
    #endregion Using Directives

    /// <summary>
    /// A logic expression of the form ((u1 input1) b1 (u2 input2)) b2 (u3 input3) plus two delays.
    /// The same data is reachable in three ways: through properties, through a ten-slot indexer
    /// that SetFieldValue mirrors, and through a nine-field stream layout used by WriteToStream,
    /// the DataStream and TextValue constructors, and BuildStructureDescriptor.
    /// </summary>
    [Serializable]
    public class LogicManagerValue
    {
        #region Logic Field Constants
        /// <summary>
        /// Number of slots the indexer and SetFieldValue accept, indices 0 through 9.
        /// </summary>
        public const int FieldsLength = 10;
        #endregion

        #region enum
        /// <summary>
        /// Stored in the low four bits of an operator byte, so every member value (0 to 5) fits.
        /// </summary>
        public enum BinaryOperator
        {
            And,
            Nand,
            Or,
            Nor,
            Xor,
            Xnor
        }

        /// <summary>
        /// Values 0 to 3 fit in the high four bits of an operator byte. True and False ignore their
        /// input, which is why IsValid skips the selector check for them and AppendUnaryString
        /// prints no input after them.
        /// </summary>
        public enum UnaryOperator
        {
            NoOperator = 1,
            Not = 0,
            True = 2,
            False = 3
        }
        #endregion

        #region New Methods
        /// <summary>
        /// The three selectors are elements of the descriptor's first, second and third input
        /// enumerations, in that order; each constructor and SetFieldValue look them up by position
        /// 0, 1 and 2.
        /// </summary>
        private Obtanix.Sid.Descriptors.EnumerationDescriptor.EnumerationElement _inputSelector1;
        private Obtanix.Sid.Descriptors.EnumerationDescriptor.EnumerationElement _inputSelector2;
        private Obtanix.Sid.Descriptors.EnumerationDescriptor.EnumerationElement _inputSelector3;
        private UnaryOperator _unaryOperator1;
        private UnaryOperator _unaryOperator2;
        private UnaryOperator _unaryOperator3;
        private BinaryOperator _binaryOperator1;
        private BinaryOperator _binaryOperator2;
        /// <summary>
        /// Delays are stored in hundredths of the displayed value; the stream and IsValidDelay
        /// limit them to 0..65535.
        /// </summary>
        private uint _delayOn;
        private uint _delayOff;

        /// <summary>
        /// Copies every field, so a change to one field afterwards does not affect otherValue; the
        /// four-argument constructor builds on this.
        /// </summary>
        public LogicManagerValue(LogicManagerValue otherValue)
        {
            this._inputSelector1 = otherValue._inputSelector1;
            this._inputSelector2 = otherValue._inputSelector2;
            this._inputSelector3 = otherValue._inputSelector3;
            this._unaryOperator1 = otherValue._unaryOperator1;
            this._unaryOperator2 = otherValue._unaryOperator2;
            this._unaryOperator3 = otherValue._unaryOperator3;
            this._binaryOperator1 = otherValue._binaryOperator1;
            this._binaryOperator2 = otherValue._binaryOperator2;
            this._delayOn = otherValue._delayOn;
            this._delayOff = otherValue._delayOff;
        }

        /// <summary>
        /// Builds a value from the descriptor. If default values are allowed, every field is parsed
        /// from the descriptor's initial-value strings. Otherwise only the three selectors are set,
        /// and the operators and delays keep their zero defaults, which are Not, And, and 0.
        /// </summary>
        public LogicManagerValue(Sid.LogicManagerDescriptor descriptor)
        {
            if (descriptor.AllowSettingsCreationFromDefaultValues == true)
            {
                // The initial text is first turned into a numeric value by the enumeration and
                // then into its element, so the text must be something GetValue accepts.
                this._inputSelector1 =
                    descriptor.InputEnumerations[0].GetEnumElement(
                        descriptor.InputEnumerations[0].GetValue(
                            new TextValue(descriptor.InputSelector1InitialValue)));
                this._inputSelector2 =
                    descriptor.InputEnumerations[1].GetEnumElement(
                        descriptor.InputEnumerations[1].GetValue(
                            new TextValue(descriptor.InputSelector2InitialValue)));
                this._inputSelector3 =
                    descriptor.InputEnumerations[2].GetEnumElement(
                        descriptor.InputEnumerations[2].GetValue(
                            new TextValue(descriptor.InputSelector3InitialValue)));
                // Enum.Parse accepts a member name such as "Xor" or a number string and throws
                // ArgumentException for anything else, which propagates out of the constructor.
                this._unaryOperator1 =
                    (UnaryOperator)Enum.Parse(typeof(UnaryOperator), descriptor.UnaryOperator1InitialValue);
                this._unaryOperator2 =
                    (UnaryOperator)Enum.Parse(typeof(UnaryOperator), descriptor.UnaryOperator2InitialValue);
                this._unaryOperator3 =
                    (UnaryOperator)Enum.Parse(typeof(UnaryOperator), descriptor.UnaryOperator3InitialValue);
                this._binaryOperator1 = 
                    (BinaryOperator)Enum.Parse(typeof(BinaryOperator), descriptor.BinaryOperator1InitialValue);
                this._binaryOperator2 =
                    (BinaryOperator)Enum.Parse(typeof(BinaryOperator), descriptor.BinaryOperator2InitialValue);
                // Unlike SetDelayOn, this parses the raw stored number with no decimal shift, so
                // an initial value of "150" is stored as 150 and later shown as 1.5.
                this._delayOn = uint.Parse(descriptor.DelayOnInitialValue);
                this._delayOff = uint.Parse(descriptor.DelayOffInitialValue);
            }
            else
            {
                // The selectors come from each enumeration's own default; nothing else is read
                // from the descriptor on this path.
                this._inputSelector1 = descriptor.InputEnumerations[0].DefaultInitialValue;
                this._inputSelector2 = descriptor.InputEnumerations[1].DefaultInitialValue;
                this._inputSelector3 = descriptor.InputEnumerations[2].DefaultInitialValue;
            }
        }

        /// <summary>
        /// The selector arguments are numeric enumeration values, resolved to elements through the
        /// matching input enumeration.
        /// </summary>
        public LogicManagerValue(
            uint delayOn,
            uint delayOff,
            UnaryOperator unaryOperator1,
            BinaryOperator binaryOperator1,
            UnaryOperator unaryOperator2,
            BinaryOperator binaryOperator2,
            UnaryOperator unaryOperator3,
            int inputSelector1,
            int inputSelector2,
            int inputSelector3,
            Sid.LogicManagerDescriptor descriptor)
        {
            this.DelayOn = delayOn;
            this.DelayOff = delayOff;
            this.UnaryOperator1 = unaryOperator1;
            this.BinaryOperator1 = binaryOperator1;
            this.UnaryOperator2 = unaryOperator2;
            this.BinaryOperator2 = binaryOperator2;
            this.UnaryOperator3 = unaryOperator3;

            this.InputSelector1 =
                descriptor.InputEnumerations[0].GetEnumElement(inputSelector1);
            this.InputSelector2 =
                descriptor.InputEnumerations[1].GetEnumElement(inputSelector2);
            this.InputSelector3 =
                descriptor.InputEnumerations[2].GetEnumElement(inputSelector3);
        }

        /// <summary>
        /// Same as the numeric overload, but each selector is looked up by the string form that
        /// GetEnumElement accepts for that enumeration.
        /// </summary>
        public LogicManagerValue(
           uint delayOn,
           uint delayOff,
           UnaryOperator unaryOperator1,
           BinaryOperator binaryOperator1,
           UnaryOperator unaryOperator2,
           BinaryOperator binaryOperator2,
           UnaryOperator unaryOperator3,
           String inputSelector1,
           String inputSelector2,
           String inputSelector3,
           Sid.LogicManagerDescriptor descriptor)
        {
            this.DelayOn = delayOn;
            this.DelayOff = delayOff;
            this.UnaryOperator1 = unaryOperator1;
            this.BinaryOperator1 = binaryOperator1;
            this.UnaryOperator2 = unaryOperator2;
            this.BinaryOperator2 = binaryOperator2;
            this.UnaryOperator3 = unaryOperator3;

            this.InputSelector1 =
                descriptor.InputEnumerations[0].GetEnumElement(inputSelector1);
            this.InputSelector2 =
                descriptor.InputEnumerations[1].GetEnumElement(inputSelector2);
            this.InputSelector3 =
                descriptor.InputEnumerations[2].GetEnumElement(inputSelector3);
        }

        /// <summary>
        /// Reads the nine-field layout written by WriteToStream, and the reads must stay in this
        /// order. Example: an operator byte 0x12 gives unary 0x12 &gt;&gt; 4 = 1 (NoOperator) and
        /// binary 0x12 &amp; 0x0F = 2 (Or).
        /// </summary>
        public LogicManagerValue(DataStream dataStream, Sid.LogicManagerDescriptor descriptor)
        {
            this.DelayOn = dataStream.ReadUInt16();
            this.DelayOff = dataStream.ReadUInt16();

            // Each operator byte carries a unary operator in the high nibble and a binary operator
            // in the low nibble; no range check is made here, so IsValid is the place that rejects
            // undefined values.
            uint temp = dataStream.ReadUInt8();
            UnaryOperator1 = (LogicManagerValue.UnaryOperator)(temp >> 4);
            BinaryOperator1 = (LogicManagerValue.BinaryOperator)(0x0F & temp);

            temp = dataStream.ReadUInt8();
            UnaryOperator2 = (LogicManagerValue.UnaryOperator)(temp >> 4);
            BinaryOperator2 = (LogicManagerValue.BinaryOperator)(0x0F & temp);

            temp = dataStream.ReadUInt8();
            // The third operator byte only has a unary part; its low nibble is not read.
            UnaryOperator3 = (LogicManagerValue.UnaryOperator)(temp >> 4);

            // The padding byte is read and discarded so that the three 16-bit selector fields that
            // follow line up.
            dataStream.ReadUInt8();

            // Each 16-bit selector value is resolved to an element of the input enumeration at the
            // same position.
            this.InputSelector1 = descriptor.InputEnumerations[0].GetEnumElement((int)dataStream.ReadUInt16());
            this.InputSelector2 = descriptor.InputEnumerations[1].GetEnumElement((int)dataStream.ReadUInt16());
            this.InputSelector3 = descriptor.InputEnumerations[2].GetEnumElement((int)dataStream.ReadUInt16());
        }

        /// <summary>
        /// Takes the nine fields of the structure from BuildStructureDescriptor by position. These
        /// indices follow that layout, not the ten-slot indexer: 0 and 1 are delays, 2 to 4 are
        /// operator bytes, 5 is the padding field and is not read, and 6 to 8 are the selectors.
        /// </summary>
        public LogicManagerValue(TextValue value, Obtanix.Sid.LogicManagerDescriptor descriptor)
        {
            // The delays are already in stored hundredths here, so no decimal shift is applied.
            this.DelayOn = value[0].AsUShort();
            this.DelayOff = value[1].AsUShort();

            byte temp = value[2].AsByte();
            UnaryOperator1 = (LogicManagerValue.UnaryOperator)(temp >> 4);
            BinaryOperator1 = (LogicManagerValue.BinaryOperator)(0x0F & temp);

            temp = value[3].AsByte();
            UnaryOperator2 = (LogicManagerValue.UnaryOperator)(temp >> 4);
            BinaryOperator2 = (LogicManagerValue.BinaryOperator)(0x0F & temp);

            temp = value[4].AsByte();
            UnaryOperator3 = (LogicManagerValue.UnaryOperator)(temp >> 4);

            // Selectors sit at structure positions 6, 7 and 8, whereas the indexer exposes them at
            // 7, 8 and 9.
            this.InputSelector1 = descriptor.InputEnumerations[0].GetEnumElement(value[6].AsInt());
            this.InputSelector2 = descriptor.InputEnumerations[1].GetEnumElement(value[7].AsInt());
            this.InputSelector3 = descriptor.InputEnumerations[2].GetEnumElement(value[8].AsInt());
        }

        /// <summary>
        /// Builds a copy of otherValue with the single field at logicFieldIndex replaced, using the
        /// indexer's numbering; otherValue itself is not modified.
        /// </summary>
        public LogicManagerValue(LogicManagerValue otherValue, Sid.LogicManagerDescriptor descriptor, UInt32 logicFieldIndex, IConvertible value)
            : this(otherValue)
        {
            this.SetFieldValue(logicFieldIndex, value, descriptor);
        }
#region Properties
        /// <summary>
        /// The properties are plain field accessors with no validation; the setters accept any
        /// value, including undefined enum values, which IsValid later reports as invalid.
        /// </summary>
        public Obtanix.Sid.Descriptors.EnumerationDescriptor.EnumerationElement InputSelector1
        {
            get
            {
                return this._inputSelector1;
            }
            set
            {
                this._inputSelector1 = value;
            }
        }

        public Obtanix.Sid.Descriptors.EnumerationDescriptor.EnumerationElement InputSelector2
        {
            get
            {
                return this._inputSelector2;
            }
            set
            {
                this._inputSelector2 = value;
            }
        }

        public Obtanix.Sid.Descriptors.EnumerationDescriptor.EnumerationElement InputSelector3
        {
            get
            {
                return this._inputSelector3;
            }
            set
            {
                this._inputSelector3 = value;
            }
        }

        public UnaryOperator UnaryOperator1
        {
            get
            {
                return this._unaryOperator1;
            }
            set
            {
                this._unaryOperator1 = value;
            }
        }

        public UnaryOperator UnaryOperator2
        {
            get
            {
                return this._unaryOperator2;
            }
            set
            {
                this._unaryOperator2 = value;
            }
        }

        public UnaryOperator UnaryOperator3
        {
            get
            {
                return this._unaryOperator3;
            }
            set
            {
                this._unaryOperator3 = value;
            }
        }

        public BinaryOperator BinaryOperator1
        {
            get
            {
                return this._binaryOperator1;
            }
            set
            {
                this._binaryOperator1 = value;
            }
        }

        public BinaryOperator BinaryOperator2
        {
            get
            {
                return this._binaryOperator2;
            }
            set
            {
                this._binaryOperator2 = value;
            }
        }

        public uint DelayOn
        {
            get
            {
                return this._delayOn;
            }
            set
            {
                this._delayOn = value;
            }
        }

        public uint DelayOff
        {
            get
            {
                return this._delayOff;
            }
            set
            {
                this._delayOff = value;
            }
        }

        /// <summary>
        /// Exposes the ten fields in a fixed order: 0 and 1 are the delays as boxed uint values, 2
        /// to 6 alternate the unary and binary operators, and 7 to 9 are the selectors.
        /// SetFieldValue uses the same numbering.
        /// </summary>
        public System.IConvertible this[uint i]
        {
            get
            {
                switch (i)
                {
                    case 0: return (IConvertible)DelayOn;
                    case 1: return (IConvertible)DelayOff;
                    // Operators are wrapped with their numeric value and member name, so for
                    // example Xor becomes (4, "Xor").
                    case 2: return new Obtanix.Sid.Descriptors.EnumerationConvertible((int)UnaryOperator1, UnaryOperator1.ToString());
                    case 3: return new Obtanix.Sid.Descriptors.EnumerationConvertible((int)BinaryOperator1, BinaryOperator1.ToString());
                    case 4: return new Obtanix.Sid.Descriptors.EnumerationConvertible((int)UnaryOperator2, UnaryOperator2.ToString());
                    case 5: return new Obtanix.Sid.Descriptors.EnumerationConvertible((int)BinaryOperator2, BinaryOperator2.ToString());
                    case 6: return new Obtanix.Sid.Descriptors.EnumerationConvertible((int)UnaryOperator3, UnaryOperator3.ToString());
                    // Selectors are wrapped with the element's own value and name, and this throws
                    // if the selector is null.
                    case 7: return new Obtanix.Sid.Descriptors.EnumerationConvertible(InputSelector1.Value, InputSelector1.Name);
                    case 8: return new Obtanix.Sid.Descriptors.EnumerationConvertible(InputSelector2.Value, InputSelector2.Name);
                    case 9: return new Obtanix.Sid.Descriptors.EnumerationConvertible(InputSelector3.Value, InputSelector3.Name);
                    // Any index from 10 upward lands here, matching FieldsLength.
                    default: throw new InvalidOperationException("Invalid logic index!!!");
                };
            }
        }
        #endregion

        #region ConvertMethods
        /// <summary>
        /// Returns false instead of throwing. The operators must be defined enum members. A
        /// selector must belong to its enumeration unless its unary operator is True or False, in
        /// which case that input is ignored. Both delays must pass IsValidDelay after being
        /// formatted back to text.
        /// </summary>
        public static bool IsValid(LogicManagerValue value, Sid.LogicManagerDescriptor descriptor)
        {
            bool retVal = true;

            // Any exception raised during the checks, for instance from a descriptor with fewer
            // than three input enumerations, turns the result into false through the catch.
            try
            {
                retVal &= Enum.IsDefined(typeof(UnaryOperator), value._unaryOperator1) &&
                          Enum.IsDefined(typeof(UnaryOperator), value._unaryOperator2) &&
                          Enum.IsDefined(typeof(UnaryOperator), value._unaryOperator3) &&
                          Enum.IsDefined(typeof(BinaryOperator), value._binaryOperator1) &&
                          Enum.IsDefined(typeof(BinaryOperator), value._binaryOperator2);

                // A True or False operator makes the result independent of the input, so a missing
                // or unknown selector is accepted in that case.
                if ((value._unaryOperator1 != UnaryOperator.True) &&
                    (value._unaryOperator1 != UnaryOperator.False))
                {
                    retVal &= descriptor.InputEnumerations[0].IsDefined(value._inputSelector1);
                }

                if ((value._unaryOperator2 != UnaryOperator.True) &&
                    (value._unaryOperator2 != UnaryOperator.False))
                {
                    retVal &= descriptor.InputEnumerations[1].IsDefined(value._inputSelector2);
                }
                if ((value._unaryOperator3 != UnaryOperator.True) &&
                    (value._unaryOperator3 != UnaryOperator.False))
                {
                    retVal &= descriptor.InputEnumerations[2].IsDefined(value._inputSelector3);
                }

                // The delay is round-tripped through text in the current culture, so the text
                // rules also set the numeric range. For example, 65535 becomes "655.35" and
                // passes, while 70000 becomes "700" and is then rejected as over 0xFFFF after the
                // shift.
                retVal &= LogicManagerValue.IsValidDelay(value.DelayOnAsString("g", CultureInfo.CurrentCulture.NumberFormat), CultureInfo.CurrentCulture);
                retVal &= LogicManagerValue.IsValidDelay(value.DelayOffAsString("g", CultureInfo.CurrentCulture.NumberFormat), CultureInfo.CurrentCulture);
            }
            catch
            {
                retVal = false;
            }

            return retVal;
        }
        #endregion

        #region Delay Methods
        /// <summary>
        /// Returns the stored hundredths as a decimal number, so 150 with format "g" becomes "1.5".
        /// </summary>
        public string DelayOnAsString(string format, IFormatProvider provider)
        {
            return LogicManagerValue.DelayAsString(this._delayOn, format, provider);
        }

        /// <summary>
        /// Validates the text before storing it. "1.5" in a culture that uses "." is stored as 150,
        /// and text that fails IsValidDelay throws ArgumentOutOfRangeException without changing the
        /// field.
        /// </summary>
        public void SetDelayOn(string newValue, CultureInfo cultureInfo)
        {
            if (LogicManagerValue.IsValidDelay(newValue, cultureInfo))
            {
                this._delayOn = LogicManagerValue.ParseDelay(newValue, cultureInfo.NumberFormat);
                return;
            }
            throw new ArgumentOutOfRangeException("newValue", newValue, "Invalid or out of range parameter.");
        }

        public string DelayOffAsString(string format, IFormatProvider provider)
        {
            return LogicManagerValue.DelayAsString(this._delayOff, format, provider);
        }

        /// <summary>
        /// Same rules and conversion as SetDelayOn, applied to the off delay.
        /// </summary>
        public void SetDelayOff(string newValue, CultureInfo cultureInfo)
        {
            if (LogicManagerValue.IsValidDelay(newValue, cultureInfo))
            {
                this._delayOff = LogicManagerValue.ParseDelay(newValue, cultureInfo.NumberFormat);
                return;
            }

            throw new ArgumentOutOfRangeException("newValue", newValue, "Invalid or out of range parameter.");
        }

        /// <summary>
        /// A full delay text is valid if it matches the partial pattern, is not empty or a lone
        /// decimal separator, and, after the two-place shift, is a whole number from 0 to 65535.
        /// For example, "655.35" gives 65535 and passes, while "700" gives 70000 and fails.
        /// </summary>
        public static bool IsValidDelay(string input, CultureInfo cultureInfo)
        {
            // The lone separator is rejected here because the partial pattern accepts it, since it
            // is a valid start of typing.
            if (string.IsNullOrEmpty(input) || input.Equals(cultureInfo.NumberFormat.NumberDecimalSeparator) || !IsValidPartialDelay(input, cultureInfo))
            {
                return false;
            }

            double delayOn;
            // The shift turns "1.5" into "150.0", so only whole hundredths reach the range check.
            if (!double.TryParse(ShiftDecimal(input, cultureInfo.NumberFormat), NumberStyles.Float, cultureInfo.NumberFormat, out delayOn))
            {
                return false;
            }
            // It must be 0 ... 65535 without fractional part.
            if ((delayOn > 0xFFFF) || (delayOn != (uint)delayOn))
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Checks if the partial input is a valid begin of a full time input.
        /// </summary>
        /// <param name="input">Input text to be checked.</param>
        /// <param name="cultureInfo">Current culture info used for the input.</param>
        /// <returns><code>true</code> if <paramref name="input"/> is a valid partial input; <code>false</code> otherwise.</returns>
        /// <remarks>Valid partial inputs for 123.45 are "1", "12", "123", "123.", "123.4", "123.45", ".", ".4", ".45".</remarks>
        public static bool IsValidPartialDelay(string input, CultureInfo cultureInfo)
        {
            // At most three integer digits and two fraction digits after the culture's separator.
            // Escaping the separator keeps a "." from matching any character; the anchors force a
            // whole-string match, so "1234" or "1.234" fail.
            string regex = "^"
                         + "\\d{0,3}"
                         + "(" + Regex.Escape(cultureInfo.NumberFormat.NumberDecimalSeparator) + "\\d{0,2})?"
                         + "$";
            return Regex.IsMatch(input, regex);
        }

        /// <summary>
        /// Normalises delay text by parsing it into hundredths and formatting it back, so "1.50"
        /// with "g" becomes "1.5". There is no validation here, and the double-to-uint cast
        /// truncates.
        /// </summary>
        public static string FormatDelay(string value, string formatInfo, IFormatProvider formatProvider)
        {
            return DelayAsString(ParseDelay(value, formatProvider), formatInfo, formatProvider);
        }

        /// <summary>
        /// Writes the nine-field layout that BuildStructureDescriptor describes and the DataStream
        /// constructor reads: two 16-bit delays, three operator bytes, one zero padding byte and
        /// three 16-bit selector values, 14 bytes in all.
        /// </summary>
        public void WriteToStream(DataStream dataStream)
        {
            dataStream.WriteUInt16((ushort)this._delayOn);
            dataStream.WriteUInt16((ushort)this._delayOff);

            // Packs the unary operator into the high nibble and the binary into the low one, so
            // NoOperator (1) with Or (2) gives 0x12.
            dataStream.WriteUInt8((byte)(((uint)this._unaryOperator1 << 4) | (uint)this._binaryOperator1));
            dataStream.WriteUInt8((byte)(((uint)this._unaryOperator2 << 4) | (uint)this._binaryOperator2));
            // The third byte carries only the third unary operator; its low nibble is always zero.
            dataStream.WriteUInt8((byte)(((uint)this._unaryOperator3 << 4)));
            dataStream.WriteUInt8((byte)0);

            // Selector values are narrowed to 16 bits to fit the layout.
            dataStream.WriteUInt16((ushort)this._inputSelector1.Value);
            dataStream.WriteUInt16((ushort)this._inputSelector2.Value);
            dataStream.WriteUInt16((ushort)this._inputSelector3.Value);
        }

        /// <summary>
        /// Renders the expression using the selector elements themselves as the input text.
        /// </summary>
        public override string ToString()
        {
            return this.ToString(this.InputSelector1, this.InputSelector2, this.InputSelector3);
        }

        /// <summary>
        /// Renders the expression with each input replaced by the display value of the localized
        /// enumeration at the same position. A null array falls back to the plain form, and a null
        /// selector gives an empty input.
        /// </summary>
        public string ToString(Obtanix.Localize.LocalizedEnumeration[] localizedInputEnums)
        {
            if (localizedInputEnums == null)
            {
                return this.ToString();
            }

            object input1Display = this.InputSelector1 == null ? null : localizedInputEnums[0].GetDisplayValue(this.InputSelector1.Name);
            object input2Display = this.InputSelector2 == null ? null : localizedInputEnums[1].GetDisplayValue(this.InputSelector2.Name);
            object input3Display = this.InputSelector3 == null ? null : localizedInputEnums[2].GetDisplayValue(this.InputSelector3.Name);
            return this.ToString(input1Display, input2Display, input3Display);
        }

        /// <summary>
        /// Builds "(u1 in1 b1 u2 in2) b2 u3 in3". Example: NoOperator on A, And, Not on B, Or, True
        /// on C gives "(A And Not B) Or True".
        /// </summary>
        private string ToString(object input1Display, object input2Display, object input3Display)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("(");
            AppendUnaryString(sb, this.UnaryOperator1, input1Display);
            sb.Append(" ");
            AppendBinaryString(sb, this.BinaryOperator1);
            AppendUnaryString(sb, this.UnaryOperator2, input2Display);
            sb.Append(") ");
            AppendBinaryString(sb, this.BinaryOperator2);
            AppendUnaryString(sb, this.UnaryOperator3, input3Display);
            return sb.ToString();
        }

        /// <summary>
        /// Appends the operator's member name plus a separating space.
        /// </summary>
        private void AppendBinaryString(StringBuilder strBuilder, BinaryOperator binaryOp)
        {
            strBuilder.Append(binaryOp);
            strBuilder.Append(" ");
        }

        /// <summary>
        /// NoOperator shows only the input, True and False show only the operator, and Not shows
        /// the operator, a space and the input.
        /// </summary>
        private void AppendUnaryString(StringBuilder strBuilder, UnaryOperator unaryOp, object inputValue)
        {
            if (unaryOp == UnaryOperator.NoOperator)
            {
                strBuilder.Append(inputValue);
            }
            else
            {
                strBuilder.Append(unaryOp);
                if (unaryOp != UnaryOperator.True && unaryOp != UnaryOperator.False)
                {
                    strBuilder.Append(" " + (inputValue == null ? null : inputValue.ToString()));
                }
            }
        }

        /// <summary>
        /// Parses delay text in the provider's format after the two-place shift and truncates it to
        /// uint, so "1.5" becomes 150. Any validation has to happen before this call.
        /// </summary>
        private static uint ParseDelay(string text, IFormatProvider provider)
        {
            return (uint)double.Parse(ShiftDecimal(text, NumberFormatInfo.GetInstance(provider)), provider);
        }

        /// <summary>
        /// Stored delays are hundredths, so dividing by 100 gives the displayed number.
        /// </summary>
        private static readonly double DELAY_MULTIPLIER = 100.0;
        private static string DelayAsString(uint delay, string format, IFormatProvider provider)
        {
            return (delay / DELAY_MULTIPLIER).ToString(format, provider);
        }

        /// <summary>
        /// Moves the decimal separator two places to the right by text edits, which avoids
        /// floating-point scaling. With ".", "1.5" becomes "1.500", then "1500", then "150.0". ".5"
        /// becomes "50.0", and "12", having no separator, becomes "1200".
        /// </summary>
        private static string ShiftDecimal(string floatText, NumberFormatInfo formatInfo)
        {
            // The two padded zeros ensure that at least two digits follow the separator before it
            // is moved.
            string tmp = floatText + "00";
            int loc = tmp.IndexOf(formatInfo.NumberDecimalSeparator);
            if (loc >= 0)
            {
                // Removing the separator and reinserting it two characters later is the same as
                // multiplying by 100.
                tmp = tmp.Remove(loc, 1).Insert(loc + 2, formatInfo.NumberDecimalSeparator);
            }
            return tmp;
        }
        #endregion

        /// <summary>
        /// Two values are equal only if they are of the same runtime type and all ten fields match.
        /// Selectors are compared with their own Equals.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || obj.GetType() != this.GetType())
            {
                return false;
            }

            LogicManagerValue other = (LogicManagerValue)obj;

            if (!(this._inputSelector1.Equals(other._inputSelector1)))
            {
                return false;
            }
            if (!(this._inputSelector2.Equals(other._inputSelector2)))
            {
                return false;
            }
            if (!(this._inputSelector3.Equals(other._inputSelector3)))
            {
                return false;
            }
            if (this._unaryOperator1 != other._unaryOperator1)
            {
                return false;
            }
            if (this._unaryOperator2 != other._unaryOperator2)
            {
                return false;
            }
            if (this._unaryOperator3 != other._unaryOperator3)
            {
                return false;
            }
            if (this._binaryOperator1 != other._binaryOperator1)
            {
                return false;
            }
            if (this._binaryOperator2 != other._binaryOperator2)
            {
                return false;
            }
            if (this._delayOn != other._delayOn)
            {
                return false;
            }
            if (this._delayOff != other._delayOff)
            {
                return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Describes the nine unsigned fields of the stream layout in order: 16, 16, 8, 8, 8, 8,
        /// 16, 16 and 16 bits. Any change to WriteToStream or to the readers has to be matched
        /// here.
        /// </summary>
        public static StructureDescriptor BuildStructureDescriptor()
        {
            return new StructureDescriptor(
                new List<IDataTypeDescriptor>(
                    new IDataTypeDescriptor[] 
                    {
                        new Obtanix.Sid.Descriptors.IntegerDescriptor(16, false),
                        new Obtanix.Sid.Descriptors.IntegerDescriptor(16, false),
                        new Obtanix.Sid.Descriptors.IntegerDescriptor(8, false),
                        new Obtanix.Sid.Descriptors.IntegerDescriptor(8, false),
                        new Obtanix.Sid.Descriptors.IntegerDescriptor(8, false),
                        new Obtanix.Sid.Descriptors.IntegerDescriptor(8, false),
                        new Obtanix.Sid.Descriptors.IntegerDescriptor(16, false),
                        new Obtanix.Sid.Descriptors.IntegerDescriptor(16, false),
                        new Obtanix.Sid.Descriptors.IntegerDescriptor(16, false)
                    }).ToArray());
        }

        /// <summary>
        /// Tests the three selector names, then the two binary operator names, then the three unary
        /// operator names, in that order, and returns each match. Equal names are returned again,
        /// so two And operators give "And" twice.
        /// </summary>
        public string[] GetMatchingValues(Regex regex)
        {
            List<string> values = new List<string>();

            if (regex.IsMatch(_inputSelector1.Name))
            {
                values.Add(_inputSelector1.Name);
            }

            if (regex.IsMatch(_inputSelector2.Name))
            {
                values.Add(_inputSelector2.Name);
            }

            if (regex.IsMatch(_inputSelector3.Name))
            {
                values.Add(_inputSelector3.Name);
            }

            if (regex.IsMatch(this._binaryOperator1.ToString()))
            {
                values.Add(this._binaryOperator1.ToString());
            }

            if (regex.IsMatch(this._binaryOperator2.ToString()))
            {
                values.Add(this._binaryOperator2.ToString());
            }

            if (regex.IsMatch(this._unaryOperator1.ToString()))
            { 
                values.Add(this._unaryOperator1.ToString()); 
            }

            if (regex.IsMatch(this._unaryOperator2.ToString()))
            { 
                values.Add(this._unaryOperator2.ToString()); 
            }

            if (regex.IsMatch(this._unaryOperator3.ToString()))
            { 
                values.Add(this._unaryOperator3.ToString()); 
            }

            return values.ToArray();
            #endregion
        }

        /// <summary>
        /// Sets one field using the indexer's numbering, converting the value according to that
        /// slot.
        /// </summary>
        private void SetFieldValue(UInt32 fieldIndex, IConvertible value, Sid.LogicManagerDescriptor descriptor)
        {
            switch (fieldIndex)
            {
                // This is an unboxing cast, so value has to be a boxed uint. Any other numeric
                // type throws InvalidCastException.
                case 0: DelayOn = (UInt32)value; break;
                case 1: DelayOff = (UInt32)value; break;
                // Operator slots go through the value's string form, so either a member name such
                // as "Nor" or its number as text is accepted.
                case 2: UnaryOperator1 = (LogicManagerValue.UnaryOperator)Enum.Parse(typeof(UnaryOperator), value.ToString()); break;
                case 3: BinaryOperator1 = (LogicManagerValue.BinaryOperator)Enum.Parse(typeof(BinaryOperator), value.ToString()); break;
                case 4: UnaryOperator2 = (LogicManagerValue.UnaryOperator)Enum.Parse(typeof(UnaryOperator), value.ToString()); break;
                case 5: BinaryOperator2 = (LogicManagerValue.BinaryOperator)Enum.Parse(typeof(BinaryOperator), value.ToString()); break;
                case 6: UnaryOperator3 = (LogicManagerValue.UnaryOperator)Enum.Parse(typeof(UnaryOperator), value.ToString()); break;
                // Selector slots turn the value's text into an enumeration value and then into its
                // element, the same way the descriptor constructor handles initial values.
                case 7:
                    InputSelector1 = descriptor.InputEnumerations[0].GetEnumElement(
                        descriptor.InputEnumerations[0].GetValue(new Obtanix.Sid.TextValue(value.ToString())));
                    break;
                case 8:
                    InputSelector2 =
                        descriptor.InputEnumerations[1].GetEnumElement(descriptor.InputEnumerations[1].GetValue(
                        new Obtanix.Sid.TextValue(value.ToString())));
                    break;
                case 9:
                    InputSelector3 =
                        descriptor.InputEnumerations[2].GetEnumElement(descriptor.InputEnumerations[2].GetValue(
                        new Obtanix.Sid.TextValue(value.ToString())));
                    break;
                // Indices beyond 9 throw instead of being ignored.
                default: throw new InvalidOperationException("Invalid logic index!!!");
            }
        }

    }

    /// <summary>
    /// Presents an output array together with its index arrays as one parameter. Flags, timestamps,
    /// change events and writes are derived from or passed on to the arrays held in the wrapped
    /// LookupTableValue.
    /// </summary>
    [Serializable]
    public class LookupTableParameter : ISerializable, IParameter
    {
        /// <summary>
        /// Most members reach through this value, so they throw if it is set to null; IsValued
        /// reports that case.
        /// </summary>
        private LookupTableValue _value;
        private Obtanix.Sid.Descriptors.LookupTableDescriptor _descriptor;
        /// <summary>
        /// Subscribers of Changed; only the subscription list is kept here, and the arrays are
        /// hooked through SignalChanged.
        /// </summary>
        private Action<IParameter> _changed;

        /// <summary>
        /// The arrays are packed into a new LookupTableValue; the descriptor is kept as given.
        /// </summary>
        public LookupTableParameter(Obtanix.Sid.Descriptors.LookupTableDescriptor descriptor,
                                    IArrayParameter outputArray,
                                    IArrayParameter[] indexArrayParameters)
        {
            _descriptor = descriptor;
            _value = new LookupTableValue(outputArray, indexArrayParameters);
        }

        /// <summary>
        /// Restores the two entries written by GetObjectData. The Changed subscriptions are not
        /// serialized, so the restored object starts with none.
        /// </summary>
        protected LookupTableParameter(SerializationInfo info, StreamingContext context)
        {
            _value = (LookupTableValue)info.GetValue("_value", typeof(LookupTableValue));
            this.Descriptor = (Obtanix.Sid.Descriptors.LookupTableDescriptor)info.GetValue("Descriptor", typeof(Obtanix.Sid.Descriptors.LookupTableDescriptor));
        }

        /// <summary>
        /// The key names "_value" and "Descriptor" must match the deserialization constructor.
        /// </summary>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_value", _value);
            info.AddValue("Descriptor", this.Descriptor);
        }

        #region IParameter Members
        /// <summary>
        /// The table is identified by the name of its output array.
        /// </summary>
        public Obtanix.Sid.Descriptors.ParameterName Name
        {
            get { return _value.OutputArray.Name; }
        }

        public Obtanix.Sid.Descriptors.LookupTableDescriptor Descriptor
        {
            get { return _descriptor; }
            set { _descriptor = value; }
        }

        public IArrayParameter OutputArray
        {
            get { return _value.OutputArray; }
        }

        public IArrayParameter[] IndexArrays
        {
            get { return _value.IndexArrays; }
        }

        public override string ToString()
        {
            return _value.OutputArray.ToString();
        }
        public LookupTableValue Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public bool IsValued
        {
            get { return _value != null; }
        }

        /// <summary>
        /// Compares values with Object.Equals, so two tables whose values are both null are equal,
        /// and a parameter of another type never is.
        /// </summary>
        public bool HasSameValueAs(IParameter other)
        {
            LookupTableParameter lookupTable = other as LookupTableParameter;
            return lookupTable != null &&
                   Object.Equals(this.Value, lookupTable.Value);
        }

        /// <summary>
        /// Comparable only to another lookup table that has the same number of index arrays, each
        /// comparable to the one at the same position.
        /// </summary>
        public bool IsComparableTo(IParameter otherParam)
        {
            if (!(otherParam is LookupTableParameter) ||
                !(this.IndexArrays.Length.Equals(((LookupTableParameter)otherParam).IndexArrays.Length)))
            {
                return false;
            }

            // The loop bound comes from this table's descriptor, and the count check above applies
            // to IndexArrays.
            for (Int32 i = 0; i < this.Descriptor.IndexArrayDescriptors.Length; ++i)
            {
                if (!this.IndexArrays[i].IsComparableTo(((LookupTableParameter)otherParam).IndexArrays[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Writeable only when every array of the table is.
        /// </summary>
        public bool IsWriteable
        {
            get { return _value.Arrays.All(arrayParameter => arrayParameter.IsWriteable); }
        }

        /// <summary>
        /// Any array that is still writing marks the whole table as writing.
        /// </summary>
        public bool IsWriting
        {
            get { return _value.Arrays.Any(arrayParameter => arrayParameter.IsWriting); }
        }

        /// <summary>
        /// Passes the abort to every array, whether or not it is writing.
        /// </summary>
        public void AbortWriteRequest()
        {
            foreach (IArrayParameter arrayParameter in _value.Arrays)
            {
                arrayParameter.AbortWriteRequest();
            }
        }

        public bool IsHidden
        {
            get { return _descriptor.IsHidden; }
        }

        /// <summary>
        /// Restricted when any array of the table is.
        /// </summary>
        public bool IsReadRestricted
        {
            get { return _value.Arrays.Any(arrayParameter => arrayParameter.IsReadRestricted); }
        }

        /// <summary>
        /// Like read restriction, one restricted array restricts writing for the whole table.
        /// </summary>
        public bool IsWriteRestricted
        {
            get { return _value.Arrays.Any(arrayParameter => arrayParameter.IsWriteRestricted); }
        }

        /// <summary>
        /// Names of the parameters that act as the table's inputs; IsCompatibleWith compares these.
        /// </summary>
        public Obtanix.Sid.Descriptors.ParameterName[] InputParameterNames
        {
            get
            {
                if (this._descriptor != null)
                {
                    return this._descriptor.InputParameterNames;
                }
                return new ParameterName[2];//just return an array of length2 with empty name
            }
        }

        #region IExportable Members

        /// <summary>
        /// Export is handled entirely by the wrapped value.
        /// </summary>
        public void Export(IExportFormatter formatter, string numberFormat, System.Globalization.CultureInfo cultureInfo)
        {
            _value.Export(formatter, numberFormat, cultureInfo);
        }
        #endregion

        /// <summary>
        /// The latest update time among the output array and the index arrays.
        /// </summary>
        public DateTime ValueUpdatedTime
        {
            get
            {
                DateTime retVal = _value.OutputArray.ValueUpdatedTime;

                foreach (IArrayParameter arrayParameter in _value.IndexArrays)
                {
                    if (retVal < arrayParameter.ValueUpdatedTime)
                    {
                        retVal = arrayParameter.ValueUpdatedTime;
                    }
                }

                return retVal;
            }
            // Stamps the same time on the output array and every index array.
            set
            {
                _value.OutputArray.ValueUpdatedTime = value;

                foreach (IArrayParameter arrayParameter in _value.IndexArrays)
                {
                    arrayParameter.ValueUpdatedTime = value;
                }
            }
        }

        /// <summary>
        /// A table cannot be polled as a unit; both polling calls throw.
        /// </summary>
        public void AddToPollingGroup(IParameterPollingGroup pollingGroup, object user)
        {
            throw new InvalidOperationException("Cannot add LookupTableParameter to a polling group");
        }

        public void RemoveFromPollingGroup(IParameterPollingGroup pollingGroup, object user)
        {
            throw new InvalidOperationException("Cannot remove LookupTableParameter to a polling group");
        }

        /// <summary>
        /// A table never reports matching values, unlike the logic value's version.
        /// </summary>
        public string[] GetMatchingValues(Regex regex)
        {
            return new string[] { };
        }

        /// <summary>
        /// The first subscription hooks SignalChanged onto every array, and removing the last
        /// subscriber unhooks it. Adds and removes should therefore be balanced.
        /// </summary>
        public event Action<IParameter> Changed
        {
            add
            {
                // Adding a null handler leaves the list empty, so the arrays are hooked only when
                // a real first subscriber arrives.
                bool hadNone = _changed == null;
                _changed += value;
                if (hadNone && _changed != null)
                {
                    _value.OutputArray.Changed += this.SignalChanged;

                    foreach (IArrayParameter indexArray in _value.IndexArrays)
                    {
                        indexArray.Changed += this.SignalChanged;
                    }
                }
            }
            remove
            {
                // The arrays are unhooked only when a removal empties the list.
                bool hadAny = _changed != null;
                _changed -= value;
                if (hadAny && _changed == null)
                {
                    _value.OutputArray.Changed -= this.SignalChanged;

                    foreach (IArrayParameter indexArray in _value.IndexArrays)
                    {
                        indexArray.Changed -= this.SignalChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Raises Changed with the table as sender, whichever array actually changed.
        /// </summary>
        private void SignalChanged(IParameter parameter)
        {
            if (_changed != null)
            {
                _changed(this);
            }
        }

        /// <summary>
        /// True only when the output array and every index array all have changes; one unchanged
        /// array makes it false.
        /// </summary>
        public bool HasChanges
        {
            get
            {
                bool allHaveChanges = this._value.OutputArray.HasChanges;

                foreach (IArrayParameter indexArray in _value.IndexArrays)
                {
                    allHaveChanges &= indexArray.HasChanges;
                }

                return allHaveChanges;
            }
        }

        #endregion

        #region IParameter Members


        /// <summary>
        /// Copies the arrays one after another into the same table of the other document. The
        /// write succeeds when every array was written.
        /// </summary>
        public void WriteValue(Obtanix.DataAccess.IParameterDocument parameterDocument, WriteFinishedDelegate writeFinished)
        {
            // The target document must contain a table with this name; otherwise
            // writeFinished(false) is called at once and no array is written.
            if (parameterDocument.GetTableParameter(Name) == null)
            {
                System.Diagnostics.Trace.WriteLine(String.Format("Lookup table {0} could not be written because it could not be found.", Name));
                writeFinished(false);
                return;
            }
            // Starts the chain at the first array with success assumed.
            WriteArrays(parameterDocument, 0, true, writeFinished);
        }

        /// <summary>
        /// Writes one array and continues from its completion callback, so the next write starts
        /// only after the previous one finishes. A failure does not stop the chain: with three
        /// arrays where the second fails, all three are written and writeFinished(false) is called.
        /// </summary>
        private void WriteArrays(IParameterDocument parameterDocument, int arrayIndex, bool succeeded, WriteFinishedDelegate writeFinished)
        {
            IArrayParameter[] arrays = _value.Arrays;
            // Past the last array the combined result is reported. An empty array list reports the
            // initial succeeded value right away.
            if (arrayIndex == arrays.Length)
            {
                writeFinished(succeeded);
                return;
            }
            // The success flag accumulates with &&, so a single failure makes the final result
            // false.
            arrays[arrayIndex].WriteValue(parameterDocument,
                arraySucceeded => WriteArrays(parameterDocument, arrayIndex + 1, succeeded && arraySucceeded, writeFinished));
        }

        /// <summary>
        /// Passes the handler to every array, so it receives each array's updates directly and is
        /// not called with the table as sender.
        /// </summary>
        public event Action<IUpdateValue> ValueUpdated
        {
            add
            {
                foreach (IArrayParameter arrayParameter in _value.Arrays)
                {
                    arrayParameter.ValueUpdated += value;
                }
            }
            remove
            {
                foreach (IArrayParameter arrayParameter in _value.Arrays)
                {
                    arrayParameter.ValueUpdated -= value;
                }
            }
        }

        #endregion

        #region ILookupTableParameter Members

        /// <summary>
        /// Checks in one direction only. The output names must be equal, and every input parameter
        /// name and index array name of other must also appear in this table. This table may have
        /// more.
        /// </summary>
        public bool IsCompatibleWith(LookupTableParameter other)
        {
            if (!other.OutputArray.Name.Equals(this.OutputArray.Name))
            {
                return false;
            }
            
            // Each input name of other is searched linearly among this table's input names.
            foreach(var otherInputParam in other.InputParameterNames)
            {
                bool found = false;
                foreach(var inputParam in this.InputParameterNames)
                {
                    if(inputParam.Equals(otherInputParam))
                    {
                        found = true;
                        break;
                    }
                }

                if(!found)
                {
                    return false;
                }
            }

            // Index arrays are matched by name only; order and count are ignored.
            foreach (var otherIndexArray in other.IndexArrays)
            {
                bool found = false;
                foreach (var array in this.IndexArrays)
                {
                    if (array.Name.Equals(otherIndexArray.Name))
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    return false;
                }
            }

            return true;
        }
        #endregion
    }
}
