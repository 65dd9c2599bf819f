using System;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// A type of single values, which scripts get as .NET primitives.
    /// </summary>
    public interface IBasicDataTypeDescriptor : IDataTypeDescriptor
    {
        IConvertible ConvertToPrimitive(TextValue value);
    }
}
