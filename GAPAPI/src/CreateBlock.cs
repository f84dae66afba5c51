/*
 * Request for CommandId.CreateBlock that carries a block type, block name, owning module, sheet
 * number and integer X/Y position, and is answered with a Result. Newtonsoft.Json rebuilds it
 * through the [JsonConstructor] parameterless constructor and the public setters. The other
 * constructor also hands the finished callback to the base.
 */
using Newtonsoft.Json;

namespace GAPAPI
{
    public class CreateBlock : CommandBase<Result>
    {
        [JsonConstructor]
        public CreateBlock() : base(CommandId.CreateBlock)
        { }

        public CreateBlock(string blockType, string blockName, string moduleName, int sheetNumber, int x, int y, System.Action<CommandBase> finished) : base(CommandId.CreateBlock, finished)
        {
            ModuleName = moduleName;
            BlockType = blockType;
            BlockName = blockName;
            SheetNumber = sheetNumber;
            X = x;
            Y = y;
        }

        #region Properties

        public string BlockType { get; set; }
        public string BlockName { get; set; }
        public string ModuleName { get; set; }
        public int SheetNumber { get; set; }
        public int X { get; set; }
        public int Y { get; set; }

        #endregion
    }
}
