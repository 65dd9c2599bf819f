/*
 * Describes a momentary function: a Boolean parameter written with the invoke value to start it
 * and the default value to stop it, plus a timeout. Instances come from a SID project XML element
 * through Parse and the parsing constructor, or are built directly, and the invoke parameter's
 * descriptor is shared through a dictionary keyed by parameter name. Validate reports problems to
 * a message sink, and Write emits a MomentaryFunction element with the invoke data item nested
 * inside.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.SidBuilder.Editors;
using Obtanix.ToolKit.SidBuilder.SidWriter;
using System.Collections.Generic;
using System.Collections;

namespace Obtanix.ToolKit.SidBuilder.Specification.Descriptors
{
    [TypeConverter(typeof(FunctionDescriptorConverter))]
    class MomentaryFunctionDescriptor : IFunctionDescriptor
    {
        #region Fields...
        private ParameterName _name;
        private SpecItemDescriptor _invokeParameterDescriptor;
        private string _invokeValue;
        private string _defaultValue;
        /// <summary>
        /// Stays 0 unless set; the parsing constructor rejects 0 or less.
        /// </summary>
        private float _timeoutTime;

        #endregion
        #region IFunctionDescriptor members...

        /// <summary>
        /// Adds the parsed function under its name. A FormatException is traced and the function
        /// left out; other exceptions, such as ArgumentException from a duplicate name or a
        /// non-Boolean invoke parameter, reach the caller.
        /// </summary>
        public static void Parse(string schemaVersion, XmlNode functionNode, IDictionary functionDescriptors,
                                 Dictionary<ParameterName, SpecItemDescriptor> functionParameterDescriptors)
        {
            try
            {
                MomentaryFunctionDescriptor descriptor = new MomentaryFunctionDescriptor(schemaVersion, functionNode,
                                                                                     functionParameterDescriptors);

                functionDescriptors.Add(descriptor.Name, descriptor);

            }
            catch (FormatException e)
            {
                Trace.WriteLine("FormatException in MomentaryFunctionDescriptor: " + e.Message);
            }

        }


        public MomentaryFunctionDescriptor(string schemaVersion, XmlNode functionNode,
                                           Dictionary<ParameterName, SpecItemDescriptor> functionParameterDescriptors)
        {
            // Filled by DataItemParser with the spec item descriptors parsed from InvokeDataItem
            // children.
            IDictionary invokeDataItem = new Hashtable();


            foreach (XmlNode attribute in functionNode.Attributes)
            {
                // _name is set only once Name is reached, so traces for attributes before it show
                // a blank name.
                if (attribute.Name.Equals("Name")) _name = new ParameterName(attribute.Value);
                else if (attribute.Name.Equals("DefaultValue")) _defaultValue = attribute.Value;
                else if (attribute.Name.Equals("InvokeValue")) _invokeValue = attribute.Value;
                else if (attribute.Name.Equals("TimeoutTime")) _timeoutTime = XmlConvert.ToSingle(attribute.Value);
                else
                    Trace.WriteLine(
                        string.Format("Unexpected attribute ({0}) in Function ({1}) in SID Project file.",
                                      attribute.Name, _name), "SID Parser");

            }

            foreach (XmlNode childNode in functionNode.ChildNodes)
            {
                if (childNode.Name.Equals("InvokeDataItem"))
                {

                    DataItemParser parser = new DataItemParser(schemaVersion, childNode, null,
                        invokeDataItem, null,
                        null);
                    parser.ParseDataItem();
                }
                else
                    Trace.WriteLine(
                        string.Format("Unexpected child node ({0}) in Function ({1}) in SID Project file.",
                                      childNode.Name, _name), "SID Parser");

            }

            // Needs a name, at least one invoke data item, an invoke value, a positive timeout and
            // Boolean-parsable values; DefaultValue may be missing here because it is derived
            // below for Boolean parameters.
            if ((_name == null) || (invokeDataItem.Count < 1) ||
                (_invokeValue == null) || (_timeoutTime <= 0) || !IsValid)
            {
                Trace.WriteLine(string.Format("Missing attribute(s) in Function definition for {0} in SID Project file.",
                                              _name), "SID Parser");
                throw new FormatException(
                    string.Format("Missing attribute(s) in Function definition for {0} in SID Project file.", _name));
            }

            // Takes the first value the Hashtable yields; any other parsed items are not used.
            IEnumerator iter = invokeDataItem.Values.GetEnumerator();
            iter.MoveNext();
            SpecItemDescriptor specItemDescriptor = iter.Current as SpecItemDescriptor;

            // An existing descriptor with the same name is reused, so functions naming the same
            // parameter share one instance, and the Access change made by the property applies to
            // all of them.
            if (!functionParameterDescriptors.ContainsKey(specItemDescriptor.Name))
            {
                functionParameterDescriptors.Add(specItemDescriptor.Name, specItemDescriptor);
            }

            // Going through the property enforces the Boolean type and sets Access to WRITE.
            InvokeParameterDescriptor = functionParameterDescriptors[specItemDescriptor.Name];

            // Without DefaultValue the default becomes the inverse of the invoke value:
            // InvokeValue "1" or "true" gives "false", and "0" gives "true".
            if ((_defaultValue == null) && (_invokeValue != null) && (_invokeParameterDescriptor.DataTypeDescriptor is BooleanDescriptor))
            {
                _defaultValue = XmlConvert.ToString(!XmlConvert.ToBoolean(_invokeValue));
            }
        }

        /// <summary>
        /// Builds a function directly; the name is used as given and only the invoke descriptor is
        /// checked, through its property. The values are stored without the Boolean check the
        /// property setters apply.
        /// </summary>
        public MomentaryFunctionDescriptor(string name, SpecItemDescriptor invokeParameterDescriptor,
                                           string defaultValue, string invokeValue, float timeoutTime)

        {
            _name = new ParameterName(name);
            _timeoutTime = timeoutTime;
            InvokeParameterDescriptor = invokeParameterDescriptor;
            _invokeValue = invokeValue;
            _defaultValue = defaultValue;
        }

        #region Properties...


        [Description("The name of the function")]
        public ParameterName Name
        {
            get { return _name; }
            set { _name = value; }
        }

        [Description("The name of the Boolean parameter used to invoke the function.")]
        [Editor(typeof(FunctionEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public SpecItemDescriptor InvokeParameterDescriptor
        {
            get { return _invokeParameterDescriptor; }
            // A null value is stored as is; a non-null one must have a BooleanDescriptor data type
            // and is switched to write access, which changes the passed descriptor itself.
            set
            {
                if (value != null)
                {
                    
                    if (!(value.DataTypeDescriptor is BooleanDescriptor))
                    {
                        throw new ArgumentException("Value must be a Boolean type.", "InvokeParameterDescriptor");
                    }
                   value.Access = AccessType.WRITE;
                    
                        
                }
                _invokeParameterDescriptor = value;
            }
        }

        [Description("The value the service tool writes to the device to stop the function.")]
        public string DefaultValue
        {
            get { return _defaultValue; }
            // XmlConvert.ToBoolean only checks the text; the original string is stored, so "1"
            // stays "1".
            set
            {
                try
                {
                    XmlConvert.ToBoolean(value);
                } catch (FormatException)
                {
                    throw new ArgumentException("The values accepted for this parameter are: 0, 1, true, false", "DefaultValue");
                }
                _defaultValue = value;
            }
        }

        [Description("The value the service tool writes to the device to invoke the function.")]
        public string InvokeValue
        {
            get { return _invokeValue; }
            set
            {
                try
                {
                    XmlConvert.ToBoolean(value);
                }
                catch (FormatException)
                {
                    throw new ArgumentException("The values accepted for this parameter are: 0, 1, true, false", "InvokeValue");
                }
                _invokeValue = value;
            }
        }

        /// <summary>
        /// The DefaultValue attribute only guides the property grid; the field itself starts at 0.
        /// </summary>
        [Description("The time in seconds that the device uses for determining a communication failure.")]
        [DefaultValue(1.0f)]
        public float TimeoutTime
        {
            get { return _timeoutTime; }
            set
            {
                if (value <= 0)
                {
                    throw new ArgumentException("Value must be greater than zero.", "TimeoutTime");
                }
                _timeoutTime = value;
            }
        }
        #endregion

        /// <summary>
        /// Collects errors instead of throwing: a missing invoke parameter (otherwise that
        /// parameter's own Validate runs), null invoke or default values, and identical strings.
        /// The last check compares raw text, so "true" and "true" are reported while "1" and "true"
        /// are not.
        /// </summary>
        public void Validate(IUserMessages messages)
        {
            if (_invokeParameterDescriptor == null)
            {
                messages.AddError("Function: " + _name + " does not have an invoke parameter assigned.");
            }
            else
            {
                _invokeParameterDescriptor.Validate(messages);
            }

            if (_invokeValue == null)
            {
                messages.AddError("Function: " + _name + " invoke value cannot be null.");
            }
            if (_defaultValue == null)
            {
                messages.AddError("Function: " + _name + " default value cannot be null.");
            }
            if (_defaultValue != null && _defaultValue.Equals(_invokeValue))
            {
                messages.AddError("Function: " + _name + " invoke value and default value are the same.");
            }
        }

        /// <summary>
        /// Matches the invoke parameter's display name exactly, case included; false when no
        /// parameter is assigned.
        /// </summary>
        public bool UsingInvokeParameter(string parameterName)
        {
            if (_invokeParameterDescriptor == null)
            {
                return false;
            }
            return _invokeParameterDescriptor.Name.DisplayName.Equals(parameterName);
        }

        /// <summary>
        /// XML attributes are written before the nested data item, since XmlWriter requires
        /// attributes to come before element content. The name goes out in escaped form and the
        /// timeout in XmlConvert's culture-invariant format.
        /// </summary>
        public void Write(XmlTextWriter fileWriter, SidFileWriter sidFileWriter)
        {
            fileWriter.WriteStartElement("MomentaryFunction");
            fileWriter.WriteAttributeString("Name", Name.EscapedName);
            fileWriter.WriteAttributeString("DefaultValue", DefaultValue);
            fileWriter.WriteAttributeString("InvokeValue", InvokeValue);
            fileWriter.WriteAttributeString("TimeoutTime", XmlConvert.ToString(TimeoutTime));

            sidFileWriter.WriteDataItem("InvokeDataItem", InvokeParameterDescriptor, true);

            fileWriter.WriteEndElement();
        }
        #endregion

        #region Private Members...
        /// <summary>
        /// Any exception counts as invalid, including one from a null invoke value; a null default
        /// passes because the constructor may still derive it.
        /// </summary>
        private bool IsValid
        {
            get
            {
                try
                {
                    if (_defaultValue != null)
                    { 
                        XmlConvert.ToBoolean(_defaultValue);
                    }
                    XmlConvert.ToBoolean(_invokeValue);
                }
                catch (Exception)
                {
                    return false;
                }
                return true;
            }
        }
        #endregion
    }
}
