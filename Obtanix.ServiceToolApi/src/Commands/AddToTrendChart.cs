using System;

namespace Obtanix.ServiceToolApi.Commands
{
    /// <summary>
    /// This command will add the parameters to an existing trend chart.
    /// Any constraints around naming for containers above instruct
    /// how to also identify proper chart names.
    /// </summary>
    public class AddToTrendChart : CommandBase
    {
        /// <summary>
        /// JSON Deserialization constructor
        /// </summary>
        [Newtonsoft.Json.JsonConstructor]
        public AddToTrendChart()
            : base(CommandId.AddToTrendChart, null, null)
        {

        }

        /// <summary>
        /// Constructor for outbound (client) use.
        /// </summary>
        public AddToTrendChart(string[] parameterNames, string trendChartName, Action<CommandBase> finished, Action<CommandBase, string> failed)
            : base(CommandId.AddToTrendChart, finished, failed)
        {
            // Outbound values; the parameterless constructor leaves them for JSON to fill.
            ParameterNames = parameterNames;
            TrendChartName = trendChartName;
        }

        public string[] ParameterNames { get; set; }
        /// <summary>
        /// Must name an existing chart, using the same path rules as container names.
        /// </summary>
        public string TrendChartName { get; set; }
    }
}
