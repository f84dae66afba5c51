/*
 * Request for CommandId.InsertSheet that names a module and a sheet number, plus three strings: a
 * size name, a category and a description. It is answered with a Result.
 */
using Newtonsoft.Json;

namespace GAPAPI
{
    public class InsertSheet : CommandBase<Result>
    {
        [JsonConstructor]
        public InsertSheet() : base(CommandId.InsertSheet)
        { }

        /// <summary>
        /// All five values are stored as passed. Null strings stay null, and Newtonsoft.Json writes
        /// them as null under its default settings.
        /// </summary>
        public InsertSheet(string moduleName, int sheetNumber, string sizeName, string sheetCategory, string sheetDescription, System.Action<CommandBase> finished) : base(CommandId.InsertSheet, finished)
        {
            ModuleName = moduleName;
            SheetNumber = sheetNumber;
            SizeName = sizeName;
            SheetCategory = sheetCategory;
            SheetDescription = sheetDescription;
        }

        #region Properties

        public string ModuleName { get; set; }
        public int SheetNumber { get; set; }
        public string SizeName { get; set; }
        public string SheetCategory { get; set; }
        public string SheetDescription { get; set; }

        #endregion
    }
}
