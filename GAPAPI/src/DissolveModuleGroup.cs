/*
 * Request for CommandId.DissolveModuleGroup that identifies a group only by its root item number,
 * the kind of number CreateModuleGroup also takes, and expects a Result.
 */
using Newtonsoft.Json;

namespace GAPAPI
{
    public class DissolveModuleGroup : CommandBase<Result>
    {
        [JsonConstructor]
        public DissolveModuleGroup() : base(CommandId.DissolveModuleGroup)
        { }

        public DissolveModuleGroup(int rootItemNumber, System.Action<CommandBase> finished) : base(CommandId.DissolveModuleGroup, finished)
        {
            RootItemNumber = rootItemNumber;
        }

        #region Properties

        public int RootItemNumber { get; set; }

        #endregion
    }
}
