using System;
using System.Linq;
using Newtonsoft.Json;

namespace GAPAPI
{
    /// <summary>
    /// Sets high level module data, as described by the <see cref="SetModuleData{T}.Data"/> object. Command ID allows for
    /// variations in Data data type.
    /// </summary>
    /// <typeparam name="DataType">Specifies the data to be set. Can be one or more of <see cref="ModuleData"/>, <see cref="PublishLogModuleData"/></typeparam>
    public class SetModuleData<DataType> : CommandBase<Result>
    {
        /// <summary>
        /// SetModuleData Used by serializer
        /// </summary>
        [JsonConstructor]
        public SetModuleData() : base(CommandId.Initialize, null)
        {
        }

        /// <summary>
        /// SetModuleData
        /// </summary>
        /// <param name="command">A command ID corresponding to teh data type. Currently, this will be <see cref="CommandId.SetModuleData"/>, 
        /// which can be used for either type of data supported</param>
        /// <param name="moduleName">The module name</param>
        /// <param name="data">The data to set from the module. Only the settable fields, as described by <see cref="ApiDataType"/> are affected -
        /// other fields are ignored</param>
        /// <param name="finished">supplies callback function which will be called when the command is completed. For a successfull command,
        /// <see cref="CommandBase.Result"/> has type <see cref="Data.Result"/>. If there is an error, the 'error' field of the Result object will be non-zero, and the error
        /// message will be in the <see cref="CommandBase.Message"/> string;</param>
        public SetModuleData(CommandId command, string moduleName, DataType data, Action<CommandBase> finished)
            : base(command, finished)
        {
            // As in SetBlockData, the caller chooses the command ID. The serializer constructor
            // starts from CommandId.Initialize.
            ModuleName = moduleName;
            // Only the settable fields of Data take effect, and the rest of the object is ignored.
            Data = data;
        }

        /// <summary>
        /// The module name
        /// </summary>
        public string ModuleName { get; set; }
        /// <summary>
        /// The data to set from the module. Only the settable fields, as described by <see cref="ApiDataType"/> are affected -
        /// other fields are ignored
        /// </summary>
        public DataType Data { get; set; }
    }

}
