/*
 * Holds one numbered, named security level, formats it for display and writes it as a Level
 * element to the specification XML.
 */
using System.ComponentModel;
using System.Xml;
using Obtanix.Sid;

namespace Obtanix.ToolKit.SidBuilder.Specification.Descriptors
{
    public class SecurityLevelDescriptor
    {
        private int _number;
        private string _name;

        public SecurityLevelDescriptor(int number, string name)
        {
            _number = number;
            _name = name;
        }

        [Description("The number of the level.")]
        [Category("Description")]
        public int Number
        {
            get { return _number; }
        }
        /// <summary>
        /// The Number property has no setter, so the level number can only be changed through this
        /// method and not from a property grid.
        /// </summary>
        public void SetNumber(int number)
        {
            _number = number;
        }

        [Description("The name of the level.")]
        [Category("Description")]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public override string ToString()
        {
            // For example, name Admin and number 3 give Admin (Level 3).
            return string.Format("{0} (Level {1})", Name, Number);
        }

        /// <summary>
        /// Reports an error for a null or empty name but returns nothing, so callers learn of a
        /// failure only through messages.
        /// </summary>
        public void IsValid(IUserMessages messages)
        {
            if (string.IsNullOrEmpty(_name))
            {
                messages.AddError("Security: A name is required for level " + _number);
            }
        }

        public void Write(XmlTextWriter fileWriter)
        {
            fileWriter.WriteStartElement("Level");
            fileWriter.WriteAttributeString("Number", XmlConvert.ToString(_number));
            fileWriter.WriteAttributeString("Name", _name);
            fileWriter.WriteEndElement();
        }
    }
}
