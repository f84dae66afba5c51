/*
 * Request to open a TCP/IP connection, holding the address, credentials, fingerprint and file path
 * as settable properties so they serialize to JSON; it adds no response handling of its own.
 */
using Newtonsoft.Json;
using System;

namespace Obtanix.ServiceToolApi.Commands {
    public class ConnectToTcpIp : CommandBase {
        /// <summary>
        /// Used by Newtonsoft.Json when deserializing; both callbacks are passed to the base as
        /// null here.
        /// </summary>
        [JsonConstructor]
        public ConnectToTcpIp() : base(CommandId.ConnectToTcpIp, null, null) { }
        public ConnectToTcpIp(string ipAddress, string userName, string password, string fingerprint, string sidFilePath, Action<CommandBase> finished, Action<CommandBase, string> failed) : base(CommandId.ConnectToTcpIp, finished, failed) {
            IpAddress = ipAddress;
            UserName = userName;
            Password = password;
            Fingerprint = fingerprint;
            SidFilePath = sidFilePath;
        }

        public string IpAddress { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Fingerprint { get; set; }
        public string SidFilePath { get; set; }
    }
}
