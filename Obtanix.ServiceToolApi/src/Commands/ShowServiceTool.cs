/*
 * Command to show the service tool; it declares no properties, so it holds nothing beyond what the
 * base stores.
 */
using Newtonsoft.Json;
using System;

namespace Obtanix.ServiceToolApi.Commands {
    public class ShowServiceTool : CommandBase {
        [JsonConstructor]
        public ShowServiceTool() : base(CommandId.ShowServiceTool, null, null) { }
        public ShowServiceTool(Action<CommandBase> finished, Action<CommandBase, string> failed) : base(CommandId.ShowServiceTool, finished, failed) { }
    }
}
