/*
 * Generic request that sends one full field name under a command id chosen by the caller. One
 * class can therefore cover field-level commands whose responses differ in ResultType.
 */
using Newtonsoft.Json;

namespace GAPAPI
{
    public class ExecuteFieldCommand<ResultType> : CommandBase<ResultType>
    {
        [JsonConstructor]
        public ExecuteFieldCommand() : base(CommandId.Initialize)
        { }

        public ExecuteFieldCommand(CommandId command, string fullFieldName, System.Action<CommandBase> finished) : base(command, finished)
        {
            FullFieldName = fullFieldName;
        }

        #region Properties

        public string FullFieldName { get; set; }

        #endregion
    }
}
