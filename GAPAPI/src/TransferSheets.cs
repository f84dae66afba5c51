using System;
using System.Linq;
using Newtonsoft.Json;

namespace GAPAPI
{
    /// <summary>
    /// Transfers some number of sheets from a source module to a destination module. A source and destination sheet number are specified
    /// to indicate where a transfer operation is to begin.
    /// </summary>
    public class TransferSheets : CommandBase<Result>
    {
        /// <summary>
        /// TransferSheets Used by serializer
        /// </summary>
        [JsonConstructor]
        public TransferSheets() : base(CommandId.TransferSheets, null)
        {
        }

        /// <summary>
        /// TransferSheets
        /// </summary>
        /// <param name="sourceModuleName"> Module name where sheets are removed</param>
        /// <param name="sourceSheetNumber">Sheet number (1, 2, or 3) that indicates where the transfer begins in the source</param>
        /// <param name="destinationModuleName">Module name where sheets are inserted</param>
        /// <param name="destinationSheetNumber">Sheet number (1,2,or 3) that determines where the insert operation starts in the destination</param>
        /// <param name="transferCount">The number of sheets to transfer</param>
        /// <param name="finished">supplies callback function which will be called when the command is completed. For a successfull command,
        /// <see cref="CommandBase.Result"/> has type <see cref="Data.Result"/>. If there is an error, the 'error' field of the Result object will be non-zero, and the error
        /// message will be in the <see cref="CommandBase.Message"/> string;</param>
        public TransferSheets(string sourceModuleName, int sourceSheetNumber, string destinationModuleName, int destinationSheetNumber, int transferCount, Action<CommandBase> finished)
            : base(CommandId.TransferSheets, finished)
        {
            // Sheets are removed from the source module and inserted into the destination. Both
            // modules change when the command succeeds.
            SourceModuleName = sourceModuleName;
            // The start sheet is 1-based, from 1 to 3. Transferring two sheets from source sheet
            // 2, for example, moves sheets 2 and 3.
            SourceSheetNumber = sourceSheetNumber;
            DestinationModuleName = destinationModuleName;
            // The destination start is also 1-based, from 1 to 3. It marks where the inserted
            // sheets begin.
            DestinationSheetNumber = destinationSheetNumber;
            // TransferCount is not checked against the sheets available. A count that runs past
            // sheet 3, or a count of zero or less, is left for the tool to reject.
            TransferCount = transferCount;
        }

        /// <summary>
        /// Module name where sheets are removed
        /// </summary>
        public string SourceModuleName { get; set; }
        /// <summary>
        /// Sheet number (1, 2, or 3) that indicates where the transfer begins in the source
        /// </summary>
        public int SourceSheetNumber { get; set; }
        /// <summary>
        /// Module name where sheets are inserted
        /// </summary>
        public string DestinationModuleName { get; set; }
        /// <summary>
        /// Sheet number (1,2,or 3) that determines where the insert operation starts in the destination
        /// </summary>
        public int DestinationSheetNumber { get; set; }
        /// <summary>
        /// The number of sheets to transfer
        /// </summary>
        public int TransferCount { get; set; }
     }
}
