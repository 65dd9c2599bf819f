namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// A device function, run by writing to its invoke parameter.
    /// </summary>
    public interface IFunctionDescriptor
    {
        ParameterName Name { get; }
        ParameterDescriptor InvokeParameterDescriptor { get; }
    }
}
