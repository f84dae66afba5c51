using System;
using System.Linq;
using Newtonsoft.Json;

namespace GAPAPI
{
    /// <summary>
    /// This command updates existing related modules with the current version in the specified folder
    /// </summary>
    public class UpdateModulesFromFolder : CommandBase<ResultArrayResult>
    {
        /// <summary>
        /// UpdateModulesFromFolder Used by serializer
        /// </summary>
        [JsonConstructor]
        public UpdateModulesFromFolder() : base(CommandId.UpdateModulesFromFolder, null)
        {
        }

        /// <summary>
        /// UpdateModulesFromFolder
        /// </summary>
        /// <param name="folderPath">The path to the containing folder for project modules</param>
        /// <param name="xml">Specifies boolean whether to load .xml files from this folder </param>
        /// <param name="finished">supplies callback function which will be called when the command is completed. For a successfull command,
        /// <see cref="CommandBase.Result"/> has type <see cref="ResultArrayResult"/>. If there is an error, the 'error' field of the Result object will be non-zero, and the error
        /// message will be in the <see cref="CommandBase.Message"/> string;</param>
        public UpdateModulesFromFolder(string folderPath, bool xml,  Action<CommandBase> finished)
            : base(CommandId.UpdateModulesFromFolder, finished)
        {
            // The result type is ResultArrayResult, so the callback can carry one outcome per
            // related module that was updated.
            FolderPath = folderPath;
            // When Xml is true, .xml files are loaded from the folder. Only related modules that
            // already exist in the project are updated.
            Xml = xml;
        }

        /// <summary>
        /// The path to the containing folder for project modules
        /// </summary>
        public string FolderPath { get; set; }
        /// <summary>
        /// Specifies boolean whether to load .xml files from this folder 
        /// </summary>
        public bool Xml { get; set; }
    }
}
