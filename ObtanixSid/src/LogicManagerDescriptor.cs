/*
 * Parses one LogicManager element into a descriptor for the device's three-input logic. The
 * descriptor records which enumeration each input is chosen from and the initial value of every
 * input, operator and delay. Parse runs the private constructor inside SidXml.Parse and adds the
 * result to the logic manager table under its prefixed name. The constructor collects child
 * elements in document order, so the first Input, UnaryOperator or BinaryOperator element becomes
 * number 1, and then checks the counts. Initial values are kept as raw strings, and
 * AllowSettingsCreationFromDefaultValues decides whether they are complete enough for a setting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Sid
{
    /// <summary>
    /// A logic manager: the device evaluates "(input1 op1 input2) op2 input3", each input chosen
    /// from an enumeration and passed through a unary operator, with on and off delays. In a SID:
    /// &lt;LogicManager Name="LM1" Access="ReadWrite" DelayOnText="On delay" DelayOffText="Off delay" DelayUnits="s"&gt;
    /// with CommunicationProperties, Security, three &lt;Input Enumeration="..." InitialValue="..."/&gt;,
    /// three &lt;UnaryOperator InitialValue="NoOperator"/&gt;, two &lt;BinaryOperator InitialValue="And"/&gt;,
    /// &lt;DelayOn InitialValue="0"/&gt; and &lt;DelayOff InitialValue="0"/&gt; (in hundredths).
    /// </summary>
    [Serializable]
    public class LogicManagerDescriptor : IParameterDescriptor
    {
        private readonly ParameterName _name;
        private readonly AccessType _access;
        private readonly int _readSecurityLevel;
        private readonly int _writeSecurityLevel;
        /// <summary>
        /// Parallel lists: index i of _inputEnumerations and of _inputInitialValues describes input
        /// i+1.
        /// </summary>
        private readonly List<EnumerationDescriptor> _inputEnumerations = new List<EnumerationDescriptor>();
        private readonly List<string> _inputInitialValues = new List<string>();
        private readonly List<string> _unaryInitialValues = new List<string>();
        private readonly List<string> _binaryInitialValues = new List<string>();
        private readonly string _delayOnInitialValue;
        private readonly string _delayOffInitialValue;

        private LogicManagerDescriptor(XmlNode logicManagerNode, IDictionary enumerationDescriptors, string namePrefix)
        {
            string name = SidXml.Attribute(logicManagerNode, "Name", null);
            if (name == null)
            {
                throw new FormatException("Missing Name attribute in LogicManager in SID file.");
            }
            // With the default null prefix, the concatenation gives just the Name attribute.
            _name = new ParameterName(namePrefix + name);
            XmlNode accessNode = logicManagerNode.Attributes["Access"];
            // Without an Access attribute, a logic manager is ReadWrite.
            _access = accessNode == null ? AccessType.ReadWrite : AccessTypeFunctions.Parse(accessNode, "LogicManager " + _name);
            DelayOnText = SidXml.Attribute(logicManagerNode, "DelayOnText", "Delay On");
            DelayOffText = SidXml.Attribute(logicManagerNode, "DelayOffText", "Delay Off");
            DelayUnits = SidXml.Attribute(logicManagerNode, "DelayUnits", string.Empty);
            foreach (XmlNode node in logicManagerNode.ChildNodes)
            {
                // Read for every child before the switch; children that have no InitialValue
                // attribute, such as CommunicationProperties, ignore the null.
                string initialValue = SidXml.Attribute(node, "InitialValue", null);
                switch (node.Name)
                {
                    case "CommunicationProperties": CommunicationProperties = CommunicationProperties.Parse(node); break;
                    case "Security": SidXml.ParseSecurity(node, ref _readSecurityLevel, ref _writeSecurityLevel, "LogicManager " + _name); break;
                    case "Input":
                        // A missing Enumeration attribute looks up an empty name; a result that is
                        // not an EnumerationDescriptor becomes null here and is rejected.
                        EnumerationDescriptor enumeration = enumerationDescriptors[new ParameterName(SidXml.Attribute(node, "Enumeration", string.Empty))] as EnumerationDescriptor;
                        if (enumeration == null)
                        {
                            throw new FormatException(string.Format("Unknown input enumeration in LogicManager ({0}).", _name));
                        }
                        _inputEnumerations.Add(enumeration);
                        _inputInitialValues.Add(initialValue);
                        break;
                    case "UnaryOperator": _unaryInitialValues.Add(initialValue); break;
                    case "BinaryOperator": _binaryInitialValues.Add(initialValue); break;
                    case "DelayOn": _delayOnInitialValue = initialValue; break;
                    case "DelayOff": _delayOffInitialValue = initialValue; break;
                    default: Trace.WriteLine(string.Format("Unsupported element ({0}) in LogicManager ({1}) in SID file.", node.Name, _name), "SID Parser"); break;
                }
            }
            // Exactly three inputs are required, but fewer operators are allowed; a missing
            // operator later reads as null through InitialValue.
            if (CommunicationProperties == null || _inputEnumerations.Count != 3 || _unaryInitialValues.Count > 3 || _binaryInitialValues.Count > 2)
            {
                throw new FormatException(string.Format("LogicManager ({0}) needs communication properties, three inputs, at most three unary and two binary operators.", _name));
            }
        }

        /// <summary>
        /// Adds the logic manager under its name; a malformed one is traced and left out.
        /// </summary>
        public static void Parse(XmlNode logicManagerNode, IDictionary logicManagerDescriptors, IDictionary enumerationDescriptors, string namePrefix = null)
        {
            SidXml.Parse("LogicManager", () =>
            {
                LogicManagerDescriptor descriptor = new LogicManagerDescriptor(logicManagerNode, enumerationDescriptors, namePrefix);
                logicManagerDescriptors.Add(descriptor.Name, descriptor);
            });
        }

        public ParameterName Name => _name;

        public CommunicationProperties CommunicationProperties { get; private set; }

        public int ReadSecurityLevel => _readSecurityLevel;

        public int WriteSecurityLevel => _writeSecurityLevel;

        public bool IsHidden => AccessTypeFunctions.IsHidden(_access);

        public bool IsReadOnly => AccessTypeFunctions.IsReadOnly(_access);

        public bool SupportsTextSearch => true;

        /// <summary>
        /// The enumerations the three inputs are chosen from.
        /// </summary>
        public EnumerationDescriptor[] InputEnumerations => _inputEnumerations.ToArray();

        /// <summary>
        /// Indexing cannot go out of range, because the constructor throws unless there are exactly
        /// three inputs; the value itself can still be null.
        /// </summary>
        public string InputSelector1InitialValue => _inputInitialValues[0];
        public string InputSelector2InitialValue => _inputInitialValues[1];
        public string InputSelector3InitialValue => _inputInitialValues[2];
        public string UnaryOperator1InitialValue => InitialValue(_unaryInitialValues, 0);
        public string UnaryOperator2InitialValue => InitialValue(_unaryInitialValues, 1);
        public string UnaryOperator3InitialValue => InitialValue(_unaryInitialValues, 2);
        public string BinaryOperator1InitialValue => InitialValue(_binaryInitialValues, 0);
        public string BinaryOperator2InitialValue => InitialValue(_binaryInitialValues, 1);
        public string DelayOnInitialValue => _delayOnInitialValue;
        public string DelayOffInitialValue => _delayOffInitialValue;

        public string DelayOnText { get; private set; }
        public string DelayOffText { get; private set; }
        public string DelayUnits { get; private set; }

        /// <summary>
        /// Gives null for an operator the SID left out, for example index 2 when only two
        /// UnaryOperator elements were present.
        /// </summary>
        private static string InitialValue(List<string> initialValues, int index) => index < initialValues.Count ? initialValues[index] : null;

        /// <summary>
        /// A setting can be created from defaults only when every field has an initial value.
        /// </summary>
        public bool AllowSettingsCreationFromDefaultValues
        {
            get
            {
                // A descriptor that is not a setting always passes. A setting needs all three
                // input values, exactly three unary and two binary operators, and both delays, all
                // non-null; with only two UnaryOperator elements it returns false.
                return !AccessTypeFunctions.IsSetting(_access) ||
                       (_inputInitialValues.All(value => value != null) && _unaryInitialValues.Count == 3 && _binaryInitialValues.Count == 2 &&
                        _unaryInitialValues.Concat(_binaryInitialValues).All(value => value != null) &&
                        _delayOnInitialValue != null && _delayOffInitialValue != null);
            }
        }

        public override string ToString() => _name.DisplayName;
    }
}
