using System;
using Newtonsoft.Json;

namespace GAPAPI
{
    /// <summary>
    /// Changes the name of a multi-module group
    /// </summary>
    public class RenameModuleGroup : CommandBase<Result>
    {
        /// <summary>
        /// RenameModuleGroup Used by serializer
        /// </summary>
        [JsonConstructor]
        public RenameModuleGroup() : base(CommandId.RenameModuleGroup, null)
        {
        }

        /// <summary>
        /// RenameModuleGroup
        /// </summary>
        /// <param name="rootItemNumber">The root module number for the group (a multi-module group is a root module and descendants)</param>
        /// <param name="newName">The new name. If the name already exists, a serial number will be added to the name</param>
        /// <param name="finished">supplies callback function which will be called when the command is completed. For a successfull command,
        /// <see cref="CommandBase.Result"/> has type <see cref="Data.Result"/>. If there is an error, the 'error' field of the Result object will be non-zero, and the error
        /// message will be in the <see cref="CommandBase.Message"/> string;</param>
        public RenameModuleGroup(int rootItemNumber , string newName, Action<CommandBase> finished)
            : base(CommandId.RenameModuleGroup, finished)
        {
            // The property name RootItemNnumber is part of the serialized JSON key. Renaming it
            // would change what the receiving side reads.
            RootItemNnumber = rootItemNumber;
            // If NewName is already in use, the tool appends a serial number rather than failing.
            // The final name can therefore differ from the one sent.
            NewName = newName;
        }

        /// <summary>
        /// The root module number for the group (a multi-module group is a root module and descendants)
        /// </summary>
        public int RootItemNnumber { get; set; }
        /// <summary>
        /// The new name. If the name already exists, a serial number will be added to the name
        /// </summary>
        public string NewName { get; set; }
     }

}
