namespace Obtanix.DataSerialization
{
    /// <summary>How a document was serialized: Version0 with the binary formatter, Version1 as JSON.</summary>
    public enum SerializationEngineType
    {
        Version0 = 0,
        Version1 = 1
    }

    /// <summary>A serialization context that says which engine is serializing.</summary>
    public interface ISerializationEngineTypeProvider
    {
        SerializationEngineType EngineType { get; }
    }
}
