using System;
using System.Runtime.Serialization;

namespace Obtanix.Utility
{
    /// <summary>
    /// Lets a deserialization constructor read fields that older versions did not store, or
    /// stored as another type.
    /// </summary>
    public static class SerializationInfoExtensions
    {
        public static bool Exists(this SerializationInfo info, string name)
        {
            return Find(info, name) != null;
        }

        /// <summary>
        /// True when the field is stored and holds null or a value of the given type.
        /// </summary>
        public static bool CanGetValue(this SerializationInfo info, string name, Type type)
        {
            SerializationEntry? entry = Find(info, name);
            return entry.HasValue && (entry.Value.Value == null || type.IsInstanceOfType(entry.Value.Value));
        }

        private static SerializationEntry? Find(SerializationInfo info, string name)
        {
            foreach (SerializationEntry entry in info)
            {
                if (entry.Name == name)
                {
                    return entry;
                }
            }
            return null;
        }
    }
}
