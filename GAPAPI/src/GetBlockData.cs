/*
 * Generic query that sends a block name under a command id chosen by the caller, so one class
 * covers block lookups whose responses differ in ResultType.
 */
using Newtonsoft.Json;

namespace GAPAPI
{
    public class GetBlockData<ResultType> : CommandBase<ResultType>
    {
        [JsonConstructor]
        public GetBlockData() : base(CommandId.Initialize)
        { }

        public GetBlockData(CommandId command, string blockName, System.Action<CommandBase> finished) : base(command, finished)
        {
            BlockName = blockName;
        }

        #region Properties

        public string BlockName { get; set; }

        #endregion
    }
}
