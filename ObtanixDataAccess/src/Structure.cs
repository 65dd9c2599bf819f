using Obtanix.Sid;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// One structure value read from a device, such as one event of an event list.
    /// </summary>
    public class Structure : IStructure
    {
        public Structure(TextValue[] value)
        {
            Value = value;
        }

        public TextValue[] Value { get; private set; }
    }
}
