using System;
using System.Globalization;
using System.Xml;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// A linear scaling, value * Multiplier + Offset. A computed parameter's SID Expression element
    /// reads "Base.Parameter 2 0.5" (the base parameter, then multiplier and offset); an array's
    /// reads "2 0.5".
    /// </summary>
    [Serializable]
    public class ExpressionDescriptor
    {
        private readonly ParameterName _parameterName;
        private readonly double _multiplier = 1;
        private readonly double _offset;

        /// <summary>
        /// The scaling that changes nothing.
        /// </summary>
        public ExpressionDescriptor()
        {
        }

        /// <summary>
        /// The base parameter's value unchanged.
        /// </summary>
        public ExpressionDescriptor(string parameterName)
        {
            _parameterName = new ParameterName(parameterName);
        }

        /// <summary>
        /// Throws FormatException when the text is not of the forms above.
        /// </summary>
        public ExpressionDescriptor(XmlNode expressionNode)
        {
            string[] parts = expressionNode.InnerText.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 2 || parts.Length > 3)
            {
                throw new FormatException(string.Format("Invalid Expression ({0}) in SID file.", expressionNode.InnerText));
            }
            if (parts.Length == 3)
            {
                _parameterName = new ParameterName(parts[0]);
            }
            _multiplier = XmlConvert.ToDouble(parts[parts.Length - 2]);
            _offset = XmlConvert.ToDouble(parts[parts.Length - 1]);
        }

        /// <summary>
        /// The base parameter of a computed parameter; null for an array's scaling.
        /// </summary>
        public ParameterName ParameterName => _parameterName;

        public double Multiplier => _multiplier;

        public double Offset => _offset;

        public bool HasAnEffect => _multiplier != 1 || _offset != 0;

        public double Evaluate(TextValue value) => value.AsDouble() * _multiplier + _offset;

        public TextValue Evaluate(TextValue value, string numberFormat, CultureInfo cultureInfo)
        {
            return new TextValue(Evaluate(value).ToString(string.IsNullOrEmpty(numberFormat) ? "R" : numberFormat, cultureInfo), cultureInfo);
        }

        /// <summary>
        /// The base (device) value that gives the value, rounded to the device type; throws
        /// ArgumentOutOfRangeException when the device type cannot hold it.
        /// </summary>
        public TextValue InverseEvaluate(TextValue value, CultureInfo cultureInfo, IDataTypeDescriptor deviceDataType)
        {
            double baseValue = (value.AsDouble() - _offset) / _multiplier;
            TextValue result;
            try
            {
                result = new TextValue(deviceDataType.FormatValue(baseValue, cultureInfo), cultureInfo);
            }
            catch (OverflowException)
            {
                result = null;
            }
            if (result == null || !deviceDataType.CanParse(result))
            {
                throw new ArgumentOutOfRangeException("value", value.AsString(), "The value is outside the device type's range.");
            }
            return result;
        }

        public override bool Equals(object obj)
        {
            ExpressionDescriptor other = obj as ExpressionDescriptor;
            return other != null && Equals(other._parameterName, _parameterName) && other._multiplier == _multiplier && other._offset == _offset;
        }

        public override int GetHashCode() => _multiplier.GetHashCode() ^ _offset.GetHashCode();
    }
}
