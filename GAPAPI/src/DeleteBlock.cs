/*
 * Request for CommandId.DeleteBlock that names the single block to remove and expects a Result.
 * The parameterless constructor marked [JsonConstructor] is the one Newtonsoft.Json uses.
 */
using Newtonsoft.Json;

namespace GAPAPI
{
    public class DeleteBlock : CommandBase<Result>
    {
        [JsonConstructor]
        public DeleteBlock() : base(CommandId.DeleteBlock)
        { }

        public DeleteBlock(string blockName, System.Action<CommandBase> finished) : base(CommandId.DeleteBlock, finished)
        {
            BlockName = blockName;
        }

        #region Properties

        public string BlockName { get; set; }

        #endregion
    }
}
