/*
 * Request for CommandId.ExportModuleParameterization that names a module and a file name, answered
 * with a Result. ImportModuleParameterization carries the same two values under its own command
 * id.
 */
using Newtonsoft.Json;

namespace GAPAPI
{
    public class ExportModuleParameterization : CommandBase<Result>
    {
        [JsonConstructor]
        public ExportModuleParameterization() : base(CommandId.ExportModuleParameterization)
        { }

        public ExportModuleParameterization(string moduleName, string fileName, System.Action<CommandBase> finished) : base(CommandId.ExportModuleParameterization, finished)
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
