using Newtonsoft.Json;

namespace GAPAPI
{
    /// <summary>Builds the CDR file of the loaded project.</summary>
    public class BuildCdrFile : CommandBase<CompletenessResult>
    {
        /// <summary>Builds the CDR file of the loaded project.</summary>
        [JsonConstructor]
        public BuildCdrFile() : base(CommandId.BuildCdrFile, null)
        {
        }

        /// <summary>Builds the CDR file of the loaded project.</summary>
        public BuildCdrFile(string arguments, System.Action<CommandBase> finished) :
            base(CommandId.BuildCdrFile, finished)
        {
            // The JSON text is stored and sent as given, with no parsing or check here, so a
            // malformed string only fails on the receiving side.
            Arguments = arguments;
        }

        /// <summary>Arguments of the build, passed as a JSON string.</summary>
        public string Arguments { get; set; }
    }
}
