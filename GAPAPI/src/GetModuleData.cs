/*
 * Generic query that sends a module name under a command id chosen by the caller. It has the same
 * members as ExecuteModuleCommand under a different class name.
 */
using Newtonsoft.Json;

namespace GAPAPI
{
    public class GetModuleData<ResultType> : CommandBase<ResultType>
    {
        [JsonConstructor]
        public GetModuleData() : base(CommandId.Initialize)
        { }

        public GetModuleData(CommandId command, string moduleName, System.Action<CommandBase> finished) : base(command, finished)
        {
            ModuleName = moduleName;
        }

        #region Properties

        public string ModuleName { get; set; }

        #endregion
    }
}
