using System.Runtime.Serialization;

namespace Obtanix.DataAccess.Serialization
{
    public static class SerializationContextExtensions
    {
        /// <summary>
        /// The context object of type T that the reader put in the streaming context, or null.
        /// </summary>
        public static T GetAdditionalContext<T>(this StreamingContext context) where T : class
        {
            return context.Context as T;
        }
    }
}
