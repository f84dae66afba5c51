using System;
using Newtonsoft.Json;

namespace GAPAPI
{
    /// <summary>
    /// Placeholder command ID for testing. This command always returns a failing result
    /// </summary>
    public class UnsuccessfulCommand : CommandBase<Result>
    {
        /// <summary>
        /// UnsuccessfulCommand Used by serializer
        /// </summary>
        [JsonConstructor]
        public UnsuccessfulCommand() : base(CommandId.UnsuccessfulCommand, null)
        {
        }

        /// <summary>
        /// UnsuccessfulCommand
        /// </summary>
        /// <param name="finished">supplies callback function which will be called when the command is completed. For a successfull command,
        /// <see cref="CommandBase.Result"/> has type <see cref="Data.Result"/>. If there is an error, the 'error' field of the Result object will be non-zero, and the error
        /// message will be in the <see cref="CommandBase.Message"/> string;</param>
        public UnsuccessfulCommand(Action<CommandBase> finished)
            : base(CommandId.UnsuccessfulCommand, finished)
        {
        }

        /// <summary>
        /// Returns the result of the command, which can be retrieved by the corresponding CommandFinished action. 
        /// Not relevant for the UnsuccessfulCommand, which always has a failing result
        /// </summary>
        public override Result Result { get; set; }
    }
}
