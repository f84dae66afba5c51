using System;
using Newtonsoft.Json;

namespace GAPAPI
{
    /// <summary>
    /// Starts SOS monitoring of the specified control network. Results are returned through the <see cref="API.CommandFinished"/> action.
    /// Only one monitoring operation can be active. To change monitoring targets, you will need to cancel the current monitoring operation
    /// using the <see cref="CancelCommand"/> function.
    /// </summary>
    public class StartMonitoring_SOS : CommandBase<Result>
    {
        /// <summary>
        /// StartMonitoring_SOS Used by serializer
        /// </summary>
        [JsonConstructor]
        public StartMonitoring_SOS() : base(CommandId.StartMonitoring_SOS, null)
        {
        }

        /// <summary>
        /// Starts SOS monitoring of the specified control network.
        /// </summary>
        /// <param name="controlName">The name of the control network that we want to monitor</param>
        /// <param name="finished">supplies callback function which will be called when the command is completed. For a successfull command,
        /// <see cref="CommandBase.Result"/> has type <see cref="Data.Result"/>. If there is an error, the 'error' field of the Result object will be non-zero, and the error
        /// message will be in the <see cref="CommandBase.Message"/> string;</param>
        public StartMonitoring_SOS(string controlName, Action<CommandBase> finished)
            : base(CommandId.StartMonitoring_SOS, finished)
        {
            // The control network is chosen by name, not by address. The one-active-monitor rule
            // applies here too, so the current one must be cancelled before switching.
            ControlName = controlName;
        }

        /// <summary>
        /// The name of the control network that we want to monitor
        /// </summary>
        public string ControlName { get; set; }
    }

}
