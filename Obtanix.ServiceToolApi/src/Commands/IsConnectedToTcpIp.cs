/*
 * Queries whether a TCP/IP connection exists for the given address; the answer arrives in
 * IsConnected.
 */
using Newtonsoft.Json;
using System;

namespace Obtanix.ServiceToolApi.Commands {
    public class IsConnectedToTcpIp : CommandBase {
        [JsonConstructor]
        public IsConnectedToTcpIp() : base(CommandId.IsConnectedToTcpIp, null, null) { }
        public IsConnectedToTcpIp(string ipAddress, Action<CommandBase> finished, Action<CommandBase, string> failed) : base(CommandId.IsConnectedToTcpIp, finished, failed) {
            IpAddress = ipAddress;
        }
        public string IpAddress { get; set; }
        /// <summary>
        /// Stays false until ProcessResponse copies the responder's value.
        /// </summary>
        public bool IsConnected { get; set; }

        /// <summary>
        /// Only IsConnected is copied; IpAddress keeps the value this side sent.
        /// </summary>
        public override void ProcessResponse(CommandBase command) {
            IsConnectedToTcpIp response = command as IsConnectedToTcpIp;
            IsConnected = response.IsConnected;
            base.ProcessResponse(command);
        }
    }
}
