using Newtonsoft.Json;

namespace GAPAPI
{
    /// <summary>Loads a project file, converting it into the current project format.</summary>
    public class CoerceConvertProject : CommandBase<ProjectLoadResult>
    {
        /// <summary>Loads a project file, converting it into the current project format.</summary>
        [JsonConstructor]
        public CoerceConvertProject() : base(CommandId.CoerceConvertProject, null)
        {
        }

        /// <summary>Loads a project file, converting it into the current project format.</summary>
        public CoerceConvertProject(string fileName, string templateFileName, System.Action<CommandBase> finished) :
            base(CommandId.CoerceConvertProject, finished)
        {
            // Both names are sent as given. Null is not checked here, so a missing file or
            // template only shows up in the reply's result.
            FileName = fileName;
            // The template is the one used to convert the project; it is distinct from the file
            // being loaded.
            TemplateFileName = templateFileName;
        }

        /// <summary>Name of file to load</summary>
        public string FileName { get; set; }

        /// <summary>Name of template file to use to convert the project.</summary>
        public string TemplateFileName { get; set; }
    }
}
