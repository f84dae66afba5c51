using System.Runtime.Serialization;

namespace Obtanix.DataSerialization
{
    public static class StreamingContextExtensions
    {
        /// <summary>Whether the document is being serialized as JSON, as its context says.</summary>
        public static bool UsingJsonSerialization(this StreamingContext context)
        {
            return context.Context is ISerializationEngineTypeProvider provider && provider.EngineType == SerializationEngineType.Version1;
        }

        /// <summary>The additional context the serialization was given, when it is a T.</summary>
        public static T GetAdditionalContext<T>(this StreamingContext context) where T : class
        {
            return context.Context as T;
        }
    }
}
