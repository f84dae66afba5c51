/*
 * Generic query that sends a module name and a sheet number under a command id chosen by the
 * caller, answered with ResultType. DeleteSheet identifies a sheet with the same pair.
 */
using Newtonsoft.Json;

namespace GAPAPI
{
    public class GetSheetData<ResultType> : CommandBase<ResultType>
    {
        [JsonConstructor]
        public GetSheetData() : base(CommandId.Initialize)
        { }

        public GetSheetData(CommandId command, string moduleName, int sheetNumber, System.Action<CommandBase> finished) : base(command, finished)
        {
            ModuleName = moduleName;
            SheetNumber = sheetNumber;
        }

        #region Properties

        public string ModuleName { get; set; }
        public int SheetNumber { get; set; }

        #endregion
    }
}
