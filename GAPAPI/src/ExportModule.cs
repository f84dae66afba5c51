/*
 * Request for CommandId.ExportModule that names one module, the output file name and an Xml flag,
 * answered with a Result. Xml stays false when deserialized JSON omits it.
 */
using Newtonsoft.Json;

namespace GAPAPI
{
    public class ExportModule : CommandBase<Result>
    {
        [JsonConstructor]
        public ExportModule() : base(CommandId.ExportModule)
        { }

        public ExportModule(string moduleName, string fileName, bool xml, System.Action<CommandBase> finished) : base(CommandId.ExportModule, finished)
        {
            ModuleName = moduleName;
            FileName = fileName;
            Xml = xml;
        }

        #region Properties

        public string ModuleName { get; set; }
        public string FileName { get; set; }
        public bool Xml { get; set; }

        #endregion
    }
}
