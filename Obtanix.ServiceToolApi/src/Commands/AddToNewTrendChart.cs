using System;

namespace Obtanix.ServiceToolApi.Commands
{
    /// <summary>
    /// This command will add parameters to a new trend chart and optionally
    /// add the parameters list to it.  You can create trends in the root
    /// container or in folder containers.
    /// </summary>
    public class AddToNewTrendChart : CommandBase
    {
        /// <summary>
        /// JSON Deserialization constructor
        /// </summary>
        [Newtonsoft.Json.JsonConstructor]
        public AddToNewTrendChart()
            : base(CommandId.AddToNewTrendChart, null, null)
        {

        }

        /// <summary>
        /// Constructor for outbound (client) use.
        /// </summary>
        public AddToNewTrendChart(string[] parameterNames, string parent, Action<CommandBase> finished, Action<CommandBase, string> failed)
            : base(CommandId.AddToNewTrendChart, finished, failed)
        {
            // Outbound values; the parameterless constructor leaves them for JSON to fill.
            ParameterNames = parameterNames;
            Parent = parent;
        }

        /// <summary>
        /// The parameters that will initially show up on the
        /// trend chart.
        /// </summary>
        public string[] ParameterNames { get; set; }

        /// <summary>
        /// Name of the parent container.
        /// </summary>
        public string Parent { get; set; }
    }
}
