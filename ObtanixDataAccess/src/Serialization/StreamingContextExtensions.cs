using System.Runtime.Serialization;

namespace Obtanix.DataSerialization
{
    public static class StreamingContextExtensions
    {
        /// <summary>
        /// True while Json.NET reads or writes. It hands callbacks a context of no storage states
        /// unless told otherwise, while BinaryFormatter's contexts name File or Persistence.
        /// </summary>
        public static bool UsingJsonSerialization(this StreamingContext context)
        {
            return (context.State & (StreamingContextStates.File | StreamingContextStates.Persistence)) == 0;
        }
    }
}
