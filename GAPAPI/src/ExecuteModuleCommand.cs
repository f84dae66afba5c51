/*
 * Generic request that sends one module name under a command id chosen by the caller. One class
 * can therefore cover module-level commands whose responses differ in ResultType.
 */
using Newtonsoft.Json;

namespace GAPAPI
{
    public class ExecuteModuleCommand<ResultType> : CommandBase<ResultType>
    {
        [JsonConstructor]
        public ExecuteModuleCommand() : base(CommandId.Initialize)
        { }

        public ExecuteModuleCommand(CommandId command, string moduleName, System.Action<CommandBase> finished) : base(command, finished)
        {
            ModuleName = moduleName;
        }

        #region Properties

        public string ModuleName { get; set; }

        #endregion
    }
}
