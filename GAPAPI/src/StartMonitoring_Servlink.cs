using System;
using Newtonsoft.Json;

namespace GAPAPI
{
    /// <summary>
    /// Starts Servlink monitoring  on the specified IP address. Results are returned through the <see cref="API.CommandFinished"/> action.
    /// Only one monitoring operation can be active. To change monitoring targets, you will need to cancel the current monitoring operation
    /// using the <see cref="CancelCommand"/> function.
    /// </summary>
    public class StartMonitoring_Servlink : CommandBase<Result>
    {
        /// <summary>
        /// StartMonitoring_Servlink Used by serializer
        /// </summary>
        [JsonConstructor]
        public StartMonitoring_Servlink() : base(CommandId.StartMonitoring_Servlink, null)
        {
        }

        /// <summary>
        /// StartMonitoring_Servlink
        /// </summary>
        /// <param name="ipAddress">The IP address of the Servlink server</param>
        /// <param name="finished">supplies callback function which will be called when the command is completed. For a successfull command,
        /// <see cref="CommandBase.Result"/> has type <see cref="Data.Result"/>. If there is an error, the 'error' field of the Result object will be non-zero, and the error
        /// message will be in the <see cref="CommandBase.Message"/> string;</param>
        public StartMonitoring_Servlink(string ipAddress, Action<CommandBase> finished)
            : base(CommandId.StartMonitoring_Servlink, finished)
        {
            // The address is sent as a plain string with no format check. Only one monitoring
            // operation can run at a time, so the current one must be cancelled before starting
            // another.
            IpAddress = ipAddress;
        }

        /// <summary>
        /// The IP address of the Servlink server
        /// </summary>
        public string IpAddress { get; set; }
    }

}
