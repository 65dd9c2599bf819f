/*
 * Holds a single nullable double as a data value whose Status is always None, and raises
 * ValueChanged whenever Value is assigned. For binary serialization, GetObjectData writes the
 * value under the key "_value" and the serialization constructor reads it back, so both must keep
 * the same key. Clone builds a new instance through the copy constructor, so a clone starts with
 * the same value but without the original's event subscribers.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using Obtanix.DataAccess;

namespace Obtanix.ToolKit.Tool.PlottingData
{
    [Serializable]
    public class ConstantDataValue : IDataValue, ISerializable
    {
        private double? _value = null;

        public event Action ValueChanged;
        public event Action StatusChanged;

        public ConstantDataValue()
            : base()
        {
        }

        public ConstantDataValue(double value)
            : this()
        {
            this._value = value;
        }

        public ConstantDataValue(ConstantDataValue referenceValue)
            : this()
        {
            this._value = referenceValue._value;
        }

        public ConstantDataValue(SerializationInfo info, StreamingContext context)
            : base()
        {
            _value = (double?)info.GetValue("_value", typeof(double?));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_value", _value);
        }

        public double? Value
        {
            get { return _value; }
            set
            {
                _value = value;
                // Fires on every assignment, even when the new value equals the old one.
                if (ValueChanged != null)
                {
                    ValueChanged();
                }
            }
        }

        public ParameterStatus Status
        {
            get { return ParameterStatus.None; }
        }

        public IDataValue Clone()
        {
            return new ConstantDataValue(this);
        }

        public override bool Equals(object obj)
        {
            var dataValue = obj as ConstantDataValue;

            if (dataValue == null)
            {
                return false;
            }

            // Nullable comparison: two nulls are equal, while null against 3.0 gives false.
            return (_value == dataValue._value);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            // A null value gives an empty string.
            return _value.ToString();
        }
    }
}
