/*
 * Request for CommandId.DeleteSheet that names a module and one sheet number in it, answered with
 * a Result. DeleteSheetRange carries the same pair plus a count.
 */
using Newtonsoft.Json;

namespace GAPAPI
{
    public class DeleteSheet : CommandBase<Result>
    {
        [JsonConstructor]
        public DeleteSheet() : base(CommandId.DeleteSheet)
        { }

        public DeleteSheet(string moduleName, int sheetNumber, System.Action<CommandBase> finished) : base(CommandId.DeleteSheet, finished)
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
