/*
 * Settings load command with no parameters or response data; only its CommandId and the two
 * callbacks distinguish it.
 */
using Newtonsoft.Json;
using System;

namespace Obtanix.ServiceToolApi.Commands {
    public class LoadSettings : CommandBase {
        [JsonConstructor]
        public LoadSettings() : base(CommandId.LoadSettings, null, null) { }
        public LoadSettings(Action<CommandBase> finished, Action<CommandBase, string> failed) : base(CommandId.LoadSettings, finished, failed) { }
    }
}
