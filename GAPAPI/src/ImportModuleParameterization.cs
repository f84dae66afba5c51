/*
 * Request for CommandId.ImportModuleParameterization that names a module and a file name and is
 * answered with a Result. ExportModuleParameterization carries the same pair of values.
 */
using Newtonsoft.Json;

namespace GAPAPI
{
    public class ImportModuleParameterization : CommandBase<Result>
    {
        [JsonConstructor]
        public ImportModuleParameterization() : base(CommandId.ImportModuleParameterization)
        { }

        public ImportModuleParameterization(string moduleName, string fileName, System.Action<CommandBase> finished) : base(CommandId.ImportModuleParameterization, finished)
        {
            ModuleName = moduleName;
            FileName = fileName;
        }

        #region Properties

        public string ModuleName { get; set; }
        public string FileName { get; set; }

        #endregion
    }
}
