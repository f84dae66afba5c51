/*
 * Query for CommandId.GetModuleGroupItemNames that identifies a module group by its root item
 * number and gets the names back as a StringArrayResult.
 */
using Newtonsoft.Json;

namespace GAPAPI
{
    public class GetModuleGroupItemNames : CommandBase<StringArrayResult>
    {
        [JsonConstructor]
        public GetModuleGroupItemNames() : base(CommandId.GetModuleGroupItemNames)
        { }

        public GetModuleGroupItemNames(int rootItemNumber, System.Action<CommandBase> finished) : base(CommandId.GetModuleGroupItemNames, finished)
        {
            RootItemNumber = rootItemNumber;
        }

        #region Properties

        public int RootItemNumber { get; set; }

        #endregion
    }
}
