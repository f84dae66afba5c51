/*
 * Request for CommandId.EnablePrivilegedAPIFunctions that carries one account string and expects a
 * Result. Newtonsoft.Json rebuilds it through the parameterless constructor and the public Account
 * setter.
 */
using Newtonsoft.Json;

namespace GAPAPI
{
    public class EnablePrivilegedAPIFunctions : CommandBase<Result>
    {
        [JsonConstructor]
        public EnablePrivilegedAPIFunctions() : base(CommandId.EnablePrivilegedAPIFunctions)
        { }

        public EnablePrivilegedAPIFunctions(string account, System.Action<CommandBase> finished) : base(CommandId.EnablePrivilegedAPIFunctions, finished)
        {
            Account = account;
        }

        #region Properties

        public string Account { get; set; }

        #endregion
    }
}
