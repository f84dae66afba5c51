/*
 * Generic query with no payload beyond a command id chosen by the caller and a ResultType
 * response. It mirrors ExecuteCommand.
 */
using Newtonsoft.Json;

namespace GAPAPI
{
    public class GetProjectData<ResultType> : CommandBase<ResultType>
    {
        [JsonConstructor]
        public GetProjectData() : base(CommandId.Initialize)
        { }

        public GetProjectData(CommandId command, System.Action<CommandBase> finished) : base(command, finished) { }

    }
}
