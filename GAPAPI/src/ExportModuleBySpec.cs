/*
 * Request for CommandId.ExportModuleBySpec that pairs an export file name with one
 * ModuleExportSpec and is answered with a Result.
 */
using Newtonsoft.Json;

namespace GAPAPI
{
    public class ExportModuleBySpec : CommandBase<Result>
    {
        [JsonConstructor]
        public ExportModuleBySpec() : base(CommandId.ExportModuleBySpec)
        { }

        public ExportModuleBySpec(string exportFileName, ModuleExportSpec exportSpec, System.Action<CommandBase> finished) : base(CommandId.ExportModuleBySpec, finished)
        {
            ExportFileName = exportFileName;
            // ExportProject takes an array of the same spec type and one file name instead of a
            // single spec.
            ExportSpec = exportSpec;
        }

        #region Properties

        public string ExportFileName { get; set; }
        public ModuleExportSpec ExportSpec { get; set; }

        #endregion
    }
}
