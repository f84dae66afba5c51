/*
 * Generic request with no payload; the caller supplies both the command id and the ResultType of
 * the response, the same shape as GetProjectData.
 */
using Newtonsoft.Json;

namespace GAPAPI
{
    public class ExecuteCommand<ResultType> : CommandBase<ResultType>
    {
        [JsonConstructor]
        public ExecuteCommand() : base(CommandId.Initialize)
        { }

        public ExecuteCommand(CommandId command, System.Action<CommandBase> finished) : base(command, finished) { }

    }
}
