/*
 * Request for CommandId.GotoLocation that names a module, a starting sheet number and a rectangle
 * given as float X, Y, Width and Height, and is answered with a Result.
 */
using Newtonsoft.Json;

namespace GAPAPI
{
    public class GotoLocation : CommandBase<Result>
    {
        [JsonConstructor]
        public GotoLocation() : base(CommandId.GotoLocation)
        { }

        /// <summary>
        /// CreateBlock's X and Y are integers, but these are floats, so fractional positions are
        /// kept. Nothing here checks that Width or Height is positive.
        /// </summary>
        public GotoLocation(string moduleName, int startSheetNumber, float x, float y, float width, float height, System.Action<CommandBase> finished) : base(CommandId.GotoLocation, finished)
        {
            ModuleName = moduleName;
            StartSheetNumber = startSheetNumber;
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        #region Properties

        public string ModuleName { get; set; }
        public int StartSheetNumber { get; set; }
        public float X { get; set; }
        public float Y { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }

        #endregion
    }
}
