/*
 * Request for CommandId.InsertNewModuleAfter that names an existing module and the new module's
 * name, answered with a StringResult. It differs from InsertNewModuleBefore only in its command
 * id.
 */
using Newtonsoft.Json;

namespace GAPAPI
{
    public class InsertNewModuleAfter : CommandBase<StringResult>
    {
        [JsonConstructor]
        public InsertNewModuleAfter() : base(CommandId.InsertNewModuleAfter)
        { }

        public InsertNewModuleAfter(string moduleName, string newModuleName, System.Action<CommandBase> finished) : base(CommandId.InsertNewModuleAfter, finished)
        {
            ModuleName = moduleName;
            NewModuleName = newModuleName;
        }

        #region Properties

        public string ModuleName { get; set; }
        public string NewModuleName { get; set; }

        #endregion
    }
}
