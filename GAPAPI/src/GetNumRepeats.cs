/*
 * Query for CommandId.GetNumRepeats answered with an IntegerResult. It names a block, a repeat
 * group in it and a repeat number of that group, the same three values DeleteRepeats and
 * InsertRepeats begin with.
 */
using Newtonsoft.Json;

namespace GAPAPI
{
    public class GetNumRepeats : CommandBase<IntegerResult>
    {
        [JsonConstructor]
        public GetNumRepeats() : base(CommandId.GetNumRepeats)
        { }

        public GetNumRepeats(string blockName, string repeatGroupName, int repeatGroupRepeatNumber, System.Action<CommandBase> finished) : base(CommandId.GetNumRepeats, finished)
        {
            BlockName = blockName;
            RepeatGroupName = repeatGroupName;
            RepeatGroupRepeatNumber = repeatGroupRepeatNumber;
        }

        #region Properties

        public string BlockName { get; set; }
        public string RepeatGroupName { get; set; }
        public int RepeatGroupRepeatNumber { get; set; }

        #endregion
    }
}
