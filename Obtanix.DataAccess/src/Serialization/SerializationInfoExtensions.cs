/*
 * Rebuilds an object of type T from a SerializationInfo without a formatter, replaying the
 * formatter's steps in order: the non-public serialization constructor, an OnDeserialized method,
 * then IDeserializationCallback. All three run under one DocumentSerializationContext carrying the
 * requested version, which is told at the end that deserialization has finished.
 */
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace Obtanix.DataAccess.Serialization
{
    public static class SerializationInfoExtensions
    {
        /// <summary>
        /// Deserializes the specified instance.
        /// </summary>
        /// <typeparam name="T">Class to be deserialized</typeparam>
        /// <param name="info">information</param>
        /// <param name="version">version to be compatible with</param>
        /// <returns>deserialized instance</returns>
        public static T Deserialize<T>(
            this SerializationInfo info,
            int version)
        {
            var ctx = new DocumentSerializationContext(version);
            var sc = new StreamingContext(StreamingContextStates.File, ctx);
            var t = typeof(T);
            // With CreateInstance the member name is not used; the constructor is chosen by its
            // (SerializationInfo, StreamingContext) arguments and must be a non-public instance
            // constructor.
            var deserialized = (T)t.InvokeMember(
                "T",
                BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.CreateInstance,
                null, null, new object[] { info, sc });
            // Only the first non-public instance method marked OnDeserialized is run, and public
            // ones are not searched.
            var method =
                t.GetMethods(BindingFlags.Instance | BindingFlags.NonPublic)
                    .Where(m => m.IsDefined(typeof(OnDeserializedAttribute)))
                    .FirstOrDefault();
            if (method != null)
                method.Invoke(deserialized, new object[] { sc });
            var desCallback = deserialized as IDeserializationCallback;
            if (desCallback != null)
                desCallback.OnDeserialization(null);
            ctx.SignalDeserializationFinished();
            return deserialized;
        }
    }
}
