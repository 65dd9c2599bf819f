namespace Obtanix.ToolKit.SidBuilder.SidWriter
{
    using System;

    using Obtanix.Sid;
    using Obtanix.Sid.Descriptors;

    /// <summary>
    /// Class that builds 32-bit handle addresses for reads and writes to an ECM.
    /// </summary>
    [Serializable]
    internal sealed class ServlinkHandleBuilder
    {
        #region Constants
        /// <summary>
        /// Format 1 type codes go into bits 16 to 23 of the handle; an unsigned integer's code is
        /// its signed code plus 128.
        /// </summary>
        private const uint ServlinkBoolean = 1;             /*"boolean" */
        private const uint ServlinkInt8 = 2;                /*"signed char" */
        private const uint ServlinkInt16 = 3;               /*"signed short" */
        private const uint ServlinkInt32 = 4;               /*"int32" */
        private const uint ServlinkFloat = 32;              /*"float" */
        private const uint ServlinkFixed16x16 = 48;         /*"Fixed16x16" */
        private const uint ServlinkFixed8x8 = 50;         /*"Fixed8x8" */
        private const uint ServlinkTimer = 66;              /*"Timer" */

        private const uint ServlinkString = 80;             /*"String" */
        private const uint ServlinkUInt8 = 130;             /*"unsigned char" */
        private const uint ServlinkUInt16 = 131;            /*"unsigned short" */
        private const uint ServlinkUInt32 = 132;            /*"unsigned int32" */

        /// <summary>
        /// Format 1 access codes, in bits 24 to 31.
        /// </summary>
        private const uint ServlinkMonitor = 1;             /*AccessType.MonitorReadOnly */
        private const uint ServlinkTuneable = 2;            /*AccessType.TuneableReadWrite */
        #endregion Constants

        private HandleFormat _format;

        public ServlinkHandleBuilder(HandleFormat format)
        {
            _format = format;
        }

        /// <summary>
        /// Constructs an ECM address (handle) for the given <para>dataTypeDescriptor</para>, 
        /// <para>address</para>, and <para>accessType</para>.
        /// </summary>
        /// <param name="dataTypeDescriptor">
        ///     <see cref="IDataTypeDescriptor"/> object that represents the data type to write to the ECM.
        ///     This type must correspond to the ECM RAM or ROM location value in <para>address</para>.
        /// </param>
        /// <param name="address">ECM RAM or ROM address to read or write.</param>
        /// <param name="accessType"><see cref="AccessType"/> property</param>
        /// <returns>Returns the address (handle) for the given <para>dataTypeDescriptor</para>, 
        /// <para>address</para>, and <para>accessType</para>.</returns>
        public UInt32 CreateHandle(IDataTypeDescriptor dataTypeDescriptor, UInt32? address, AccessType accessType)
        {
            // An Unspecified format produces handle 0 and no exception.
            switch (_format)
            {
                case HandleFormat.Format1:
                    return Format1Handle(dataTypeDescriptor, address, accessType);
                case HandleFormat.Format2:
                    return Format2Handle(dataTypeDescriptor, address, accessType);
                default:
                    return 0;
            }
        }

        #region Format 1 handles
        /// <summary>
        /// Construct a handle (address) using format 1.
        /// </summary>
        /// <param name="dataTypeDescriptor">
        ///     <see cref="IDataTypeDescriptor"/> object that represents the data type of the ToolParameterType.
        ///     This type must correspond to the ECM RAM or ROM location value in <para>address</para>.
        /// </param>
        /// <param name="address">ECM RAM or ROM address to read or write.</param>
        /// <param name="accessType"><see cref="AccessType"/> property</param>
        /// <returns>Handle with the correct format.</returns>
        private static UInt32 Format1Handle(IDataTypeDescriptor dataTypeDescriptor, UInt32? address, AccessType accessType)
        {
            // address must have a value; a null nullable throws InvalidOperationException here.
            if (address.Value > 0xFFFF)
            {
                throw new ArgumentOutOfRangeException("Format1 handles cannot use more than 16-bits.");
            }

            // Layout is access in bits 24 to 31, type in 16 to 23, address in 0 to 15. Example:
            // tuneable (2), Int16 (3), address 0x1234 gives 0x02031234.
            UInt32 handleAddress = ServlinkAccessType(accessType) << 24;
            handleAddress |= ServlinkType(dataTypeDescriptor) << 16;
            handleAddress |= address.Value;
            return handleAddress;
        }

        /// <summary>
        /// Determines the Servlink access type.
        /// </summary>
        /// <param name="accessType">
        /// <see cref="Obtanix.Sid.AccessType" /> property.
        /// </param>
        /// <returns>
        /// Servlink access type.
        /// </returns>
        private static UInt32 ServlinkAccessType(AccessType accessType)
        {
            // Both read only kinds map to monitor; every other access type, unknown ones included,
            // maps to tuneable.
            switch (accessType)
            {
                case AccessType.MonitorReadOnly:
                case AccessType.TuneableReadOnly:
                    return ServlinkMonitor;
                default:
                    return ServlinkTuneable;
            }
        }

        private static UInt32 ServlinkType(IDataTypeDescriptor dataTypeDescriptor)
        {
            // Null and array types give type code 0.
            if (dataTypeDescriptor == null)
            {
                return 0;
            }

            if (dataTypeDescriptor is IntegerDescriptor)
            {
                IntegerDescriptor intDescriptor = (IntegerDescriptor)dataTypeDescriptor;
                if (intDescriptor.IsSigned)
                {
                    switch (intDescriptor.Size)
                    {
                        case 8:
                            return ServlinkInt8;
                        case 16:
                            return ServlinkInt16;
                        case 32:
                            return ServlinkInt32;
                    }
                }
                else
                {
                    switch (intDescriptor.Size)
                    {
                        case 8:
                            return ServlinkUInt8;
                        case 16:
                            return ServlinkUInt16;
                        case 32:
                            return ServlinkUInt32;
                    }
                }
                throw new Exception("ServlinkHandleBuilder.ConvertDataTypeToServlinkType():  Integer Data Type size " +
                    intDescriptor.Size + " is not supported.");
            }
            else if (dataTypeDescriptor is BooleanDescriptor)
            {
                return ServlinkBoolean;
            }
            else if (dataTypeDescriptor is FloatDescriptor)
            {
                return ServlinkFloat;
            }
            else if (dataTypeDescriptor is FixedRealDescriptor)
            {
                FixedRealDescriptor fixedRealDataType = (FixedRealDescriptor)dataTypeDescriptor;
                // Any whole size other than 8 is treated as 16x16.
                if (fixedRealDataType.WholeSize == 8)
                {
                    return ServlinkFixed8x8;
                }
                else
                {
                    return ServlinkFixed16x16;
                }
            }
            else if (dataTypeDescriptor.GetType() == typeof(StringDescriptor))
            {
                return ServlinkString;
            }
            else if (dataTypeDescriptor is ArrayDescriptor)
            {
                return 0;
            }
            throw new Exception("ServlinkHandleBuilder.ConvertDataTypeToServlinkType():  UnknownDataType.");
        }
        #endregion Format 1 handles

        #region Format 2 handles

        /// <summary>
        /// Format2 a handle (address) using format 2.
        /// </summary>
        /// <param name="dataTypeDescriptor">
        ///     <see cref="IDataTypeDescriptor"/> object that represents the data type of the ToolParameterType.
        ///     This type must correspond to the ECM RAM or ROM location value in <para>address</para>.
        /// </param>
        /// <param name="address">ECM RAM or ROM address to read or write.</param>
        /// <param name="accessType"><see cref="AccessType"/> property</param>
        /// <returns>Handle with the correct format.</returns>
        private static UInt32 Format2Handle(IDataTypeDescriptor dataTypeDescriptor, UInt32? address, AccessType accessType)
        {
            if (address.Value > 0xFFFFFF)
            {
                throw new ArgumentOutOfRangeException("Format2 handles cannot use more than 24-bits.");
            }

            // Format 2 layout is write flag in bit 31, type in bits 24 to 30, address in 0 to 23.
            // Example: writable Boolean16 (3) at 0x001000 gives 0x83001000.
            UInt32 handleAddress = IsWriteAllowed(accessType) ? 0x80000000 : (uint)0;

            handleAddress |= (UInt32)GetFormat2Type(dataTypeDescriptor) << 24;
            handleAddress |= address.Value;
            return handleAddress;
        }


        /// <summary>
        /// Retreives whether the field is writable given the access type.
        /// </summary>
        /// <param name="accessType"><see cref="Obtanix.Sid.AccessType"/> property</param>
        /// <returns>True if field is writable.</returns>
        private static bool IsWriteAllowed(AccessType accessType)
        {
            // Only the four ReadWrite kinds set the write bit.
            switch (accessType)
            {
                case AccessType.MonitorReadWrite:
                case AccessType.TuneableReadWrite:
                case AccessType.VariableReadWrite:
                case AccessType.CalibrationReadWrite:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Describes a Servlink F2 type
        /// </summary>
        enum Format2Type : uint
        {
            Unspecified = 0,
            NullTerminatedString = 1,
            Boolean8 = 2,
            Boolean16 = 3,
            Boolean32 = 4,
            Unspecified8 = 5,
            Unspecified16 = 6,
            Unspecified32 = 7,
        }

        /// <summary>
        /// Converts a <see cref="IDataTypeDescriptor"/> object to the corresponding ServlinkFormat2 type (0 - 7).
        /// </summary>
        private static Format2Type GetFormat2Type(IDataTypeDescriptor dataTypeDescriptor)
        {
            if (dataTypeDescriptor == null || dataTypeDescriptor is ArrayDescriptor)
            {
                return Format2Type.Unspecified;
            }
            // An `is` test, so unlike format 1 this also matches subclasses.
            if (dataTypeDescriptor is StringDescriptor)
            {
                return Format2Type.NullTerminatedString;
            }

            if (dataTypeDescriptor is BooleanDescriptor)
            {
                BooleanDescriptor booleanDescriptor = (BooleanDescriptor)dataTypeDescriptor;
                switch (booleanDescriptor.Size)
                {
                    case 8:
                        return Format2Type.Boolean8;
                    case 16:
                        return Format2Type.Boolean16;
                    case 32:
                        return Format2Type.Boolean32;
                    default:
                        throw new FormatException("Unsupported type");
                }
            }

            if (dataTypeDescriptor is IntegerDescriptor || dataTypeDescriptor is FixedRealDescriptor)
            {
                int size;
                if (dataTypeDescriptor is IntegerDescriptor)
                {
                    IntegerDescriptor intType = (IntegerDescriptor)dataTypeDescriptor;
                    size = intType.Size;
                }
                else
                {
                    FixedRealDescriptor fixType = (FixedRealDescriptor)dataTypeDescriptor;
                    // Fixed point size is whole plus fraction bits, so 8.8 maps to the 16 bit
                    // type.
                    size = fixType.WholeSize + fixType.FractionSize;
                }

                switch (size)
                {
                    case 8:
                        return Format2Type.Unspecified8;
                    case 16:
                        return Format2Type.Unspecified16;
                    case 32:
                        return Format2Type.Unspecified32;
                    default:
                        throw new FormatException("Unsupported type");
                }
            }

            if (dataTypeDescriptor is FloatDescriptor)
            {
                // Floats are always coded as an unspecified 32 bit value.
                return Format2Type.Unspecified32;
            }
            throw new FormatException("Unsupported type");
        }

        #endregion Format 2 handles

        public enum HandleFormat
        {
            Format1,        // Any AccessType(0xFF) can be used.  Address can not be greater than 0xFFFF.
            Format2,
            Unspecified
        }
    }
}
