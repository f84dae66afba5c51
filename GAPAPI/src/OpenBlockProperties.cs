/*
 * Request for CommandId.OpenBlockProperties that names a block and a field, answered with a
 * Result. GotoField also has a flag for opening block properties.
 */
using Newtonsoft.Json;

namespace GAPAPI
{
    public class OpenBlockProperties : CommandBase<Result>
    {
        [JsonConstructor]
        public OpenBlockProperties() : base(CommandId.OpenBlockProperties)
        { }

        public OpenBlockProperties(string blockName, string fieldName, System.Action<CommandBase> finished) : base(CommandId.OpenBlockProperties, finished)
        {
            BlockName = blockName;
            FieldName = fieldName;
        }

        #region Properties

        public string BlockName { get; set; }
        public string FieldName { get; set; }

        #endregion
    }
}
