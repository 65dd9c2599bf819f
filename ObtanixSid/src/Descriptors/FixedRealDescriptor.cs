/*
 * Describes a signed fixed-point number held on the wire as a signed integer count of resolution
 * steps, where one step is 2 to the power of -FractionSize. Reading multiplies the raw signed
 * value by the resolution and writing divides by it. The remaining overrides supply the range,
 * rounding and text format for NumericDescriptor.
 */
using System;
using Obtanix.Utility;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// A signed fixed-point number: WholeSize integer bits and FractionSize fraction bits, so 8.8
    /// holds -128 to 127.99609375 in steps of 1/256.
    /// </summary>
    [Serializable]
    public class FixedRealDescriptor : NumericDescriptor
    {
        private readonly int _wholeSize;
        private readonly int _fractionSize;

        public FixedRealDescriptor(int wholeSize, int fractionSize)
        {
            CheckSize(wholeSize + fractionSize);
            _wholeSize = wholeSize;
            _fractionSize = fractionSize;
        }

        public int WholeSize => _wholeSize;

        public int FractionSize => _fractionSize;

        private double Resolution => Math.Pow(2, -_fractionSize);

        /// <summary>
        /// Whole and fraction bits together give the size, so 8.8 takes 16 bits, which is 2 bytes.
        /// </summary>
        public override int ByteCount => (_wholeSize + _fractionSize) / 8;

        protected override double MinimumValue => -Math.Pow(2, _wholeSize - 1);

        protected override double MaximumValue => Math.Pow(2, _wholeSize - 1) - Resolution;

        /// <summary>
        /// Rounds to the nearest step, with halves going away from zero: with 8.8, a value of
        /// 0.001953125, which is half a step, becomes 0.00390625.
        /// </summary>
        protected override double Quantize(double number) => Math.Round(number / Resolution, MidpointRounding.AwayFromZero) * Resolution;

        protected override string FormatNumber(double number, string numberFormat, IFormatProvider provider)
        {
            return number.ToString(string.IsNullOrEmpty(numberFormat) ? "R" : numberFormat, provider);
        }

        protected override void WriteNumber(double number, DataStream dataStream)
        {
            // Convert.ToInt64 rounds a half step to even, unlike Quantize; an exact step such as
            // 1.5 in 8.8 is written as raw 384.
            WriteRaw(dataStream, ByteCount, true, Convert.ToInt64(number / Resolution));
        }

        /// <summary>
        /// In 8.8, raw -256 reads back as -1.0.
        /// </summary>
        protected override double ReadNumber(DataStream dataStream) => ReadRaw(dataStream, ByteCount, true) * Resolution;

        protected override byte ServlinkTypeId => (byte)(_wholeSize == 8 ? 50 : 48);

        public override bool Equals(object obj)
        {
            FixedRealDescriptor other = obj as FixedRealDescriptor;
            return other != null && other._wholeSize == _wholeSize && other._fractionSize == _fractionSize;
        }

        /// <summary>
        /// Equal descriptors get equal hashes, and every fraction size below 64 gives a distinct
        /// hash.
        /// </summary>
        public override int GetHashCode() => _wholeSize * 64 + _fractionSize;

        public override string ToString() => "Fixed" + _wholeSize + "x" + _fractionSize;
    }
}
