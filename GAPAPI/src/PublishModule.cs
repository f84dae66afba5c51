/*
 * Request for CommandId.PublishModule that sends a module name, revision, approval and description
 * strings plus a DiscardChangeLogOnFirstPublish flag, and expects a StringResult.
 */
using Newtonsoft.Json;

namespace GAPAPI
{
    public class PublishModule : CommandBase<StringResult>
    {
        [JsonConstructor]
        public PublishModule() : base(CommandId.PublishModule)
        { }

        /// <summary>
        /// Revision is a string here, while OLC_ReplaceWithArchivedRevision takes an integer
        /// revision number. The flag stays false when deserialized JSON omits it.
        /// </summary>
        public PublishModule(string moduleName, string revision, string approval, string description, bool discardChangeLogOnFirstPublish, System.Action<CommandBase> finished) : base(CommandId.PublishModule, finished)
        {
            ModuleName = moduleName;
            Revision = revision;
            Approval = approval;
            Description = description;
            DiscardChangeLogOnFirstPublish = discardChangeLogOnFirstPublish;
        }

        #region Properties

        public string ModuleName { get; set; }
        public string Revision { get; set; }
        public string Approval { get; set; }
        public string Description { get; set; }
        public bool DiscardChangeLogOnFirstPublish { get; set; }

        #endregion
    }
}
