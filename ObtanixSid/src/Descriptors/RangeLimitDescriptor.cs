using System;
using System.Collections;
using System.Diagnostics;
using System.Xml;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// One end of a parameter's range: a constant, or the value of another parameter. A SID
    /// Minimum or Maximum element holds the constant as its text, or has an Inclusive attribute
    /// and a Constant or ParameterValue child.
    /// </summary>
    [Serializable]
    public class RangeLimitDescriptor
    {
        private readonly bool _inclusive;
        private readonly TextValue _constantValue;
        private readonly ParameterName _parameterName;

        public RangeLimitDescriptor(bool inclusive, TextValue constantValue)
            : this(inclusive, constantValue, null)
        {
        }

        public RangeLimitDescriptor(bool inclusive, TextValue constantValue, ParameterName parameterName)
        {
            _inclusive = inclusive;
            _constantValue = constantValue;
            _parameterName = parameterName;
        }

        /// <summary>
        /// Null for an element of another shape, which is traced.
        /// </summary>
        public static RangeLimitDescriptor Parse(XmlNode rangeLimitNode, string name, IDataTypeDescriptor dataTypeDescriptor)
        {
            if (rangeLimitNode.Attributes.Count < 1)
            {
                return new RangeLimitDescriptor(true, new TextValue(rangeLimitNode.InnerText));
            }
            XmlAttribute inclusive = rangeLimitNode.Attributes["Inclusive"];
            XmlNode limitNode = rangeLimitNode.FirstChild;
            if (limitNode != null && limitNode.Name.Equals("Constant"))
            {
                return new RangeLimitDescriptor(inclusive == null || XmlConvert.ToBoolean(inclusive.Value), new TextValue(limitNode.InnerText));
            }
            if (limitNode != null && limitNode.Name.Equals("ParameterValue"))
            {
                return new RangeLimitDescriptor(inclusive == null || XmlConvert.ToBoolean(inclusive.Value), null, new ParameterName(limitNode.InnerText));
            }
            Trace.WriteLine(string.Format("Invalid {0} of {1} ({2}) in SID file.", rangeLimitNode.Name, name, dataTypeDescriptor), "SID Parser");
            return null;
        }

        public bool Inclusive => _inclusive;

        public TextValue ConstantValue => _constantValue;

        public ParameterName ParameterName => _parameterName;

        public bool IsConstant => _constantValue != null;

        /// <summary>
        /// False when the limit names a parameter that the table does not hold.
        /// </summary>
        public bool ValidateDependencies(IDictionary parameterDescriptors)
        {
            return IsConstant || parameterDescriptors.Contains(_parameterName);
        }

        public override bool Equals(object obj)
        {
            RangeLimitDescriptor other = obj as RangeLimitDescriptor;
            return other != null && other._inclusive == _inclusive && Equals(other._constantValue, _constantValue) &&
                   Equals(other._parameterName, _parameterName);
        }

        public override int GetHashCode() => (_constantValue?.GetHashCode() ?? _parameterName?.GetHashCode() ?? 0) + (_inclusive ? 1 : 0);

        public override string ToString() => IsConstant ? _constantValue.ToString() : _parameterName?.ToString();
    }
}
