/*
 * Request for CommandId.ExportModuleSheets that covers part of a module, answered with a Result.
 * It names the module and the output file, a starting sheet number, a sheet count and an Xml flag.
 */
using Newtonsoft.Json;

namespace GAPAPI
{
    public class ExportModuleSheets : CommandBase<Result>
    {
        [JsonConstructor]
        public ExportModuleSheets() : base(CommandId.ExportModuleSheets)
        { }

        public ExportModuleSheets(string moduleName, string fileName, int startSheetNumber, int exportSheetCount, bool xml, System.Action<CommandBase> finished) : base(CommandId.ExportModuleSheets, finished)
        {
            ModuleName = moduleName;
            FileName = fileName;
            StartSheetNumber = startSheetNumber;
            // Start and count are stored without range checks, so a zero or negative count is sent
            // as given. Xml stays false when deserialized JSON leaves it out.
            ExportSheetCount = exportSheetCount;
            Xml = xml;
        }

        #region Properties

        public string ModuleName { get; set; }
        public string FileName { get; set; }
        public int StartSheetNumber { get; set; }
        public int ExportSheetCount { get; set; }
        public bool Xml { get; set; }

        #endregion
    }
}
