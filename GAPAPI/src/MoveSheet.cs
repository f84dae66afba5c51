/*
 * Request for CommandId.MoveSheet within a single module, answered with a Result: one module name
 * plus a source and a destination sheet number.
 */
using Newtonsoft.Json;

namespace GAPAPI
{
    public class MoveSheet : CommandBase<Result>
    {
        [JsonConstructor]
        public MoveSheet() : base(CommandId.MoveSheet)
        { }

        public MoveSheet(string moduleName, int sourceSheetNumber, int destinationSheetNumber, System.Action<CommandBase> finished) : base(CommandId.MoveSheet, finished)
        {
            ModuleName = moduleName;
            SourceSheetNumber = sourceSheetNumber;
            // Both numbers are stored without checks, so equal source and destination values are
            // sent as given.
            DestinationSheetNumber = destinationSheetNumber;
        }

        #region Properties

        public string ModuleName { get; set; }
        public int SourceSheetNumber { get; set; }
        public int DestinationSheetNumber { get; set; }

        #endregion
    }
}
