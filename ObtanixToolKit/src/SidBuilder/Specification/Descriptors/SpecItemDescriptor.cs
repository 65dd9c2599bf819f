using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Drawing.Design;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.SidBuilder.Editors;
using Obtanix.Sid;

namespace Obtanix.ToolKit.SidBuilder.Specification.Descriptors {
	/// <summary>
	/// <see cref="SpecItemDescriptor"/> describes a <see cref="Obtanix.Sid.ParameterDescriptor"/>
	/// for a service tool definition file.
	/// </summary>
	/// <remarks>
	/// Use this class to create, edit and save a definition file for a service tool.
	/// When created the name, access, data type and read and write security levels
	/// need to be set before the descriptor can be sucessfully saved.
	/// </remarks>
	internal class SpecItemDescriptor : PropertyTypeDescriptor, IParameterDescriptor {
        private ParameterName _name;
        private AccessType _access;
        private AccessType _initialAccess;
        private IDataTypeDescriptor _dataTypeDescriptor;
        private int _readSecurityLevel;
        private int _writeSecurityLevel;
        private TextValue _initialValue;
        private RangeLimitDescriptor _minimum;
        private RangeLimitDescriptor _maximum;
        private string _units;
        private string _description;
        private uint _nonVolatileGroupId;

        /// <summary>
        /// Creates instance of ParameterTypeDescriptor.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="access">The access constraint of the parameter.</param>
        /// <param name="dataTypeDescriptor">The parameter's data type descriptor.</param>
        /// <param name="readSecurityLevel">The parameter's read security level.</param>
        /// <param name="writeSecurityLevel">The parameter's write security level.</param>
        /// <param name="initialValue">The parameter's initial value.</param>
        /// <param name="minimum">The minimum value displayed by the user interface element.</param>
        /// <param name="maximum">The maximumn value displayed by the user interface element.</param>
        /// <param name="units">The units of measurement that will be displayed for this parameter.</param>
        /// <param name="description">A user friendly description of what this parameter does.</param>
        /// <param name="nonVolatileGroupId">Which non-volatile group this parameter is saved to.</param>
        public SpecItemDescriptor(string name,
            AccessType access,
            IDataTypeDescriptor dataTypeDescriptor,
            int readSecurityLevel,
            int writeSecurityLevel,
            TextValue initialValue,
            RangeLimitDescriptor minimum,
            RangeLimitDescriptor maximum,
            string units,
            string description,
            uint nonVolatileGroupId) {

            // The name string is wrapped in a ParameterName here, while the other constructors
            // take an existing ParameterName as it is.
            _name = new ParameterName(name);
            _access = access;
            // The starting access is remembered apart from the current one, so the Access setter
            // can refuse to widen a parameter that began as ReadOnly.
            _initialAccess = access;
            _dataTypeDescriptor = dataTypeDescriptor;
            _readSecurityLevel = readSecurityLevel;
            _writeSecurityLevel = writeSecurityLevel;
            _initialValue = initialValue;
            _minimum = minimum;
            _maximum = maximum;
            _units = units;
            _description = description;
            _nonVolatileGroupId = nonVolatileGroupId;
            // This runs last because it reads both _access and _dataTypeDescriptor, which must
            // already be assigned. A null data type throws here unless the access is ReadOnly.
            EnsureValidRangeLimits();
        }

        /// <summary>
        /// Copy constructor. Fields are shared by reference, not cloned, so the copy and the source
        /// point to the same name, data type and limit objects. No limit defaulting happens here,
        /// so null limits stay null.
        /// </summary>
        public SpecItemDescriptor(SpecItemDescriptor descriptor) {
            _name = descriptor.Name;
            _access = descriptor.Access;
            // The field is read directly because InitialAccess is a public property that may have
            // been changed. This keeps the original ReadOnly restriction on the copy.
            _initialAccess = descriptor._initialAccess;
            _dataTypeDescriptor = descriptor.DataTypeDescriptor;
            _readSecurityLevel = descriptor.ReadSecurityLevel;
            _writeSecurityLevel = descriptor.WriteSecurityLevel;
            _initialValue = descriptor.InitialValue;
            _minimum = descriptor.Minimum;
            _maximum = descriptor.Maximum;
            _units = descriptor.Units;
            _description = descriptor.Description;
            _nonVolatileGroupId = descriptor.NonVolatileGroupId;
        }
        
        /// <summary>
        /// The data type is set before the limits because the null-limit defaults below come from
        /// _dataTypeDescriptor.
        /// </summary>
        public SpecItemDescriptor(ParameterDescriptor descriptor, SidSpecDocument sidSpecDoc) {
            _name = descriptor.Name;
            // A variable the device lets be written is a setting of the SID (ReadWrite).
            _access = AccessTypeFunctions.ForSid(descriptor.Access);
            _initialAccess = descriptor.Access;
            // This goes through SetDataTypeDescriptor so that a library
            // EnumeratedIntegerDescriptor is wrapped in this editor's own version.
            SetDataTypeDescriptor(descriptor.DataTypeDescriptor, sidSpecDoc);

            _readSecurityLevel = descriptor.ReadSecurityLevel;
            _writeSecurityLevel = descriptor.WriteSecurityLevel;
            _initialValue = descriptor.InitialValue;
            _minimum = descriptor.Minimum;
            _maximum = descriptor.Maximum;
            // Unlike EnsureValidRangeLimits, this fills in missing limits whatever the access,
            // ReadOnly included.
            if (_minimum == null)
                _minimum = _dataTypeDescriptor.DefaultMinimumRangeLimit();
            if (_maximum == null)
                _maximum = _dataTypeDescriptor.DefaultMaximumRangeLimit();
            _units = descriptor.Units;
            _description = descriptor.Description;
            _nonVolatileGroupId = descriptor.NonVolatileGroupId;
        }

        /// <summary>
        /// This is the name of the parameter.
        /// </summary>
        [Category("Description")]
        [ReadOnly(true)]
        [Description("The name of the item.")]
        public ParameterName Name {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Defines the action that an interface will provide for the parameter.
        /// </summary>
        /// <remarks>
        /// <p>ReadOnly</p>
        /// Items will not be writable by a service tool.  They may be displayed in a
        /// read only form (grayed out) or a service tool that can not read the item may
        /// inform the user that no access is allowed.
        /// <p>ReadWrite</p>
        /// Items will be displayed in a normal read write form.
        /// <p>DeviceOnlyWrite</p>
        /// Items will be readable and writeable by a service tool and will not be 
        /// saved in settings
        /// <p>HiddenWrite</p>
        /// Not displayed to the users interface, but will be saved in settings
        /// <p>HiddenRead</p>
        /// This is used for parameters that are read by computed and are only used
        //  as input and will never be written to the device.
        /// <p>DeviceOnlyHiddenWrite</p>
        /// Items will not be visible by a service tool and will not be saved in settings.
        /// </remarks>
        [DefaultValue(AccessType.ReadWrite)]
        [Category("Constraints")]
        [Description("The access constraint of the item." +
                "\nReadOnly: Cannot be written" +
                "\nReadWrite: Can be read or written" +
                "\nDeviceOnlyWrite: Can only be written to the device; not included in settings." +
                "\nHiddenWrite: Not displayed to the user but is included in settings." +
                "\nHiddenRead: Not displayed to the user but is included for computed parameter's base parameter." +
                "\nDeviceOnlyHiddenWrite: Not displayed to the user but is included for computed parameter's base parameter; not included in Settings.")]
        public AccessType Access {
            get { return _access; }
            set {
                // ReadOnly and HiddenRead are always accepted, since they narrow access. Any other
                // value is refused when the parameter started as ReadOnly.
                if (value == AccessType.ReadOnly ||
                    value == AccessType.HiddenRead) {
                }
                else {
                    if (_initialAccess == AccessType.ReadOnly) {
                        throw new ArgumentException("Value cannot be " + value.ToString() +
                            " because the device only supports ReadOnly access for this parameter");
                    }
                }
                // The new access is stored before the limits are defaulted. Moving away from
                // ReadOnly then gets non-null limits from the data type.
                _access = value;
                if (_access != AccessType.ReadOnly) {
                    if (Minimum == null)
                        Minimum = _dataTypeDescriptor.DefaultMinimumRangeLimit();
                    if (Maximum == null)
                        Maximum = _dataTypeDescriptor.DefaultMaximumRangeLimit();
                }
            }
        }

        /// <summary>
        /// Access the initial access value from the .SID file.  This property
        /// is used primarily by the <see cref="Access"/> property as a work
        /// around to only allow the user to select applicable access types.  If
        /// a parameter is defined as read-only in a .SID file, it can not be
        /// changed to read-write or any other access type.
        /// </summary>
        [Browsable(false)]
        public AccessType InitialAccess {
            get { return _initialAccess; }
            set { _initialAccess = value; }
        }

        /// <summary>
        /// Defines the type of data this parameter contains.
        /// </summary>
        [Browsable(false)]
        public IDataTypeDescriptor DataTypeDescriptor {
            get { return _dataTypeDescriptor; }
        }
        /// <summary>
        /// Any other data type, null included, is stored as given.
        /// </summary>
        public void SetDataTypeDescriptor(IDataTypeDescriptor newDataType, SidSpecDocument sidSpecDoc) {
            if (newDataType is Obtanix.Sid.Descriptors.EnumeratedIntegerDescriptor) {
                _dataTypeDescriptor =
                    new Obtanix.ToolKit.SidBuilder.Specification.Descriptors.EnumeratedIntegerDescriptor(
                    (Obtanix.Sid.Descriptors.EnumeratedIntegerDescriptor)newDataType, sidSpecDoc);
            }
            else {
                _dataTypeDescriptor = newDataType;
            }
        }

        [Description("The data type of the item.")]
        [Editor(typeof(DataTypeDescriptorEditor), typeof(UITypeEditor))]
        [Category("Description")]
        public DataTypeProperty DataType {
            get {
                return new DataTypeProperty(_dataTypeDescriptor);
            }
            set {
                // Unlike SetDataTypeDescriptor, this stores the chosen descriptor without wrapping
                // an enumerated type, and the existing limits are left as they are.
                _dataTypeDescriptor = value.DataTypeDescriptor;
            }
        }

        /// <summary>
        /// Defines the security level that the user must be logged in as to
        /// read this parameter.
        /// </summary>
        /// <remarks>
        /// Valid values are 0 to 255, where 0 is the default.
        /// </remarks>
        [Description("The level that a user must be logged into in order to read this item's value.")]
        [Category("Constraints")]
        [DefaultValue(0)]
        public int ReadSecurityLevel {
            get { return _readSecurityLevel; }
            set {
                // The range is 0 to 255, one byte. For example, 256 and -1 throw, while 0 and 255
                // are accepted.
                if (value > byte.MaxValue || value < byte.MinValue) {
                    throw new Exception(
                        string.Format("The value {0} is out of range.  The range is between {1} and {2}.",
                        value, byte.MinValue, byte.MaxValue));
                }
                _readSecurityLevel = value;
            }
        }

        /// <summary>
        /// Defines the security level that the user must be logged in as to
        /// write this parameter.
        /// </summary>
        /// <remarks>
        /// Valid values are 0 to 255, where 0 is the default.
        /// </remarks>
        [DefaultValue(0)]
        [Category("Constraints")]
        [Description("The level that a user must be logged into in order to write this item's value.")]
        public int WriteSecurityLevel {
            get { return _writeSecurityLevel; }
            set {
                // Same 0 to 255 byte range as ReadSecurityLevel.
                if (value > byte.MaxValue || value < byte.MinValue) {
                    throw new Exception(
                        string.Format("The value {0} is out of range.  The range is between {1} and {2}.",
                        value, byte.MinValue, byte.MaxValue));
                }
                _writeSecurityLevel = value;
            }
        }

        /// <summary>
        /// Allows items to initialize their values to a default state when in offline editing.
        /// </summary>
        /// <remarks>
        /// <p>For Example</p>
        /// Most Obtanix packages will require that WSP initialize the value before allowing
        /// a file to be saved.  The user will be required to manually enter the initial value.
        /// This can be circumvented by specifying InitialValue="" in the item's XML
        /// declaration.
        /// </remarks>
        [Category("Interface")]
        [Description("The initial value that this item will have in offline editing.")]
        public TextValue InitialValue {
            get { return _initialValue; }
            set { _initialValue = value; }
        }

        /// <summary>
        /// Specifies the maximum value allowed by the user.
        /// </summary>
        /// <remarks>
        /// The String property of the Limit instance past via XmlAttribute is not
        /// the limit's value, but is the variable name of a parameter 
        /// </remarks>
        [Category("Constraints")]
        [Description("The maximum allowed value entered by the user.")]
        [Property(new Type[] {
            typeof(FixedRealDescriptor),
            typeof(FloatDescriptor),
            typeof(IntegerDescriptor),
            typeof(EnumeratedIntegerDescriptor),
            typeof(MultiParameterArrayDescriptor)})]
        public RangeLimitDescriptor Maximum {
            get { return _maximum; }
            set { _maximum = value; }
        }

        /// <summary>
        /// Specifies the minimum value allowed by the user.
        /// </summary>
        /// <remarks>
        /// The String property of the Limit instance past via XmlAttribute is not
        /// the limit's value, but is the variable name of a parameter 
        /// </remarks>
        [Category("Constraints")]
        [Description("The minimum allowed value entered by the user.")]
        [Property(new Type[] {
            typeof(FixedRealDescriptor),
            typeof(FloatDescriptor),
            typeof(IntegerDescriptor),
            typeof(EnumeratedIntegerDescriptor),
            typeof(MultiParameterArrayDescriptor)})]
        public RangeLimitDescriptor Minimum {
            get { return _minimum; }
            set { _minimum = value; }
        }

        [Category("Constraints")]
        [Property(new Type[] {
            typeof(FixedRealDescriptor),
            typeof(FloatDescriptor),
            typeof(IntegerDescriptor)})]
        [Description("The maximum allowed change as a percentage of the parameter's current value.  This is used with up/down buttons.")]
        [DisplayName("Max % Change")]
        public uint MaximumPercentChange {
            // This casts the data type without a check, so it throws InvalidCastException for
            // non-numeric types. The Property attribute limits the types it is shown for.
            get { return ((INumericDescriptor)_dataTypeDescriptor).MaximumPercentageChange; }
            set { ((INumericDescriptor)_dataTypeDescriptor).MaximumPercentageChange = value; }
        }

        [Category("Interface")]
        [DefaultValue("")]
        [Description("The units of measurement for this item. i.e. RPM")]
        public string Units {
            get { return _units; }
            set { _units = value; }
        }

        [DefaultValue("")]
        [Category("Interface")]
        [Description("A user friendly name for this item.")]
        public string Description {
            get { return _description; }
            set { _description = value; }
        }
       
        /// <summary>
        /// Identifies the group in non volatile memory that the item is located.
        /// Defaults to value=0, which means it is not to be stored in non volatile memory.
        /// </summary>
        [DefaultValue(0)]
        [Category("Constraints")]
        [Description("The non volatile group id to be used when saving this item to non volatile memory.")]
        public uint NonVolatileGroupId {
            get { return _nonVolatileGroupId; }
            set { _nonVolatileGroupId = value; ; }
        }
        
        /// <summary>
        /// Indicates if this item is a setting.
        /// </summary>
        /// <value>Returns true if Access attrib is ReadWrite or HiddenWrite and false if Access attrib is
        /// either DeviceOnlyWrite or DeviceOnlyHiddenWrite.</value>
        public bool IsSetting {
            // DeviceOnlyWrite, DeviceOnlyHiddenWrite, ReadOnly and HiddenRead are all not
            // settings.
            get { return _access == AccessType.ReadWrite || _access == AccessType.HiddenWrite; }
        }

        /// <summary>
        /// Ensures that minimum and maximum are not null if the access is not ReadOnly
        /// </summary>
        private void EnsureValidRangeLimits() {
            // ReadOnly items may keep null limits. Any other access gets defaults from the data
            // type.
            if (_access != AccessType.ReadOnly) {
                if (_minimum == null)
                    _minimum = _dataTypeDescriptor.DefaultMinimumRangeLimit();
                if (_maximum == null)
                    _maximum = _dataTypeDescriptor.DefaultMaximumRangeLimit();
            }
        }

        /// <summary>
        /// ToString() to be used in the property grid.
        /// </summary>
        /// <returns></returns>
        public override string ToString() {
            return _name.DisplayName;
        }

        #region Code to implement WSP IParameterDescriptor interface

        [Browsable(false)]
        public bool IsHidden { get { return AccessTypeFunctions.IsHidden(_access); } }

        public bool SupportsTextSearch {
            get { return false; }
        }

        /// <summary>
        /// Validates the item.
        /// </summary>
        /// <param name="messages">User messages.</param>
        public virtual void Validate(IUserMessages messages) {
            // Only ReadWrite and HiddenWrite items are checked further, the same two access types
            // that IsSetting counts.
            if (_access == AccessType.ReadOnly || _access == AccessType.DeviceOnlyWrite ||
                _access == AccessType.DeviceOnlyHiddenWrite || _access == AccessType.HiddenRead) {
                return; // Just return; nothing to validate.
            }
            // A missing initial value is only a warning. An initial value that cannot be parsed is
            // an error.
            if (_initialValue == null) {
                messages.AddWarning("Parameter " + _name.DisplayName + " has " + _access.ToString() + " access and no initial value.  " +
                    "Users will not be allowed to create settings from SID defaults.");
            }
            else if (_dataTypeDescriptor.CanParse(_initialValue) == false) {
                messages.AddError("Parameter " + _name.DisplayName + "'s initial value is not valid.");
            }
            if (_dataTypeDescriptor is EnumeratedIntegerDescriptor) {
                // For enumerated descriptor, there is no need for min/max, they are calculated by parameter editor.
                EnsureValidRangeLimits();
                if (_initialValue != null && (_dataTypeDescriptor as EnumeratedIntegerDescriptor).IsValueUsed(_initialValue) == false) {
                    messages.AddError("Parameter " + _name.DisplayName + "'s initial value is an enumeration value that is not used.");
                }
            }
            else if (_dataTypeDescriptor is BooleanDescriptor || _dataTypeDescriptor is StringDescriptor) {
                // For boolean or string descriptor, there is no need for min/max, they are a given.
            }
            else {
                // For arrays, the limits are checked against the element type, not the array type.
                IDataTypeDescriptor dataType = _dataTypeDescriptor is IArrayDescriptor ?
					(_dataTypeDescriptor as IArrayDescriptor).DataTypeDescriptor :
                    _dataTypeDescriptor;
                ValidateRangeContraint(dataType, messages);
            }
        }

        private void ValidateRangeContraint(IDataTypeDescriptor dataType, IUserMessages messages) {

            if (_minimum == null) {
                messages.AddError("Parameter " + _name.DisplayName + " has " + _access.ToString()
                    + " access but the minimum value is not set.");
            } else {
                // A limit with a null ConstantValue is not parsed. The limit then names another
                // parameter, so only constant limits are checked against the data type.
                if (_minimum.ConstantValue != null &&
                    !dataType.CanParse(_minimum.ConstantValue)) {
                    messages.AddError("Parameter " + _name.DisplayName + "'s minimum value is invalid.");
                }
            }
            if (_maximum == null) {
                messages.AddError("Parameter " + _name.DisplayName + " has " + _access.ToString()
                    + " access but the maximum value is not set.");
            }
            else {
                if (_maximum.ConstantValue != null &&
                    !dataType.CanParse(_maximum.ConstantValue)) {
                    messages.AddError("Parameter " + _name.DisplayName + "'s maximum value is invalid.");
                }
            }
        }

        #endregion

        /// <summary>
        /// This wraps the data type so the property grid can show it through ToString and edit it
        /// with DataTypeDescriptorEditor.
        /// </summary>
        public class DataTypeProperty {
            public IDataTypeDescriptor DataTypeDescriptor;

            public DataTypeProperty(IDataTypeDescriptor descriptor) {
                DataTypeDescriptor = descriptor;
            }

            public IDataTypeDescriptor Descriptor {
                get {
                    return DataTypeDescriptor;
                }
            }
            public override string ToString() {
                return DataTypeDescriptor.ToString();
            }
        }
    }
}
