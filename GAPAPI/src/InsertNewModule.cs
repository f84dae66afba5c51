/*
 * Request for CommandId.InsertNewModule that places a new module by root item number and group
 * module number, answered with a StringResult. InsertNewModuleAfter and InsertNewModuleBefore
 * place it relative to a named module instead.
 */
using Newtonsoft.Json;

namespace GAPAPI
{
    public class InsertNewModule : CommandBase<StringResult>
    {
        [JsonConstructor]
        public InsertNewModule() : base(CommandId.InsertNewModule)
        { }

        public InsertNewModule(int rootItemNumber, int groupModuleNumber, string newModuleName, System.Action<CommandBase> finished) : base(CommandId.InsertNewModule, finished)
        {
            RootItemNumber = rootItemNumber;
            GroupModuleNumber = groupModuleNumber;
            NewModuleName = newModuleName;
        }

        #region Properties

        public int RootItemNumber { get; set; }
        public int GroupModuleNumber { get; set; }
        public string NewModuleName { get; set; }

        #endregion
    }
}
