/*
 * Request for CommandId.ImportTunables that carries a file name and an Update flag and expects an
 * ImportTunablesResult. Update stays false when deserialized JSON omits it.
 */
using Newtonsoft.Json;

namespace GAPAPI
{
    public class ImportTunables : CommandBase<ImportTunablesResult>
    {
        [JsonConstructor]
        public ImportTunables() : base(CommandId.ImportTunables)
        { }

        public ImportTunables(string fileName, bool update, System.Action<CommandBase> finished) : base(CommandId.ImportTunables, finished)
        {
            FileName = fileName;
            Update = update;
        }

        #region Properties

        public string FileName { get; set; }
        public bool Update { get; set; }

        #endregion
    }
}
