using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Obtanix.DataSerialization
{
    /// <summary>The kinds of document that have JSON schemas.</summary>
    public enum SchemaType
    {
        SettingsFile = 0
    }

    public class SchemaResolution
    {
        public bool CanResolve { get; set; }
    }

    public class ValidationResult
    {
        public bool IsValid { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// Base of the JSON serializers of documents: serializers that write and read the types a
    /// binder names, and the schemas documents are checked against. No schema ships with this
    /// program, so none resolves.
    /// </summary>
    public class JsonSerializationService
    {
        public JsonSerializer GetJsonSerializer(ISerializationBinder binder)
        {
            return JsonSerializer.Create(new JsonSerializerSettings
            {
                SerializationBinder = binder,
                TypeNameHandling = TypeNameHandling.Auto,
                DateParseHandling = DateParseHandling.None,
                // A loop is the same object again, not an equal one: a value of one equals the value it holds.
                EqualityComparer = ReferenceEqualityComparer.Instance
            });
        }

        public SchemaResolution CanResolveSchema(SchemaType schemaType, int version)
        {
            return new SchemaResolution { CanResolve = false };
        }

        public ValidationResult Validate(SchemaType schemaType, int version, JObject document)
        {
            return new ValidationResult { IsValid = false, Message = $"No {schemaType} schema for version {version}." };
        }
    }
}
