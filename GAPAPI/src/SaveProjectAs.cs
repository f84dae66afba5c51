using System;
using Newtonsoft.Json;

namespace GAPAPI
{
    /// <summary>
    /// Saves the current project with a new name and location. !!! Remember to close this project, because its open for Editing
    /// </summary>
    public class SaveProjectAs : CommandBase<Result>
    {
        /// <summary>
        /// SaveProjectAs Used by serializer
        /// </summary>
        [JsonConstructor]
        public SaveProjectAs() : base(CommandId.SaveProjectAs, null)
        {
        }

        /// <summary>
        /// SaveProjectAs
        /// </summary>
        /// <param name="fileName">The new project name and path</param>
        /// <param name="saveComments">The comments associated with the save action</param>
        /// <param name="finished">supplies callback function which will be called when the command is completed. For a successfull command,
        /// <see cref="CommandBase.Result"/> has type <see cref="Data.Result"/>. If there is an error, the 'error' field of the Result object will be non-zero, and the error
        /// message will be in the <see cref="CommandBase.Message"/> string;</param>
        public SaveProjectAs(string fileName, string saveComments, Action<CommandBase> finished)
            : base(CommandId.SaveProjectAs, finished)
        {
            // FileName holds both the new name and the path. It is passed through unchecked, so a
            // bad path surfaces only as an error result.
            FileName = fileName;
            // As with SaveProject, the project remains open for editing after this command
            // completes.
            SaveComments = saveComments;
        }

        /// <summary>
        /// The new project name and path
        /// </summary>
        public string FileName { get; set; }
        /// <summary>
        /// The comments associated with the save action
        /// </summary>
        public string SaveComments { get; set; }
    }

}
