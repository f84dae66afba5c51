using System;

namespace Obtanix.ServiceToolApi.Commands
{
    /// <summary>
    /// This command will add the parameters specified for client side processing.
    /// A new container will be created and the parameters will be added in it at
    /// the root level of it.  You can use this command to add a new container in
    /// folder or the root level if the 'parent' argument is specified.  Anywhere
    /// where a container name is specified in the repsonse you can provide the
    /// a containment path for nested containers.  You get those full paths from
    /// the GetContainers command.
    /// </summary>
    public class AddToNewContainer : CommandBase
    {
        /// <summary>
        /// JSON Deserialization constructor
        /// </summary>
        [Newtonsoft.Json.JsonConstructor]
        public AddToNewContainer()
            : base(CommandId.AddToNewContainer, null, null)
        {

        }

        /// <summary>
        /// Constructor for outbound (client) use.
        /// </summary>
        public AddToNewContainer(string[] parameterNames, string parent, Action<CommandBase> finished, Action<CommandBase, string> failed)
            : base(CommandId.AddToNewContainer, finished, failed)
        {
            // Outbound values; the parameterless constructor leaves them for JSON to fill.
            ParameterNames = parameterNames;
            Parent = parent;
        }

        /// <summary>
        /// The parameters to add to the container.
        /// </summary>
        public string[] ParameterNames { get; set; }

        /// <summary>
        /// Name of the parent container.
        /// </summary>
        public string Parent { get; set; }
    }
}
