using System;
using System.Linq;
using Newtonsoft.Json;

namespace GAPAPI
{
    /// <summary>
    /// Sets high level field data, as described by the <see cref="SetFieldData{T}.Data"/> object. The command 
    /// sets the value evaluated by the field when the function module block is executed, not the defined value (if different)
    /// </summary>
    /// <typeparam name="DataType">Specifies the data to be set</typeparam>
    public class SetFieldData<DataType> : CommandBase<Result>
    {
        /// <summary>
        /// SetFieldData Used by serializer
        /// </summary>
        [JsonConstructor]
        public SetFieldData() : base(CommandId.Initialize, null)
        {
        }

        /// <summary>
        /// SetFieldData
        /// </summary>
        /// <param name="command">A command ID corresponding to teh data type. Currently, this will be <see cref="CommandId.SetFieldData"/>, 
        /// which can be used for either type of data supported</param>
        /// <param name="fieldName">The field name</param>
        /// <param name="data">The data to set from the field. Only the settable fields, as described by <see cref="ApiDataType"/> are affected </param>
        /// <param name="finished">supplies callback function which will be called when the command is completed. For a successfull command,
        /// <see cref="CommandBase.Result"/> has type <see cref="Data.Result"/>. If there is an error, the 'error' field of the Result object will be non-zero, and the error
        /// message will be in the <see cref="CommandBase.Message"/> string;</param>
        public SetFieldData(CommandId command, string fieldName, DataType data, Action<CommandBase> finished)
            : base(command, finished)
        {
            // The value set is the one the field evaluates when the function module block
            // executes. It is not the defined value, and the two can differ afterward.
            FieldName = fieldName;
            // The command ID comes from the caller. The parameterless constructor sets
            // CommandId.Initialize until the JSON supplies the real one.
            Data = data;
        }

        /// <summary>
        /// The field name
        /// </summary>
        public string FieldName { get; set; }
        /// <summary>
        /// The data to set from the field. Only the settable fields, as described by <see cref="ApiDataType"/> are affected 
        /// </summary>
        public DataType Data { get; set; }
    }

}
