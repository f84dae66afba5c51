using System;
using Newtonsoft.Json;

namespace GAPAPI
{
    /// <summary>
    /// Splits the module at the sheet
    /// </summary>
    public class SplitModule : CommandBase<Result>
    {
        /// <summary>
        /// SplitModule Used by serializer
        /// </summary>
        [JsonConstructor]
        public SplitModule() : base(CommandId.SplitModule, null)
        {
        }

        /// <summary>
        /// SplitModule
        /// </summary>
        /// <param name="moduleName">The module name</param>
        /// <param name="splitModuleName">The value cannot be null or an empty string. The created module name.</param>
        /// <param name="splitSheetNumber">Sheet number (1,2 or 3) in which the split occurs</param>
        /// <param name="finished">supplies callback function which will be called when the command is completed. For a successfull command,
        /// <see cref="CommandBase.Result"/> has type <see cref="Data.Result"/>. If there is an error, the 'error' field of the Result object will be non-zero, and the error
        /// message will be in the <see cref="CommandBase.Message"/> string;</param>
        public SplitModule(string moduleName, string splitModuleName, int splitSheetNumber, Action<CommandBase> finished)
            : base(CommandId.SplitModule, finished)
        {
            // Values are copied without checks. A null or empty SplitModuleName is not rejected
            // here and only fails in the tool.
            ModuleName = moduleName;
             SplitModuleName = splitModuleName;
            // The split sheet is 1, 2 or 3. It marks the sheet where the new module begins.
            SplitSheetNumber = splitSheetNumber;
        }

        /// <summary>
        /// The module name
        /// </summary>
        public string ModuleName { get; set; }

        /// <summary>
        /// The value cannot be null or an empty string. The created module name.
        /// </summary>
        public string SplitModuleName { get; set; }
        /// <summary>
        /// Sheet number (1,2 or 3) in which the split occurs
        /// </summary>
        public int SplitSheetNumber { get; set; }
     }

}
