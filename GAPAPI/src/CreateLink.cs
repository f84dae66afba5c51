/*
 * Request for CommandId.CreateLink that names an output field and a full input field name,
 * answered with a Result. Newtonsoft.Json uses the marked parameterless constructor and then the
 * public setters.
 */
using Newtonsoft.Json;

namespace GAPAPI
{
    public class CreateLink : CommandBase<Result>
    {
        [JsonConstructor]
        public CreateLink() : base(CommandId.CreateLink)
        { }

        public CreateLink(string outputFieldName, string fullInputFieldName, System.Action<CommandBase> finished) : base(CommandId.CreateLink, finished)
        {
            OutputFieldName = outputFieldName;
            FullInputFieldName = fullInputFieldName;
        }

        #region Properties

        public string OutputFieldName { get; set; }
        public string FullInputFieldName { get; set; }

        #endregion
    }
}
