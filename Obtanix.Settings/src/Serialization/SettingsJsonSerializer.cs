/*
 * Writes and reads settings files as JSON through Json.NET, using the settings type binder and a
 * version-aware enumeration converter. Serialize turns a header and a Hashtable of values into
 * UTF-8 JSON. DeserializeHeader reads the stream as text without decompression and picks out the
 * Header object. DeserializeSettingsParams gzip-decompresses, parses the document once, starts
 * schema validation in the background and rebuilds the Hashtable in its version's layout. Read
 * failures surface as an Exception with a fixed message prefix, with the cause kept as the inner
 * exception.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Obtanix.DataAccess;
using Obtanix.DataSerialization;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;

namespace Obtanix.Settings.Serialization
{
    public class SettingsJsonSerializer : JsonSerializationService
    {
        public SettingsJsonSerializer()
        {
           
        }

        public void Serialize(SettingsHeader header, Hashtable settingsParams, Stream outStream, int versionNumber)
        {
            var serializer = GetJsonSerializer(versionNumber);
            
            // The whole document is built in memory first, then copied to outStream as UTF-8 bytes
            // without a byte order mark; outStream is written but not closed.
            StringBuilder sb = new StringBuilder();
            using (StringWriter sw = new StringWriter(sb))
            {
                using (JsonWriter writer = new JsonTextWriter(sw))
                {
                    serializer.Serialize(writer, new SerializableSettingsFile(header, settingsParams));

                    byte[] outbytes = Encoding.UTF8.GetBytes(sb.ToString());
                    outStream.Write(outbytes, 0, outbytes.Length);
                }
            }
        }

        public SettingsHeader DeserializeHeader(Stream inStream)
        {
            try
            {
                // Disposing the StreamReader also closes inStream, so the caller cannot reuse that
                // stream afterwards.
                using (StreamReader sr = new StreamReader(inStream))
                {
                    using (ToolKitJsonTextReader settingsJsonTextReader = new ToolKitJsonTextReader(sr))
                    {
                        while (settingsJsonTextReader.Read())
                        {
                            // Stops at the first StartObject token whose path is Header and reads
                            // only that object; tokens before it are skipped and anything after it
                            // is never read.
                            if (settingsJsonTextReader.Path == "Header" &&
                                settingsJsonTextReader.TokenType == JsonToken.StartObject)
                            {
                                JObject headerObject = JObject.Load(settingsJsonTextReader);

                                return headerObject.ToObject<SettingsHeader>();
                            }
                        }
                    }
                }

                // Reached when the stream ends without a Header object; the catch below wraps this
                // too, so callers see the prefixed Exception rather than InvalidDataException.
                throw new InvalidDataException("Unable to deserialize settings header data.");
            }
            catch (Exception e)
            {
                throw new Exception("Unable to deserialize settings header data : " + e.Message, e);
            }
        }

        public Hashtable DeserializeSettingsParams(int version, StreamingContext streamingContext, Stream stream,
           string filePath)
        {
            try
            {
                JObject settingsJObject;
                var serializer = GetJsonSerializer(version);
                serializer.Context = streamingContext;
                
                using (FormattedStream fs = new FormattedStream(stream))
                {
                    // Data coming out of FormattedStream is gzip-decompressed before any JSON is
                    // parsed.
                    using (GZipStream gzipStream = new GZipStream(fs, CompressionMode.Decompress))
                    {
                        using (StreamReader sr = new StreamReader(gzipStream))
                        {
                            using (JsonReader settingsJsonReader = new ToolKitJsonTextReader(sr))
                            {
                                // Parsing once into a JObject lets validation and deserialization
                                // both work from the same in-memory tree instead of reading the
                                // stream twice.
                                settingsJObject = JObject.Load(settingsJsonReader);
                                // Validation is not awaited: it runs on a separate task, and its
                                // outcome only reaches the trace log, never the Hashtable returned
                                // here.
                                Task.Factory.StartNew(() => Validate(version, settingsJObject, filePath));

                                 
                                using (JsonReader settingsJsonTokenReader = settingsJObject.CreateReader())
                                {
                                    // Version 25 files keep Settings as an object keyed by
                                    // parameter name; every other version uses the list of
                                    // name/value entries that SerializableSettingsFile writes.
                                    switch (version)
                                    {
                                        case 25:
                                            return DeserializeVersion25SettingsParams(settingsJsonTokenReader, serializer);
                                        default:
                                            var settingsFile = serializer.Deserialize<SerializableSettingsFile>(settingsJsonTokenReader);
                                            var hashtable = new Hashtable();
                                            foreach (var entry in settingsFile.Settings)
                                            {
                                                // Hashtable.Add throws on a name already added,
                                                // which surfaces as the wrapped "Unable to
                                                // deserialize settings data" exception.
                                                hashtable.Add(entry.ParameterName, entry.Value);
                                            }

                                            return hashtable;
                                    }
                                } 
                            }

                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Unable to deserialize settings data : " + e.Message, e);
            }
        }

        /// <summary>
        /// Walks every token and, at the Settings object, deserializes it to a string-to-object
        /// dictionary, then adds each pair under a ParameterName built from the key. For example,
        /// Settings {"A":1,"B":2} yields A mapped to 1 and B mapped to 2. Tokens elsewhere leave
        /// the dictionary empty and add nothing.
        /// </summary>
        private Hashtable DeserializeVersion25SettingsParams(JsonReader jObjectReader, JsonSerializer serializer)
        {
            var settings = new Hashtable();
            while (jObjectReader.Read())
            {
                var parameters = new Dictionary<string, object>();
                if (jObjectReader.Path == "Settings" &&
                    jObjectReader.TokenType == JsonToken.StartObject)
                {
                    // Loading leaves the reader on the object's closing token, so the next Read
                    // moves past it and the inner tokens are not visited again.
                    JObject parameterObject = JObject.Load(jObjectReader);
                    using (JsonReader reader = parameterObject.CreateReader())
                    {
                        parameters = serializer.Deserialize<Dictionary<string, object>>(reader);
                    }
                }

                foreach (var parameter in parameters)
                {
                    settings.Add(new ParameterName(parameter.Key), parameter.Value);
                }
            }

            return settings;
        }
           

        /// <summary>
        /// Checks the loaded document against the settings schema for its version and writes a
        /// failure to the diagnostic log; with no schema for that version it returns at once.
        /// </summary>
        private void Validate(int schemaVersion, JObject settingsJObject, string filePath)
        {
            // Every failure, including one while resolving the schema, is caught and traced here,
            // since nothing awaits this task to observe it.
            try
            {
                var schemaResolution = CanResolveSchema(SchemaType.SettingsFile, schemaVersion);
                if (!schemaResolution.CanResolve)
                {
                    return;
                }

                var validationResults = Validate(SchemaType.SettingsFile, schemaVersion, settingsJObject);
                if (!validationResults.IsValid)
                {
                    var messageBuilder = new StringBuilder();
                    messageBuilder.AppendFormat("Validation against schema failed for settings file : {0}",
                        filePath);
                    messageBuilder.AppendLine();
                    messageBuilder.Append(validationResults.Message);
                    System.Diagnostics.Trace.WriteLine(messageBuilder.ToString());
                }
            }
            catch (Exception e)
            {
                var messageBuilder = new StringBuilder();
                messageBuilder.AppendFormat("Unexpected eror occured while validating settings file : {0}",
                    filePath);
                messageBuilder.AppendLine();
                messageBuilder.Append(e.InnerException);
                System.Diagnostics.Trace.WriteLine(messageBuilder.ToString());
            }
        }

        /// <summary>
        /// Builds the serializer for one version, with the settings type binder, indented output
        /// and the enumeration converter set to that version.
        /// </summary>
        private JsonSerializer GetJsonSerializer(int version)
        {
            var serializer = GetJsonSerializer(new SettingsTypesBinder());
            serializer.Formatting = Formatting.Indented;
            
            serializer.Converters.Add(new EnumerationDescriptorJsonConverter(version));

            return serializer;
        }
    }
}
