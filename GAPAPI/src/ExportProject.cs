/*
 * Request for CommandId.ExportProject that carries one export file name and an array of
 * ModuleExportSpec entries. It is answered with a ResultArrayResult, where ExportModuleBySpec gets
 * a single Result.
 */
using Newtonsoft.Json;

namespace GAPAPI
{
    public class ExportProject : CommandBase<ResultArrayResult>
    {
        [JsonConstructor]
        public ExportProject() : base(CommandId.ExportProject)
        { }

        public ExportProject(string exportFileName, ModuleExportSpec[] exportSpecs, System.Action<CommandBase> finished) : base(CommandId.ExportProject, finished)
        {
            ExportFileName = exportFileName;
            // The array reference is stored, not copied, so edits to the caller's array before
            // serialization are included.
            ExportSpecs = exportSpecs;
        }

        #region Properties

        public string ExportFileName { get; set; }
        public ModuleExportSpec[] ExportSpecs { get; set; }

        #endregion
    }
}
