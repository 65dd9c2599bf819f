/*
 * Describes the parameter for one field of a structured parameter. It is named by joining the base
 * parameter's escaped name and the field name with a dot, so base "Motor" and field "Speed" give
 * "Motor.Speed". The field supplies the data type, range limits, expression, units and description
 * to the base descriptor, and the base name and field index are kept alongside.
 */
using System.Runtime.Serialization;

namespace Obtanix.Sid.Descriptors
{
    [System.Serializable]
	public class StructureFieldParameterDescriptor : ParameterDescriptor, ISerializable
    {
        public StructureFieldParameterDescriptor(CommunicationProperties communicationProperties, AccessType access, TextValue initialValue, StructureFieldDescriptor field, ParameterName baseParameterName, int index)
            : base(string.Concat(baseParameterName.EscapedName, ".", field.Name), communicationProperties, null, access, field.DataTypeDescriptor, 0, 0, initialValue, field.Minimum, field.Maximum, field.ExpressionDescriptor, field.Units, field.Description, 0)
        {
            _baseParameterName = baseParameterName;
            _fieldIndex = index;
        }

        public int Index
        {
            get
            {
                return _fieldIndex;
            }
        }
        public ParameterName BaseParameterName
        {
            get
            {
                return _baseParameterName;
            }
        }

        protected StructureFieldParameterDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            _baseParameterName = (ParameterName)info.GetValue("_baseParameterName", typeof(ParameterName));
            _fieldIndex = info.GetInt32("_fieldIndex");
        }
        /// <summary>
        /// The two extra values are added under the same keys that the protected constructor reads
        /// back, so a key renamed in one place must be renamed in the other.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_baseParameterName", _baseParameterName);
            info.AddValue("_fieldIndex", _fieldIndex);
        }

        private ParameterName _baseParameterName;
        private int _fieldIndex;
	}
}
