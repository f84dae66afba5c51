/*
 * Holds the three strings of a ConvertBlock command on a CommandBase<Result> whose id is fixed to
 * CommandId.ConvertBlock.
 */
namespace GAPAPI
{
    using Newtonsoft.Json;
    using System;

    public class ConvertBlock : CommandBase<Result>
    {
        /// <summary>
        /// Json.NET builds through this constructor, leaving the finished callback null, then fills
        /// the properties through their setters.
        /// </summary>
        [JsonConstructor]
        public ConvertBlock() : base(CommandId.ConvertBlock, null) { }

        public ConvertBlock(string blockName, string newBlockType, string conversionMappingFileName, Action<CommandBase> finished) :
                base(CommandId.ConvertBlock, finished)
        {
            BlockName = blockName;
            NewBlockType = newBlockType;
            ConversionMappingFileName = conversionMappingFileName;
        }

        public string BlockName { get; set; }
        public string NewBlockType { get; set; }
        public string ConversionMappingFileName { get; set; }
    }
}
