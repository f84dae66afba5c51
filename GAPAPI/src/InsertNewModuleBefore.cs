/*
 * Request for CommandId.InsertNewModuleBefore that names an existing module and the new module's
 * name, answered with a StringResult. It differs from InsertNewModuleAfter only in its command id.
 */
using Newtonsoft.Json;

namespace GAPAPI
{
    public class InsertNewModuleBefore : CommandBase<StringResult>
    {
        [JsonConstructor]
        public InsertNewModuleBefore() : base(CommandId.InsertNewModuleBefore)
        { }

        public InsertNewModuleBefore(string moduleName, string newModuleName, System.Action<CommandBase> finished) : base(CommandId.InsertNewModuleBefore, finished)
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
