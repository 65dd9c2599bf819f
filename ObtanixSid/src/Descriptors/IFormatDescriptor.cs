using System;

namespace Obtanix.Sid.Descriptors
{
    public interface IFormatDescriptor
    {
        /// <summary>
        /// The value written with a .NET number format (null for the type's default) in the
        /// provider's culture.
        /// </summary>
        string Format(TextValue value, string numberFormat, IFormatProvider provider);
    }
}
