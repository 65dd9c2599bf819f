/*
 * Describes a data type in the legacy specification: a value string, a value type, and separate
 * descriptions for string, enumeration and bit-vector forms. The string, bit-vector and
 * enumeration-list parts are created with the object, so their getters are never null.
 */
using System;
using System.Collections.Generic;

namespace Obtanix.ToolKit.SidBuilder.Specification.Legacy
{
    public class DataType
    {
        private string _value;
        private ValueType _valueType;
        private StringDataType _stringDataType = new StringDataType();

        private List<EnumerationDataType> _enumType = new List<EnumerationDataType>();

        private BitVectorDataType _bitVector = new BitVectorDataType();




        public string Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
            }
        }

        public ValueType TypeValue
        {
            get
            {
                return _valueType;
            }

            set
            {
                _valueType = value;
            }
        }




        /// <summary>
        /// Linear scan by exact, case-sensitive name comparison; returns the first match, or null
        /// when no enumeration has that name or the list is empty.
        /// </summary>
        public EnumerationDataType FindEnumeration(string enumeration)
        {


            foreach (EnumerationDataType enumDataType in _enumType)
            {
                if (enumDataType.Name.Equals(enumeration))
                {
                    return enumDataType;
                }
            }
            return null;
        }


        /// <summary>
        /// Returns the held list itself, so callers add or remove enumerations on it directly and
        /// FindEnumeration sees those changes.
        /// </summary>
        public List<EnumerationDataType> EnumType
        {
            get
            {
                return _enumType;
            }
        }



        public StringDataType StringDataType
        {
            get
            {
                return _stringDataType;
            }
        }

        public BitVectorDataType BitVector
        {
            get
            {
                return _bitVector;
            }
        }

    }
}
