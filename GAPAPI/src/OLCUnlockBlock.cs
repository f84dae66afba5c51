/*
 * Request for CommandId.OLCUnlockBlock that carries only a block name and expects a Result.
 * Newtonsoft.Json rebuilds it through the parameterless constructor and the public setter.
 */
using Newtonsoft.Json;

namespace GAPAPI
{
    public class OLCUnlockBlock : CommandBase<Result>
    {
        [JsonConstructor]
        public OLCUnlockBlock() : base(CommandId.OLCUnlockBlock)
        { }

        public OLCUnlockBlock(string blockName, System.Action<CommandBase> finished) : base(CommandId.OLCUnlockBlock, finished)
        {
            BlockName = blockName;
        }

        #region Properties

        public string BlockName { get; set; }

        #endregion
    }
}
