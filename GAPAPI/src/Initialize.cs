/*
 * Handshake command for CommandId.Initialize: the caller sends RequestedApiVersion.
 * ProcessResponse then copies the reply's version fields onto this instance before base processing
 * runs.
 */
using Newtonsoft.Json;
using System;

namespace GAPAPI
{
    public class Initialize : CommandBase<Result>
    {
        [JsonConstructor]
        public Initialize() : base(CommandId.Initialize)
        { }

        public Initialize(int requestedApiVersion, System.Action<CommandBase> finished) : base(CommandId.Initialize, finished)
        {
            RequestedApiVersion = requestedApiVersion;
        }

        #region Properties

        public bool IsApiVersionSupported { get; set; }
        public int RequestedApiVersion { get; set; }

        #endregion

        /// <summary>
        /// Expects command to be an Initialize: for any other type, as returns null and the next
        /// line throws a NullReferenceException. RequestedApiVersion is overwritten as well, so
        /// afterwards it holds the value from the reply.
        /// </summary>
        public override void ProcessResponse(CommandBase command)
        {
            var initializeCommand = command as Initialize;
            IsApiVersionSupported = initializeCommand.IsApiVersionSupported;
            RequestedApiVersion = initializeCommand.RequestedApiVersion;

            base.ProcessResponse(command);
        }
    }
}
