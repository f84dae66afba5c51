using System;
using System.Linq;
using Newtonsoft.Json;

namespace GAPAPI
{
    /// <summary>
    /// Sets high level sheet data, as described by the <see cref="SetSheetData{T}.Data"/> object. Command ID allows for
    /// variations in Data data type.
    /// </summary>
    /// <typeparam name="DataType">Specifies the data to be set. Can be one or more of <see cref="SheetData"/>, <see cref="PublishLogSheetData"/></typeparam>
    public class SetSheetData<DataType> : CommandBase<Result>
    {
        /// <summary>
        /// SetSheetData Used by serializer
        /// </summary>
        [JsonConstructor]
        public SetSheetData() : base(CommandId.Initialize, null)
        {
        }

        /// <summary>
        /// SetSheetData
        /// </summary>
        /// <param name="command">A command ID corresponding to teh data type. Currently, this will be <see cref="CommandId.SetSheetData"/>, 
        /// which can be used for either type of data supported</param>
        /// <param name="moduleName"> The module name</param>
        /// <param name="sheetNumber">1,2,3 for the corresponding of sheet 1, sheet 2, sheet 3</param>
        /// <param name="data">The data to set from the module. Only the settable fields, as described by <see cref="ApiDataType"/> are affected -
        /// other fields are ignored</param>
        /// <param name="finished">supplies callback function which will be called when the command is completed. For a successfull command,
        /// <see cref="CommandBase.Result"/> has type <see cref="Data.Result"/>. If there is an error, the 'error' field of the Result object will be non-zero, and the error
        /// message will be in the <see cref="CommandBase.Message"/> string;</param>
        public SetSheetData(CommandId command, string moduleName, int sheetNumber, DataType data, Action<CommandBase> finished)
            : base(command, finished)
        {
            // The caller passes the command ID. The serializer path starts from
            // CommandId.Initialize until the JSON sets it.
            ModuleName = moduleName;
            // Sheet numbers are 1-based and limited to 1, 2 or 3. No range check happens here, so
            // 0 or 4 is sent as is and rejected by the tool, if at all.
            SheetNumber = sheetNumber;
            // Only the settable fields of Data are applied to the sheet, and other fields are
            // ignored.
            Data = data;
        }

        /// <summary>
        /// The module name
        /// </summary>
        public string ModuleName { get; set; }
        /// <summary>
        /// 1,2,3 for the corresponding of sheet 1, sheet 2, sheet 3
        /// </summary>
        public int SheetNumber { get; set; }
        /// <summary>
        /// The data to set from the module. Only the settable fields, as described by <see cref="ApiDataType"/> are affected -
        /// other fields are ignored
        /// </summary>
        public DataType Data { get; set; }
    }

}
