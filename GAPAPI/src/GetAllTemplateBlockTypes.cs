/*
 * Query for CommandId.GetAllTemplateBlockTypes answered with a StringArrayResult. Its single flag
 * says whether restricted block types are included, and it stays false when JSON leaves it out.
 */
using Newtonsoft.Json;

namespace GAPAPI
{
    public class GetAllTemplateBlockTypes : CommandBase<StringArrayResult>
    {
        [JsonConstructor]
        public GetAllTemplateBlockTypes() : base(CommandId.GetAllTemplateBlockTypes)
        { }

        public GetAllTemplateBlockTypes(bool includeRestrictedBlockTypes, System.Action<CommandBase> finished) : base(CommandId.GetAllTemplateBlockTypes, finished)
        {
            IncludeRestrictedBlockTypes = includeRestrictedBlockTypes;
        }

        #region Properties

        public bool IncludeRestrictedBlockTypes { get; set; }

        #endregion
    }
}
