/*
 * Request for CommandId.CreateModuleGroup that carries a root item number, a group name and the
 * module names for the group, and is answered with a Result.
 */
using Newtonsoft.Json;

namespace GAPAPI
{
    public class CreateModuleGroup : CommandBase<Result>
    {
        [JsonConstructor]
        public CreateModuleGroup() : base(CommandId.CreateModuleGroup)
        { }

        public CreateModuleGroup(int rootItemNumber, string groupName, string[] moduleNames, System.Action<CommandBase> finished) : base(CommandId.CreateModuleGroup, finished)
        {
            RootItemNnumber = rootItemNumber;
            GroupName = groupName;
            ModuleNames = moduleNames;
        }

        #region Properties

        /// <summary>
        /// Newtonsoft.Json writes the property name by default exactly as spelled, RootItemNnumber,
        /// so both ends of the exchange must use this spelling.
        /// </summary>
        public int RootItemNnumber { get; set; }
        public string GroupName { get; set; }
        public string[] ModuleNames { get; set; }

        #endregion
    }
}
