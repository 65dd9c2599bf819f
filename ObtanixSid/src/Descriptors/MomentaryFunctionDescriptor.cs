using System;
using System.Collections;
using System.Xml;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// A function that runs while a button is held: InvokeValue is written to the invoke
    /// parameter, and DefaultValue when the button is released or TimeoutTime seconds pass.
    /// &lt;MomentaryFunction Name="..." InvokeValue="true" DefaultValue="false" TimeoutTime="2"&gt;
    /// with an InvokeDataItem; MomentaryBooleanFunction is the same. Without DefaultValue a
    /// boolean function stops with the opposite of InvokeValue.
    /// </summary>
    [Serializable]
    public class MomentaryFunctionDescriptor : FunctionDescriptorBase
    {
        private string _invokeValue;
        private string _defaultValue;
        private float _timeoutTime;

        public MomentaryFunctionDescriptor(string schemaVersion, XmlNode functionNode, IDictionary enumerationDescriptors)
            : base(schemaVersion, functionNode, enumerationDescriptors)
        {
            if (_invokeValue == null || _timeoutTime <= 0)
            {
                throw new FormatException(string.Format("Missing InvokeValue or TimeoutTime in function ({0}) in SID file.", Name));
            }
            if (_defaultValue == null && InvokeParameterDescriptor.DataTypeDescriptor is BooleanDescriptor)
            {
                _defaultValue = XmlConvert.ToString(!SidXml.ToBoolean(_invokeValue));
            }
        }

        public static void Parse(string schemaVersion, XmlNode functionNode, IDictionary functionDescriptors, IDictionary enumerationDescriptors)
        {
            Add(functionDescriptors, () => new MomentaryFunctionDescriptor(schemaVersion, functionNode, enumerationDescriptors));
        }

        protected override bool ParseAttribute(XmlAttribute attribute)
        {
            switch (attribute.Name)
            {
                case "InvokeValue": _invokeValue = attribute.Value; return true;
                case "DefaultValue": _defaultValue = attribute.Value; return true;
                case "TimeoutTime": _timeoutTime = XmlConvert.ToSingle(attribute.Value); return true;
                default: return false;
            }
        }

        public string InvokeValue => _invokeValue;

        public string DefaultValue => _defaultValue;

        /// <summary>
        /// Seconds.
        /// </summary>
        public float TimeoutTime => _timeoutTime;
    }
}
