/*
 * Request for CommandId.ExportToDB that carries only a database path and expects a
 * ResultArrayResult. ImportFromTblQueryInDB takes the same kind of path.
 */
using Newtonsoft.Json;

namespace GAPAPI
{
    public class ExportToDB : CommandBase<ResultArrayResult>
    {
        [JsonConstructor]
        public ExportToDB() : base(CommandId.ExportToDB)
        { }

        public ExportToDB(string databasePath, System.Action<CommandBase> finished) : base(CommandId.ExportToDB, finished)
        {
            DatabasePath = databasePath;
        }

        #region Properties

        public string DatabasePath { get; set; }

        #endregion
    }
}
