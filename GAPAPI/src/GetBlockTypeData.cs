/*
 * Generic query that sends a block type name under a command id chosen by the caller, so one class
 * covers lookups whose responses differ in ResultType.
 */
using Newtonsoft.Json;

namespace GAPAPI
{
    public class GetBlockTypeData<ResultType> : CommandBase<ResultType>
    {
        [JsonConstructor]
        public GetBlockTypeData() : base(CommandId.Initialize)
        { }

        public GetBlockTypeData(CommandId command, string blockType, System.Action<CommandBase> finished) : base(command, finished)
        {
            BlockType = blockType;
        }

        #region Properties

        public string BlockType { get; set; }

        #endregion
    }
}
