/*
 * Request for CommandId.ImportModule that carries only a file name and expects a Result. Unlike
 * ImportModuleParameterization, it names no module.
 */
using Newtonsoft.Json;

namespace GAPAPI
{
    public class ImportModule : CommandBase<Result>
    {
        [JsonConstructor]
        public ImportModule() : base(CommandId.ImportModule)
        { }

        public ImportModule(string fileName, System.Action<CommandBase> finished) : base(CommandId.ImportModule, finished)
        {
            FileName = fileName;
        }

        #region Properties

        public string FileName { get; set; }

        #endregion
    }
}
