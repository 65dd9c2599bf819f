using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Xml;
using Obtanix.ToolKit.SidBuilder.EventStatusDefinition;
using Obtanix.ToolKit.SidBuilder.Specification.Descriptors;

namespace Obtanix.ToolKit.SidBuilder
{
    /// <summary>
    /// One known event of an event status in the specification: its identifier, its description
    /// and one value for each constant attribute of the event status.
    /// &lt;Event Identifier="3"&gt;&lt;Constant&gt;High&lt;/Constant&gt;&lt;Description&gt;...&lt;/Description&gt;&lt;/Event&gt;
    /// </summary>
    public class EventDescriptor : IDisposable
    {
        private readonly Dictionary<EventConstantAttributeDescriptor, string> _constants =
            new Dictionary<EventConstantAttributeDescriptor, string>();

        public EventDescriptor()
        {
        }

        /// <summary>
        /// The Constant elements give, in order, the values of the constant attributes among the
        /// attributes; constCount of them are expected.
        /// </summary>
        public EventDescriptor(XmlNode eventNode, List<EventAttributeDescriptor> attributes, int constCount)
        {
            XmlAttribute identifier = eventNode.Attributes["Identifier"];
            if (identifier == null)
            {
                throw new FormatException("Missing Identifier attribute in Event in SID project file.");
            }
            Identifier = XmlConvert.ToInt32(identifier.Value);
            var constantAttributes = new List<EventConstantAttributeDescriptor>();
            foreach (EventAttributeDescriptor attribute in attributes)
            {
                if (attribute.IsConstant)
                    constantAttributes.Add((EventConstantAttributeDescriptor)attribute);
            }
            int index = 0;
            foreach (XmlNode node in eventNode.ChildNodes)
            {
                if (node.Name == "Constant")
                {
                    if (index >= constCount || index >= constantAttributes.Count)
                        throw new FormatException(string.Format("Event {0} has more constants than its event status has constant attributes.", Identifier));
                    _constants[constantAttributes[index++]] = node.InnerText;
                }
                else if (node.Name == "Description")
                {
                    Description = node.InnerText;
                }
            }
        }

        [Description("The number by which the device reports the event.")]
        public int Identifier { get; set; }

        [Description("What the event means, shown to users.")]
        public string Description { get; set; }

        [Description("The values of the event status's constant attributes for this event.")]
        [Editor(typeof(EventStatusConstantSelector), typeof(UITypeEditor))]
        public IDictionary<EventConstantAttributeDescriptor, string> Constants
        {
            get { return _constants; }
        }

        /// <summary>
        /// Gives the event a value for the attribute, its type's initial value, where it has none.
        /// </summary>
        public void AddAndIntializeConstantEntry(EventConstantAttributeDescriptor attributeDescriptor)
        {
            if (!_constants.ContainsKey(attributeDescriptor))
                _constants[attributeDescriptor] = attributeDescriptor.GetInitialValue();
        }

        /// <summary>
        /// The attribute's type changed: its value starts again from the new type's initial value.
        /// </summary>
        public void ChangeConstantEntryType(EventConstantAttributeDescriptor attributeDescriptor)
        {
            _constants[attributeDescriptor] = attributeDescriptor.GetInitialValue();
        }

        public void Dispose()
        {
            _constants.Clear();
        }

        public override string ToString()
        {
            return string.IsNullOrEmpty(Description) ? "Event " + Identifier : Identifier + " - " + Description;
        }
    }
}
