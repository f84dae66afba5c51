/*
 * Request for CommandId.DeleteRepeats that targets one repeat group inside a named block and is
 * answered with a Result. InsertRepeats carries the same leading values.
 */
using Newtonsoft.Json;

namespace GAPAPI
{
    public class DeleteRepeats : CommandBase<Result>
    {
        [JsonConstructor]
        public DeleteRepeats() : base(CommandId.DeleteRepeats)
        { }

        /// <summary>
        /// The repeat number, starting repeat and count are stored without range checks, so a zero
        /// or negative DeleteCount is sent as given.
        /// </summary>
        public DeleteRepeats(string blockName, string repeatGroupName, int repeatGroupRepeatNumber, int deleteRepeatNumber, int deleteCount, System.Action<CommandBase> finished) : base(CommandId.DeleteRepeats, finished)
        {
            BlockName = blockName;
            RepeatGroupName = repeatGroupName;
            RepeatGroupRepeatNumber = repeatGroupRepeatNumber;
            DeleteRepeatNumber = deleteRepeatNumber;
            DeleteCount = deleteCount;
        }

        #region Properties

        public string BlockName { get; set; }
        public string RepeatGroupName { get; set; }
        public int RepeatGroupRepeatNumber { get; set; }
        public int DeleteRepeatNumber { get; set; }
        public int DeleteCount { get; set; }

        #endregion
    }
}
