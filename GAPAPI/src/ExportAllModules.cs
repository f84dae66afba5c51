/*
 * Request for CommandId.ExportAllModules that carries a target folder path and an Xml flag and
 * expects a ResultArrayResult. ExportModule, which exports a single module, expects a plain
 * Result.
 */
using Newtonsoft.Json;

namespace GAPAPI
{
    public class ExportAllModules : CommandBase<ResultArrayResult>
    {
        [JsonConstructor]
        public ExportAllModules() : base(CommandId.ExportAllModules)
        { }

        public ExportAllModules(string folderPath, bool xml, System.Action<CommandBase> finished) : base(CommandId.ExportAllModules, finished)
        {
            FolderPath = folderPath;
            Xml = xml;
        }

        #region Properties

        public string FolderPath { get; set; }
        public bool Xml { get; set; }

        #endregion
    }
}
