/*
 * Request for CommandId.GotoField that carries a field name and an OpenBlockProperties flag,
 * answered with a Result. The flag stays false when deserialized JSON leaves it out.
 */
using Newtonsoft.Json;

namespace GAPAPI
{
    public class GotoField : CommandBase<Result>
    {
        [JsonConstructor]
        public GotoField() : base(CommandId.GotoField)
        { }

        public GotoField(string fieldName, bool openBlockProperties, System.Action<CommandBase> finished) : base(CommandId.GotoField, finished)
        {
            FieldName = fieldName;
            OpenBlockProperties = openBlockProperties;
        }

        #region Properties

        public string FieldName { get; set; }
        public bool OpenBlockProperties { get; set; }

        #endregion
    }
}
