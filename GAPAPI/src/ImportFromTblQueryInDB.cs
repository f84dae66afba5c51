/*
 * Request for CommandId.ImportFromTblQueryInDB that carries a database path and expects a
 * DatabaseImportResult, the only command among these with that response type.
 */
using Newtonsoft.Json;

namespace GAPAPI
{
    public class ImportFromTblQueryInDB : CommandBase<DatabaseImportResult>
    {
        [JsonConstructor]
        public ImportFromTblQueryInDB() : base(CommandId.ImportFromTblQueryInDB)
        { }

        public ImportFromTblQueryInDB(string databasePath, System.Action<CommandBase> finished) : base(CommandId.ImportFromTblQueryInDB, finished)
        {
            DatabasePath = databasePath;
        }

        #region Properties

        public string DatabasePath { get; set; }

        #endregion
    }
}
