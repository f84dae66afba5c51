namespace GAPAPI
{
    using Newtonsoft.Json;
    using System;

    /// <summary>
    /// Compile the source code within the currently open project.
    /// </summary>
    public class Compile : CommandBase<CompletenessResult>
    {
        /// <summary>
        /// Used by the JSON deserializer. Commands built this way carry no finished callback, and
        /// Arguments is filled in afterwards through its setter.
        /// </summary>
        [JsonConstructor]
        public Compile() : base(CommandId.Compile, null) { }

        public Compile(string arguments, Action<CommandBase> finished) : base(CommandId.Compile, finished)
        {
            this.Arguments = arguments;
        }

        /// <summary>
        /// Free-form text passed with the compile request. It is null when the JSON omits it.
        /// </summary>
        public string Arguments { get; set; }
    }
}
