using System.IO;
using Newtonsoft.Json;

namespace Obtanix.DataSerialization
{
    /// <summary>
    /// Reads documents whose values are texts: strings that look like dates stay strings.
    /// </summary>
    public class ToolKitJsonTextReader : JsonTextReader
    {
        public ToolKitJsonTextReader(TextReader reader) : base(reader)
        {
            DateParseHandling = DateParseHandling.None;
        }
    }
}
