/*
 * Request for CommandId.CreateModuleGroupAt that gives its location as a module name instead of a
 * root item number, plus the group name and member module names. It is answered with a Result.
 */
using Newtonsoft.Json;

namespace GAPAPI
{
    public class CreateModuleGroupAt : CommandBase<Result>
    {
        [JsonConstructor]
        public CreateModuleGroupAt() : base(CommandId.CreateModuleGroupAt)
        { }

        public CreateModuleGroupAt(string moduleName, string groupName, string[] moduleNames, System.Action<CommandBase> finished) : base(CommandId.CreateModuleGroupAt, finished)
        {
            ModuleName = moduleName;
            GroupName = groupName;
            // The array reference is stored as passed, not copied, so changes to the caller's
            // array before serialization show up in the request.
            ModuleNames = moduleNames;
        }

        #region Properties

        public string ModuleName { get; set; }
        public string GroupName { get; set; }
        public string[] ModuleNames { get; set; }

        #endregion
    }
}
