/*
 * Requests the trend chart names below a parent and copies the returned ChartNames array onto this
 * instance once a response is processed.
 */
using Newtonsoft.Json;
using System;

namespace Obtanix.ServiceToolApi.Commands {
    public class GetTrendChartNames : CommandBase {
        [JsonConstructor]
        public GetTrendChartNames() : base(CommandId.GetTrendChartNames, null, null) { }
        public GetTrendChartNames(string parent, Action<CommandBase> finished, Action<CommandBase, string> failed) : base(CommandId.GetTrendChartNames, finished, failed) {
            Parent = parent;
        }

        public string Parent { get; set; }
        public string[] ChartNames { get; set; }

        /// <summary>
        /// Copies before calling the base, so ChartNames is already set when base processing runs.
        /// </summary>
        public override void ProcessResponse(CommandBase command) {
            GetTrendChartNames response = command as GetTrendChartNames;
            ChartNames = response.ChartNames;
            base.ProcessResponse(command);
        }
    }
}
