using System;
using System.ComponentModel;
using System.Drawing.Design;

using Obtanix.Sid.Descriptors;
using Obtanix.Sid;

namespace Obtanix.ToolKit.SidBuilder.Specification.Descriptors
{
    /// <summary>
    /// Base for event attributes in a device specification. The data type descriptor may be null,
    /// and the name-only constant constructor leaves it that way.
    /// </summary>
    public abstract class EventAttributeDescriptor : IDisposable, ICloneable
    {
        private string _name;
        private IDataTypeDescriptor _dataTypeDescriptor;
        private string _description;
        private bool _isConstant;

        protected EventAttributeDescriptor(IDataTypeDescriptor dataTypeDescriptor, string name, bool isConstant)
        {
            _dataTypeDescriptor = dataTypeDescriptor;
            _name = name;
            _isConstant = isConstant;
        }

        #region IDisposable Members
        /// <summary>
        /// Releases all resources used by this attribute descriptor.
        /// </summary>
        public void Dispose()
        {
        }
        #endregion

        #region Attribute Properties

        /// <summary>
        /// The name of this attribute.
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        /// <summary>
        /// A description string used to describe what this attribute represents.
        /// </summary>
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                _description = value;
            }
        }

        /// <summary>
        /// The data type descriptor of this attribute.
        /// </summary>
        [Browsable(false)]
        public IDataTypeDescriptor DataTypeDescriptor
        {
            get
            {
                return _dataTypeDescriptor;
            }
            set
            {
                _dataTypeDescriptor = value;
            }
        }

        [Description("Is this attribute a variable attribute with data coming from the device or a constant attribute with data defined in the ToolKit.")]
        [DisplayName("Is Constant")]
        public bool IsConstant
        {
            get { return _isConstant; }
        }

        public abstract object DataTypeDescriptorObject { get; set; }
        #endregion

        #region Additional Methods
        /// <summary>
        /// Gets the initial value for this attribute based on its data type.
        /// </summary>
        /// <returns>The initial value to use for this event attribute descriptor's value</returns>
        public string GetInitialValue()
        {
            // Returns null when there is no data type. Bit vectors start at "0", booleans at
            // "False" and integers at the type's default minimum. Any other type gets the literal
            // text "EmptyString".
            if (_dataTypeDescriptor != null)
            {
                if (_dataTypeDescriptor is BitVectorDescriptor)
                    return "0";
                else if (_dataTypeDescriptor is BooleanDescriptor)
                    return false.ToString();
                else if (_dataTypeDescriptor is IntegerDescriptor)
                {
                    var min = _dataTypeDescriptor.DefaultMinimumRangeLimit().ConstantValue;
                    return min.AsString();
                }
                else
                    return "EmptyString";
            }
            return null;
        }
        
        /// <summary>
        /// Converts the given value to a value valid for this attribute's data type.
        /// Returns null if the value is null or empty or there is no data type.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public  string GetDataTypeValue(string value)
        {
            
            // Null or empty input returns null before the data type is examined.
            if (String.IsNullOrEmpty(value))
            {
                return null;
            }

            if (_dataTypeDescriptor != null)
            {
                if (_dataTypeDescriptor is BooleanDescriptor)
                {
                    // "true" or "FALSE" is normalized to "True" or "False". Integer text above
                    // zero gives "True", zero or below gives "False", and other text gives
                    // "False". An integer outside Int32 range, such as "99999999999", throws
                    // OverflowException to the caller.
                    try
                    {
                        bool test = Boolean.Parse(value);
                        return test.ToString();
                    }
                    catch (FormatException)
                    {
                        try
                        {
                            //take care of true and false parsed as numbers
                            int check = Int32.Parse(value);
                            if (check > 0)
                                return true.ToString();
                            return false.ToString();
                        }
                        catch (FormatException)
                        {
                            return false.ToString();
                        }
                    }
                }
                else if (_dataTypeDescriptor is IntegerDescriptor || _dataTypeDescriptor is BitVectorDescriptor)
                {
                    // Boolean text maps to "1" or "0", and text the descriptor can parse passes
                    // through unchanged. Anything else falls back to GetInitialValue, so "abc"
                    // becomes "0" for a bit vector.
                    try
                    {
                        bool test = Boolean.Parse(value);
                        if (test)
                            return "1";
                        return "0";
                    }
                    catch (FormatException)
                    {
                        if (_dataTypeDescriptor.CanParse(new TextValue(value)))
                            return value;
                        return GetInitialValue();
                    }
                }
                else
                    return value;
            }
            else
                return null;
        }

        /// <summary>
        /// Only integer and boolean types are checked; every other type, and no type at all,
        /// passes.
        /// </summary>
        public bool VerifyValueWithinRange(TextValue tv)
        {
            //nothing to do if it's not an integer, that is currently only error case
            //that we check for
            if (_dataTypeDescriptor is IntegerDescriptor)
            {
                long minValue = this._dataTypeDescriptor.DefaultMinimumRangeLimit().ConstantValue.AsLong();
                long maxValue = this._dataTypeDescriptor.DefaultMaximumRangeLimit().ConstantValue.AsLong();

                long value = tv.AsLong();
                // Both limits are inclusive: with limits 0 and 255, 255 passes and 256 fails.
                if (value < minValue || value > maxValue)
                {
                    return false;
                }

                return true;
            }
            else if (_dataTypeDescriptor is BooleanDescriptor)
            {
                //try to convert it
                try
                {
                    // Only a FormatException counts as a failure here; any other exception reaches
                    // the caller.
                    tv.AsBoolean();
                }
                catch (FormatException)
                {
                    return false;
                }

                return true;
            }
            else
            {
                return true;
            }
        }

        #endregion

        #region Overrides
        /// <summary>
        /// Gets the name of the Event Attribute Descriptor as it's default ToString implementation.
        /// </summary>
        /// <returns>The name of the Event Attribute Descriptor.</returns>
        public override string ToString()
        {
            return _name;
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object
        /// </summary>
        /// <param name="obj">The object to compare with the current object.</param>
        /// <returns>true if the specified object  is equal to the current object; otherwise, false.</returns>
        public override bool Equals(object obj)
        {
            // Name, description and the constant flag are always compared. Two non-null data types
            // match when they are the same instance or the same runtime type, so their contents
            // are not compared. If either is null, both must be null.
            EventAttributeDescriptor temp = obj as EventAttributeDescriptor;
            if (temp == null)
                return false;

            if (_dataTypeDescriptor != null && temp._dataTypeDescriptor != null)
            {
                if (string.Equals(_name, temp._name) && (_dataTypeDescriptor == temp._dataTypeDescriptor || _dataTypeDescriptor.GetType() == temp._dataTypeDescriptor.GetType()) && string.Equals(_description, temp._description) && _isConstant == temp._isConstant)
                    return true;
                else
                    return false;
            }
            else
            {
                if (string.Equals(_name, temp._name) && _dataTypeDescriptor == temp._dataTypeDescriptor && string.Equals(_description, temp._description) && _isConstant == temp._isConstant)
                    return true;
                else
                    return false;
            }
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        #endregion

        #region ICloneable Members
        public abstract object Clone();
        #endregion
    }

    /// <summary>
    /// A constant attribute: IsConstant is always true.
    /// </summary>
    public sealed class EventConstantAttributeDescriptor : EventAttributeDescriptor
    {
        public EventConstantAttributeDescriptor(string name) : this(null, name)
        {
        }

        public EventConstantAttributeDescriptor(IDataTypeDescriptor dataTypeDescriptor, string name) : base(dataTypeDescriptor, name, true)
        {
        }

        [Editor(typeof(EventStatusDefinition.DataTypeDescriptorSelector), typeof(UITypeEditor))]
        [Description("The data type of the constant attribute.")]
        [DisplayName("Data Type Descriptor")]
        public override object DataTypeDescriptorObject
        {
            get
            {
                return this.DataTypeDescriptor;
            }
            // The cast throws InvalidCastException for a value that is not an IDataTypeDescriptor;
            // null is accepted.
            set
            {
                this.DataTypeDescriptor = (IDataTypeDescriptor)value;
            }
        }

        /// <summary>
        /// The clone shares the same data type descriptor instance; only the name and description
        /// are set on the new object.
        /// </summary>
        public override object Clone()
        {
            var returnDescriptor = new EventConstantAttributeDescriptor(DataTypeDescriptor, Name);
            returnDescriptor.Description = this.Description;
            return returnDescriptor;
        }
    }
}
