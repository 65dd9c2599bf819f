namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// The type of a parameter that is one bit field of another parameter, its base.
    /// </summary>
    public interface IBitFieldDataTypeDescriptor : IDataTypeDescriptor
    {
        ParameterName BaseParameterName { get; }
    }
}
