/*
 * Request for CommandId.InsertRepeats that targets a repeat group in a named block and is answered
 * with a Result. It mirrors DeleteRepeats and adds a ForceHidden flag.
 */
using Newtonsoft.Json;

namespace GAPAPI
{
    public class InsertRepeats : CommandBase<Result>
    {
        [JsonConstructor]
        public InsertRepeats() : base(CommandId.InsertRepeats)
        { }

        /// <summary>
        /// The insert position and count are stored without range checks, so zero or negative
        /// values are sent as given. ForceHidden stays false when deserialized JSON leaves it out.
        /// </summary>
        public InsertRepeats(string blockName, string repeatGroupName, int repeatGroupRepeatNumber, int insertRepeatNumber, int insertCount, bool forceHidden, System.Action<CommandBase> finished) : base(CommandId.InsertRepeats, finished)
        {
            BlockName = blockName;
            RepeatGroupName = repeatGroupName;
            RepeatGroupRepeatNumber = repeatGroupRepeatNumber;
            InsertRepeatNumber = insertRepeatNumber;
            InsertCount = insertCount;
            ForceHidden = forceHidden;
        }

        #region Properties

        public string BlockName { get; set; }
        public string RepeatGroupName { get; set; }
        public int RepeatGroupRepeatNumber { get; set; }
        public int InsertRepeatNumber { get; set; }
        public int InsertCount { get; set; }
        public bool ForceHidden { get; set; }

        #endregion
    }
}
