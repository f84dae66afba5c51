/*
 * Request for CommandId.MergeModule that names a source module, a destination module and a sheet
 * number, answered with a Result.
 */
using Newtonsoft.Json;

namespace GAPAPI
{
    public class MergeModule : CommandBase<Result>
    {
        [JsonConstructor]
        public MergeModule() : base(CommandId.MergeModule)
        { }

        public MergeModule(string sourceModuleName, string destinationModuleName, int destinationSheetNumber, System.Action<CommandBase> finished) : base(CommandId.MergeModule, finished)
        {
            SourceModuleName = sourceModuleName;
            DestinationModuleName = destinationModuleName;
            // Only the destination has a sheet number, and nothing here checks that the source and
            // destination names differ.
            DestinationSheetNumber = destinationSheetNumber;
        }

        #region Properties

        public string SourceModuleName { get; set; }
        public string DestinationModuleName { get; set; }
        public int DestinationSheetNumber { get; set; }

        #endregion
    }
}
