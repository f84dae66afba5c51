/*
 * Generic query that sends a block type and a repeat group name under a command id chosen by the
 * caller, answered with ResultType. GetMinMaxRepeats carries the same two values but fixes the
 * result to IntegerResult.
 */
using Newtonsoft.Json;

namespace GAPAPI
{
    public class GetBlockTypeRepeatsData<ResultType> : CommandBase<ResultType>
    {
        [JsonConstructor]
        public GetBlockTypeRepeatsData() : base(CommandId.Initialize)
        { }

        public GetBlockTypeRepeatsData(CommandId command, string blockType, string repeatGroupName, System.Action<CommandBase> finished) : base(command, finished)
        {
            BlockType = blockType;
            RepeatGroupName = repeatGroupName;
        }

        #region Properties

        public string BlockType { get; set; }
        public string RepeatGroupName { get; set; }

        #endregion
    }
}
