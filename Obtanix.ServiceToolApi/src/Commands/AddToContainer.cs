using System;

namespace Obtanix.ServiceToolApi.Commands
{
    /// <summary>
    /// This command will add the parameters specified for client side processing.
    /// For example, you may have a container that contains all active faults
    /// called "Active Faults".  You could add the fault codes you're interested
    /// in and animate the containers status widget (i.e. it goes from hidden
    /// to something if the fault is active, Hidden, Issue, or Critical).
    /// If the container specified doesn't exist, it will be created.
    /// </summary>
    public class AddToContainer : CommandBase
    {
        /// <summary>
        /// JSON Deserialization constructor
        /// </summary>
        [Newtonsoft.Json.JsonConstructor]
        public AddToContainer()
            : base(CommandId.AddToContainer, null, null)
        {
            
        }

        /// <summary>
        /// Constructor for outbound (client) use.
        /// </summary>
        public AddToContainer(string[] parameterNames, string containerName, Action<CommandBase> finished, Action<CommandBase, string> failed)
            : base(CommandId.AddToContainer, finished, failed)
        {
            ParameterNames = parameterNames;
            ContainerName = containerName;
        }

        /// <summary>
        /// Serialized as JSON; names must match what the server expects.
        /// </summary>
        public string[] ParameterNames { get; set; }
        /// <summary>
        /// Name of an existing container, or of one to create when it is missing.
        /// </summary>
        public string ContainerName { get; set; }
    }
}
