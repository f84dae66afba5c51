/*
 * Request for CommandId.OpenProject that carries one file name and expects a Result.
 * Newtonsoft.Json rebuilds it through the parameterless constructor.
 */
using Newtonsoft.Json;

namespace GAPAPI
{
    public class OpenProject : CommandBase<Result>
    {
        [JsonConstructor]
        public OpenProject() : base(CommandId.OpenProject)
        { }

        public OpenProject(string fileName, System.Action<CommandBase> finished) : base(CommandId.OpenProject, finished)
        {
            FileName = fileName;
        }

        #region Properties

        public string FileName { get; set; }

        #endregion
    }
}
