using System;
using Newtonsoft.Json;

namespace GAPAPI
{
    /// <summary>
    /// Starts Servlink monitoring on the specified redundant IP addresses. Results are returned through the <see cref="API.CommandFinished"/> action.
    /// Only one monitoring operation can be active. To change monitoring targets, you will need to cancel the current monitoring operation
    /// using the <see cref="CancelCommand"/> function.
    /// </summary>
    public class StartMonitoring_ServlinkRedundant : CommandBase<Result>
    {
        /// <summary>
        /// StartMonitoring_ServlinkRedundant Used by serializer
        /// </summary>
        [JsonConstructor]
        public StartMonitoring_ServlinkRedundant() : base(CommandId.StartMonitoring_ServlinkRedundant, null)
        {
        }

        /// <summary>
        /// StartMonitoring_ServlinkRedundant
        /// </summary>
        /// <param name="leftIpAddress">The IP address of the left Servlink server (CPU for Simplex or alpha)</param>
        /// <param name="rightIpAddress">The IP address of the right Servlink server (beta of redundant systems)</param>
        /// <param name="label">Determines which sheets are shown in the left column or the right column as specified in 
        /// <see cref="RedundantCPULabel"/></param>
        /// <param name="finished">supplies callback function which will be called when the command is completed. For a successfull command,
        /// <see cref="CommandBase.Result"/> has type <see cref="Data.Result"/>. If there is an error, the 'error' field of the Result object will be non-zero, and the error
        /// message will be in the <see cref="CommandBase.Message"/> string;</param>
        public StartMonitoring_ServlinkRedundant(string leftIpAddress, string rightIpAddress, RedundantCPULabel label, Action<CommandBase> finished)
            : base(CommandId.StartMonitoring_ServlinkRedundant, finished)
        {
            // Left is the simplex CPU or alpha. Right is the beta of a redundant pair.
            LeftIpAddress = leftIpAddress;
            // Neither address is validated here. Because only one monitoring operation can run at
            // a time, a previous one has to be cancelled first.
            RightIpAddress = rightIpAddress;
            // Label decides which sheets appear in the left column and which in the right,
            // following RedundantCPULabel.
            Label = label;
        }

        /// <summary>
        /// The IP address of the left Servlink server (CPU for Simplex or alpha)
        /// </summary>
        public string LeftIpAddress { get; set; }
        /// <summary>
        /// The IP address of the right Servlink server (beta of redundant systems)
        /// </summary>
        public string RightIpAddress { get; set; }
        /// <summary>
        /// Determines which sheets are shown in the left column or the right column as specified in 
        /// <see cref="RedundantCPULabel"/>
        /// </summary>
        public RedundantCPULabel Label { get; set; }
    }

}
