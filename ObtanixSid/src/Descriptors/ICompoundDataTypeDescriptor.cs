using System;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// A type of values made of elements (arrays, structures), which scripts get as one primitive
    /// per element.
    /// </summary>
    public interface ICompoundDataTypeDescriptor : IDataTypeDescriptor
    {
        IConvertible[] ConvertToPrimitive(TextValue value);
    }
}
