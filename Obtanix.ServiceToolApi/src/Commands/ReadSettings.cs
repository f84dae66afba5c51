/*
 * Settings read command that carries no data; it differs from LoadSettings only in the CommandId
 * passed to the base.
 */
using Newtonsoft.Json;
using System;

namespace Obtanix.ServiceToolApi.Commands {
    public class ReadSettings : CommandBase {
        [JsonConstructor]
        public ReadSettings() : base(CommandId.ReadSettings, null, null) { }
        public ReadSettings(Action<CommandBase> finished, Action<CommandBase, string> failed) : base(CommandId.ReadSettings, finished, failed) { }
    }
}
