/*
 * Request for CommandId.OLC_ReplaceWithArchivedRevision that carries one integer revision number
 * and no block or module name, answered with a Result. The number is stored without checks.
 */
using Newtonsoft.Json;

namespace GAPAPI
{
    public class OLC_ReplaceWithArchivedRevision : CommandBase<Result>
    {
        [JsonConstructor]
        public OLC_ReplaceWithArchivedRevision() : base(CommandId.OLC_ReplaceWithArchivedRevision)
        { }

        public OLC_ReplaceWithArchivedRevision(int revisionNumber, System.Action<CommandBase> finished) : base(CommandId.OLC_ReplaceWithArchivedRevision, finished)
        {
            RevisionNumber = revisionNumber;
        }

        #region Properties

        public int RevisionNumber { get; set; }

        #endregion
    }
}
