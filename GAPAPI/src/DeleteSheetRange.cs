/*
 * Request for CommandId.DeleteSheetRange that carries a module name, a starting sheet number and a
 * sheet count, and is answered with a Result.
 */
using Newtonsoft.Json;

namespace GAPAPI
{
    public class DeleteSheetRange : CommandBase<Result>
    {
        [JsonConstructor]
        public DeleteSheetRange() : base(CommandId.DeleteSheetRange)
        { }

        public DeleteSheetRange(string moduleName, int startSheetNumber, int count, System.Action<CommandBase> finished) : base(CommandId.DeleteSheetRange, finished)
        {
            ModuleName = moduleName;
            StartSheetNumber = startSheetNumber;
            // Count is stored without checks, so zero or negative values reach the serialized
            // request unchanged.
            Count = count;
        }

        #region Properties

        public string ModuleName { get; set; }
        public int StartSheetNumber { get; set; }
        public int Count { get; set; }

        #endregion
    }
}
