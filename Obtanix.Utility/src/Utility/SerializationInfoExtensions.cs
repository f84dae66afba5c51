using System;
using System.Runtime.Serialization;

namespace Obtanix.Utility
{
    /// <summary>Typed and tolerant reads of the values an ISerializable type stored.</summary>
    public static class SerializationInfoExtensions
    {
        /// <summary>Whether a value of this name was stored.</summary>
        public static bool Exists(this SerializationInfo info, string name)
        {
            foreach (SerializationEntry entry in info)
            {
                if (entry.Name == name)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Whether a value of this name was stored as the given type, so that older layouts that stored another type can be told apart.</summary>
        public static bool CanGetValue(this SerializationInfo info, string name, Type type)
        {
            foreach (SerializationEntry entry in info)
            {
                if (entry.Name == name)
                {
                    return entry.Value == null ? !type.IsValueType : type.IsInstanceOfType(entry.Value);
                }
            }
            return false;
        }

        public static T Get<T>(this SerializationInfo info, string name)
        {
            return (T)info.GetValue(name, typeof(T));
        }

        public static bool TryGet<T>(this SerializationInfo info, string name, out T value)
        {
            if (info.CanGetValue(name, typeof(T)))
            {
                value = info.Get<T>(name);
                return true;
            }
            value = default(T);
            return false;
        }
    }
}
