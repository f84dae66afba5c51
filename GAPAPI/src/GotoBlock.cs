/*
 * Request for CommandId.GotoBlock that carries just a block name and expects a Result.
 * Newtonsoft.Json rebuilds it through the parameterless constructor.
 */
using Newtonsoft.Json;

namespace GAPAPI
{
    public class GotoBlock : CommandBase<Result>
    {
        [JsonConstructor]
        public GotoBlock() : base(CommandId.GotoBlock)
        { }

        public GotoBlock(string blockName, System.Action<CommandBase> finished) : base(CommandId.GotoBlock, finished)
        {
            BlockName = blockName;
        }

        #region Properties

        public string BlockName { get; set; }

        #endregion
    }
}
