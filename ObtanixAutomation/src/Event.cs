/*
 * Holds one event's attribute values, keyed by attribute name. The constructor walks the
 * attributes defined by the event status descriptor, extracts each value from the raw event
 * structure and converts it to a primitive once. GetAttributeValue looks a value up by exact name,
 * and ToString joins all pairs as "name - value".
 */
using System;
using System.Collections.Generic;
using System.Text;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Automation
{
    /// <summary>
    /// Represents a single event
    /// </summary>
    public class Event
    {
        /// <summary>
        /// Add throws ArgumentException during construction if the descriptor lists the same
        /// attribute name twice.
        /// </summary>
        private readonly IDictionary<string, IConvertible> _eventAttribValues = new Dictionary<string, IConvertible>();

        internal Event(IEventStatusParameter eventParameter, IStructure eventData)
        {
            var eventStatusDesc = eventParameter.Descriptor;

            foreach (var attrDesc in eventStatusDesc.Attributes)
            {
                var attrValue = ((IEventParameter)eventParameter).ExtractAttributeValue(eventData, attrDesc);
                // The cast requires every attribute's data type descriptor to be a basic data type
                // descriptor.
                _eventAttribValues.Add(attrDesc.Name, ((IBasicDataTypeDescriptor)attrDesc.DataTypeDescriptor).ConvertToPrimitive(attrValue));
            }
        }
        /// <summary>
        /// Returns the value for the specified attribute
        /// </summary>
        public IConvertible GetAttributeValue(string attributeName)
        {
            // An unknown name raises ArgumentException naming the attribute, instead of the
            // dictionary's KeyNotFoundException.
            if (!_eventAttribValues.ContainsKey(attributeName))
                throw new ArgumentException("Specified attribute name not found: " + attributeName);

            return _eventAttribValues[attributeName];
        }

        public override string ToString()
        {
            var stringBuilder = new StringBuilder();
            foreach (var item in _eventAttribValues)
            {
                stringBuilder.Append(item.Key + " - " + item.Value + ", ");
            }
            
            // Removes the trailing ", " separator. With no attributes the text is empty.
            if (stringBuilder.Length == 0)
                return string.Empty;

            // For example, Code=5 and Level=2 build "Code - 5, Level - 2, ". Cutting the last two
            // characters gives "Code - 5, Level - 2".
            return stringBuilder.ToString(0, stringBuilder.Length - 2);
        }
    }
}
