/*
 * Negotiates the API version: the caller sends RequestedApiVersion and the response reports
 * whether that version is supported.
 */
using Newtonsoft.Json;
using System;

namespace Obtanix.ServiceToolApi.Commands {
    public class Initialize : CommandBase {
        [JsonConstructor]
        public Initialize() : base(CommandId.Initialize, null, null) { }
        public Initialize(int requestedApiVersion, Action<CommandBase> finished, Action<CommandBase, string> failed) : base(CommandId.Initialize, finished, failed) {
            RequestedApiVersion = requestedApiVersion;
        }

        public bool IsApiVersionSupported { get; set; }
        public int RequestedApiVersion { get; set; }

        /// <summary>
        /// Both values come from the response, so RequestedApiVersion is replaced by whatever the
        /// responder echoes; a non-Initialize argument makes the cast null and the read throw.
        /// </summary>
        public override void ProcessResponse(CommandBase command) {
            Initialize response = command as Initialize;
            IsApiVersionSupported = response.IsApiVersionSupported;
            RequestedApiVersion = response.RequestedApiVersion;
            base.ProcessResponse(command);
        }
    }
}
