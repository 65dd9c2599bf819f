using System.Globalization;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// An array type. The device holds elements of DeviceDataType; the user sees elements of
    /// DataTypeDescriptor, which differs when an expression scales the values.
    /// </summary>
    public interface IArrayDescriptor : INumericDescriptor, ICompoundDataTypeDescriptor
    {
        int Size { get; }
        IDataTypeDescriptor DataTypeDescriptor { get; }
        IDataTypeDescriptor DeviceDataType { get; }

        /// <summary>
        /// True when the elements must ascend, as a lookup table's index must.
        /// </summary>
        bool IsMonotonicRestricted { get; }

        /// <summary>
        /// Both work on one element or on a whole array value.
        /// </summary>
        TextValue UserToDevice(TextValue userValue);
        TextValue DeviceToUser(TextValue deviceValue, string numberFormat, CultureInfo cultureInfo);
    }
}
