/*
 * Asks for the container names under a parent and copies the returned array onto this instance
 * when the response is processed.
 */
using Newtonsoft.Json;
using System;

namespace Obtanix.ServiceToolApi.Commands {
    public class GetContainerNames : CommandBase {
        [JsonConstructor]
        public GetContainerNames() : base(CommandId.GetContainerNames, null, null) { }
        public GetContainerNames(string parent, Action<CommandBase> finished, Action<CommandBase, string> failed) : base(CommandId.GetContainerNames, finished, failed) {
            Parent = parent;
        }
        public string Parent { get; set; }
        /// <summary>
        /// Stays null until ProcessResponse copies the responder's array in.
        /// </summary>
        public string[] Names { get; set; }

        /// <summary>
        /// The argument must be a GetContainerNames; any other type makes the cast yield null and
        /// the Names read throw.
        /// </summary>
        public override void ProcessResponse(CommandBase command) {
            GetContainerNames response = command as GetContainerNames;
            Names = response.Names;
            base.ProcessResponse(command);
        }
    }
}
