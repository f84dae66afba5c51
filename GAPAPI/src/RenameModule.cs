using System;
using Newtonsoft.Json;

namespace GAPAPI
{
    /// <summary>
    /// Changes the name of a module
    /// </summary>
    public class RenameModule : CommandBase<StringResult>
    {
        /// <summary>
        /// RenameModule Used by serializer
        /// </summary>
        [JsonConstructor]
        public RenameModule() : base(CommandId.RenameModule, null)
        {
        }

        /// <summary>
        /// RenameModule
        /// </summary>
        /// <param name="moduleName">The current module name</param>
        /// <param name="newName">The new name. A message will appear and the command will fail if the name already exists</param>
        /// <param name="finished">supplies callback function which will be called when the command is completed. For a successfull command,
        /// <see cref="CommandBase.Result"/> has type <see cref="StringResult"/>. If there is an error, the 'error' field of the Result object will be non-zero, and the error
        /// message will be in the <see cref="CommandBase.Message"/> string;</param>
        public RenameModule(string moduleName, string newName,  Action<CommandBase> finished)
            : base(CommandId.RenameModule, finished)
        {
            // No duplicate check happens here. If NewName already exists, the command fails in the
            // tool and reports this through the callback.
            ModuleName = moduleName;
            // Contrast this with RenameModuleGroup, which adds a serial number instead of failing
            // when the name is taken.
            NewName = newName;
        }

        /// <summary>
        /// The current module name
        /// </summary>
        public string ModuleName { get; set; }
        /// <summary>
        /// The new name. A message will appear and the command will fail if the name already exists
        /// </summary>
        public string NewName { get; set; }
     }

}
