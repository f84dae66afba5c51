using System;
using System.Linq;
using Newtonsoft.Json;

namespace GAPAPI
{
    /// <summary>
    /// Sets high level block data, as described by the <see cref="SetBlockData{T}.Data"/> object. Command ID allows for
    /// variations in Data data type.
    /// </summary>
    /// <typeparam name="DataType">Specifies the data to be set. Can be one or more of <see cref="BlockData"/>, <see cref="PublishLogBlockData"/></typeparam>
    public class SetBlockData<DataType> : CommandBase<Result>
    {
        /// <summary>
        /// Sets block data. Used by serializer
        /// </summary>
        [JsonConstructor]
        public SetBlockData() : base(CommandId.Initialize, null)
        {
        }

        /// <summary>
        /// Sets block data
        /// </summary>
        /// <param name="command">A command ID corresponding to teh data type. Currently, this will be <see cref="CommandId.SetBlockData"/>, 
        /// which can be used for either type of data supported</param>
        /// <param name="blockData">The block name</param>
        /// <param name="data">The data to set from the block. Only the settable fields, as described by <see cref="ApiDataType"/> are affected -
        /// other fields are ignored</param>
        /// <param name="finished">supplies callback function which will be called when the command is completed. For a successfull command,
        /// <see cref="CommandBase.Result"/> has type <see cref="Data.Result"/>. If there is an error, the 'error' field of the Result object will be non-zero, and the error
        /// message will be in the <see cref="CommandBase.Message"/> string;</param>
        public SetBlockData(CommandId command, string blockData, DataType data, Action<CommandBase> finished)
            : base(command, finished)
        {
            // The base receives the caller's command ID rather than a fixed one. The parameterless
            // constructor uses CommandId.Initialize, so a deserialized instance depends on the
            // JSON to carry the real ID.
            BlockName = blockData;
            // Only the settable fields of Data are applied, and the others are ignored. A fully
            // populated object is therefore safe to send, but changes to read-only fields have no
            // effect.
            Data = data;
        }

        /// <summary>
        /// The block name
        /// </summary>
        public string BlockName { get; set; }
        /// <summary>
        /// The data to set from the block. Only the settable fields, as described by <see cref="ApiDataType"/> are affected -
        /// other fields are ignored
        /// </summary>
        public DataType Data { get; set; }
    }

}
