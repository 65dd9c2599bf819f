namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// An attribute of an event that an event list shows in a column.
    /// </summary>
    public interface IEventAttributeDescriptor
    {
        string Name { get; }
        IDataTypeDescriptor DataTypeDescriptor { get; }
    }
}
