using System;
using System.Linq;
using Newtonsoft.Json;

namespace GAPAPI
{
    /// <summary>
    /// Sets high level project data, as described by the <see cref="Data"/> object. Command ID allows for
    /// variations in Data data type.
    /// </summary>
    /// <typeparam name="DataType">Specifies the data to be set. Can be one or more of <see cref="ModuleData"/>, <see cref="PublishLogModuleData"/></typeparam>
    public class SetProjectData<DataType> : CommandBase<Result>
    {
        /// <summary>
        /// SetProjectData Used by serializer
        /// </summary>
        [JsonConstructor]
        public SetProjectData() : base(CommandId.Initialize, null)
        {
        }

        /// <summary>
        /// SetProjectData
        /// </summary>
        /// <param name="command">A command ID corresponding to teh data type. Currently, this will be <see cref="CommandId.SetProjectData"/>, 
        /// which can be used for either type of data supported</param>
        /// <param name="data">The data to set from the module. Only the settable fields, as described by <see cref="ApiDataType"/> are affected -
        /// other fields are ignored</param>
        /// <param name="finished">supplies callback function which will be called when the command is completed. For a successfull command,
        /// <see cref="CommandBase.Result"/> has type <see cref="Data.Result"/>. If there is an error, the 'error' field of the Result object will be non-zero, and the error
        /// message will be in the <see cref="CommandBase.Message"/> string;</param>
        public SetProjectData(CommandId command,  DataType data, Action<CommandBase> finished)
            : base(command, finished)
        {
            // There is no name or target here because the command acts on the current project. The
            // command ID again comes from the caller, or is CommandId.Initialize after the
            // parameterless constructor.
            Data = data;
        }

        /// <summary>
        /// The data to set from the module. Only the settable fields, as described by <see cref="ApiDataType"/> are affected -
        /// other fields are ignored
        /// </summary>
        public DataType Data { get; set; }
    }

}
