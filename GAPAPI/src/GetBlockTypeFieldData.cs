/*
 * Generic query that sends a block type and a field definition name under a command id chosen by
 * the caller, answered with ResultType. The deserialization constructor passes
 * CommandId.Initialize to the base.
 */
using Newtonsoft.Json;

namespace GAPAPI
{
    public class GetBlockTypeFieldData<ResultType> : CommandBase<ResultType>
    {
        [JsonConstructor]
        public GetBlockTypeFieldData() : base(CommandId.Initialize)
        { }

        public GetBlockTypeFieldData(CommandId command, string blockType, string fieldDefName, System.Action<CommandBase> finished) : base(command, finished)
        {
            BlockType = blockType;
            FieldDefName = fieldDefName;
        }

        #region Properties

        public string BlockType { get; set; }
        public string FieldDefName { get; set; }

        #endregion
    }
}
