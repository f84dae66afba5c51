using System;
using Newtonsoft.Json;

namespace GAPAPI
{
    /// <summary>
    /// Resets the location of the block and all connecting signal views
    /// </summary>
    public class SetBlockLocation : CommandBase<BoundsResult>
    {
        /// <summary>
        /// SetBlockLocation Used by serializer
        /// </summary>
        [JsonConstructor]
        public SetBlockLocation() : base(CommandId.SetBlockLocation, null)
        {
        }

        /// <summary>
        /// SetBlockLocation
        /// </summary>
        /// <param name="blockName">The block name</param>
        /// <param name="x">The x-coordinate in pixels to this block and all signal views connected to this block</param>
        /// <param name="y">The y-coordinate in pixels to this block and all signal views connected to this block</param>
        /// <param name="finished">supplies callback function which will be called when the command is completed. For a successfull command,
        /// <see cref="CommandBase.Result"/> has type <see cref="BoundsResult"/>. If there is an error, the 'error' field of the Result object will be non-zero, and the error
        /// message will be in the <see cref="CommandBase.Message"/> string;</param>
        public SetBlockLocation(string blockName, int x, int y, Action<CommandBase> finished)
            : base(CommandId.SetBlockLocation, finished)
        {
            // X and Y are pixel coordinates. The move applies to the block and to every signal
            // view connected to it, not just the block.
            BlockName = blockName;
            X = x;
            // The result type is BoundsResult rather than Result. Callers read the new bounds from
            // it, not just an error code.
            Y = y;
        }

        /// <summary>
        /// The block name
        /// </summary>
        public string BlockName { get; set; }

        /// <summary>
        /// The x-coordinate in pixels to this block and all signal views connected to this block
        /// </summary>
        public int X { get; set; }
        /// <summary>
        /// The y-coordinate in pixels to this block and all signal views connected to this block
        /// </summary>
        public int Y { get; set; }
    }

}
