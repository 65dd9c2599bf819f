/*
 * Holds a name, a data type and units for one field of a BitFields parameter; they are set once in
 * the constructor and cannot change.
 */
using System;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// One named field of a BitFields parameter.
    /// </summary>
    [Serializable]
    public class BitFieldDescriptor
    {
        public BitFieldDescriptor(string name, IDataTypeDescriptor dataTypeDescriptor, string units)
        {
            Name = name;
            DataTypeDescriptor = dataTypeDescriptor;
            Units = units;
        }

        public string Name { get; private set; }

        public IDataTypeDescriptor DataTypeDescriptor { get; private set; }

        public string Units { get; private set; }
    }
}
