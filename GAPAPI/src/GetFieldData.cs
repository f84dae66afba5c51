/*
 * Generic query carrying one full field name under a command id chosen by the caller. It has the
 * same members as ExecuteFieldCommand under a different class name.
 */
using Newtonsoft.Json;

namespace GAPAPI
{
    public class GetFieldData<ResultType> : CommandBase<ResultType>
    {
        [JsonConstructor]
        public GetFieldData() : base(CommandId.Initialize)
        { }

        public GetFieldData(CommandId command, string fullFieldName, System.Action<CommandBase> finished) : base(command, finished)
        {
            FullFieldName = fullFieldName;
        }

        #region Properties

        public string FullFieldName { get; set; }

        #endregion
    }
}
