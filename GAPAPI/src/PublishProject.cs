using System;
using Newtonsoft.Json;

namespace GAPAPI
{
    /// <summary>
    /// Publish all modules in the project. The approval can optionally be specified, otherwise it defaults to the empty string.
    /// </summary>
    public class PublishProject : CommandBase<StringResult>
    {
        /// <summary>
        /// Publish project. Used by serializer
        /// </summary>
        [JsonConstructor]
        public PublishProject() : base(CommandId.PublishProject, null)
        {
        }

        /// <summary>
        /// Publish project
        /// </summary>
        /// <param name="revision">supplies revision name. Revision name must be of the form: V####.#.#  'V' followed by 4 digits, period, digit, period, digit</param>
        /// <param name="approval">supplies revision approval summary</param>
        /// <param name="description">supplies revision description</param>
        /// <param name="discardChangeLogOnFirstPublish">Specifies that the module change log should be discarded when saving the project for the first time. 
        /// Only relevant if the project hasn't been saved since loading it (hence use when loading a project to publish an imported module)</param>
        /// <param name="finished">supplies callback function which will be called when the command is completed. For a successfull command,
        /// <see cref="CommandBase.Result"/> has type <see cref="StringResult"/>. If there is an error, the 'error' field of the Result object will be non-zero, and the error
        /// message will be in the <see cref="CommandBase.Message"/> string;</param>
        public PublishProject(string revision, string approval, string description, bool discardChangeLogOnFirstPublish, Action<CommandBase> finished)
            : base(CommandId.PublishProject, finished)
        {
            // Values are copied without validation. A revision that does not fit V####.#.# is
            // still serialized and sent, and the failure arrives through the callback.
            Revision = revision;
            // When created by the serializer's parameterless constructor, Approval stays null
            // unless the JSON supplies it. This can differ from passing an empty string.
            Approval = approval;
            Description = description;
            // Unlike PublishModuleParameterization, there is no module name here. The same flag
            // therefore applies to every module in the project.
            DiscardChangeLogOnFirstPublish = discardChangeLogOnFirstPublish;
        }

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
