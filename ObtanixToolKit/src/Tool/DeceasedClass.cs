using System;
using System.Runtime.Serialization;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Stands, when an old tool file is read, for a class the program no longer has (the legacy
    /// binder maps those names to it): whatever such an object held is skipped, and the object is
    /// never written again.
    /// </summary>
    [Serializable]
    internal sealed class DeceasedClass : ISerializable
    {
        private DeceasedClass(SerializationInfo info, StreamingContext context)
        {
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
        }
    }
}
