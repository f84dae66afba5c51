using System;
using Newtonsoft.Json;

namespace GAPAPI
{
    /// <summary>
    /// Saves the current project. !!! Remember to close this project, because its open for Editing
    /// </summary>
    public class SaveProject : CommandBase<Result>
    {
        /// <summary>
        /// SaveProject Used by serializer
        /// </summary>
        [JsonConstructor]
        public SaveProject() : base(CommandId.SaveProject, null)
        {
        }

        /// <summary>
        /// SaveProject
        /// </summary>
        /// <param name="saveComments">The comments associated with the save action</param>
        /// <param name="finished">supplies callback function which will be called when the command is completed. For a successfull command,
        /// <see cref="CommandBase.Result"/> has type <see cref="Data.Result"/>. If there is an error, the 'error' field of the Result object will be non-zero, and the error
        /// message will be in the <see cref="CommandBase.Message"/> string;</param>
        public SaveProject(string saveComments, Action<CommandBase> finished)
            : base(CommandId.SaveProject, finished)
        {
            // After saving, the project stays open for editing. A separate close is still needed.
            SaveComments = saveComments;
        }

        /// <summary>
        /// The comments associated with the save action
        /// </summary>
        public string SaveComments { get; set; }
    }

}
