/*
 * Query with a command id chosen by the caller that sends a block type and a repeat group name.
 * Its response type is fixed to IntegerResult, so the class can serve more than one integer-valued
 * repeat lookup.
 */
using Newtonsoft.Json;

namespace GAPAPI
{
    public class GetMinMaxRepeats : CommandBase<IntegerResult>
    {
        [JsonConstructor]
        public GetMinMaxRepeats() : base(CommandId.Initialize)
        { }

        public GetMinMaxRepeats(CommandId command, string blockType, string repeatGroupName, System.Action<CommandBase> finished) : base(command, finished)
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
