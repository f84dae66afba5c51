using System;
using Newtonsoft.Json;

namespace GAPAPI
{
    /// <summary>
    /// Publish module (parameterization only). The approval can optionally be specified, otherwise it defaults to the empty string.
    /// </summary>
    public class PublishModuleParameterization : CommandBase<StringResult>
    {
        /// <summary>
        /// Publish module. Used by serializer
        /// </summary>
        [JsonConstructor]
        public PublishModuleParameterization() : base(CommandId.PublishModuleParameterization, null)
        {
        }

        /// <summary>
        /// Publish module
        /// </summary>
        /// <param name="moduleName">module project name</param>
        /// <param name="revision">supplies revision name. Revision name must be of the form: V####.#.#  'V' followed by 4 digits, period, digit, period, digit</param>
        /// <param name="approval">supplies revision approval summary</param>
        /// <param name="description">supplies revision description</param>
        /// <param name="discardChangeLogOnFirstPublish">Specifies that the module change log should be discarded when saving the project for the first time. 
        /// Only relevant if the project hasn't been saved since loading it (hence use when loading a project to publish an imported module)</param>
        /// <param name="finished">supplies callback function which will be called when the command is completed. For a successfull command,
        /// <see cref="CommandBase.Result"/> has type <see cref="StringResult"/>. If there is an error, the 'error' field of the Result object will be non-zero, and the error
        /// message will be in the <see cref="CommandBase.Message"/> string;</param>
        public PublishModuleParameterization(string moduleName, string revision, string approval, string description, bool discardChangeLogOnFirstPublish, Action<CommandBase> finished)
            : base(CommandId.PublishModuleParameterization, finished)
        {
            // Values are stored as given, with no check here. The revision format V####.#.# and a
            // null or empty approval are left to the receiving tool to judge.
            ModuleName = moduleName;
            // Revision must match the form V####.#.#, for example V0001.2.3. This constructor
            // passes a wrong value through unchanged, so the error only appears in the callback
            // result.
            Revision = revision;
            // The parameterless constructor leaves Approval null rather than empty. The two cases
            // reach the tool as a JSON null or an empty string.
            Approval = approval;
            Description = description;
            // This flag only matters when the project has not been saved since it was loaded.
            // Otherwise it is carried along and has no effect.
            DiscardChangeLogOnFirstPublish = discardChangeLogOnFirstPublish;
        }

        /// <summary>
        /// Module to publish
        /// </summary>
        public string ModuleName { get; set; }

        /// <summary>
        /// Supplies revision name. Revision name must be of the form: V####.#.#  'V' followed by 4 digits, period, digit, period, digit
        /// </summary>
        public string Revision { get; set; }

        /// <summary>
        /// Supplies revision approval summary
        /// </summary>
        public string Approval { get; set; }
        /// <summary>
        /// Supplies revision description
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// Specifies that the module change log should be discarded when saving the project for the first time.
        /// Only relevant if the project hasn't been saved since loading it (hence use when loading a project to publish an imported module)
        /// </summary>
        public bool DiscardChangeLogOnFirstPublish { get; set; }
    }
}
