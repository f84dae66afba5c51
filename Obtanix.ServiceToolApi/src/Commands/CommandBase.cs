/*
 * Base for every command that crosses the named pipe in either direction. A command serializes
 * itself as one line of JSON. When the matching reply arrives, ProcessResponse copies the reply's
 * result and error text and raises Finished. A failure while sending raises Failed and then clears
 * both events, which also marks the command as aborted. The Finished and Failed handlers given to
 * the constructor are how the sender learns the outcome.
 */
using System;
using System.Diagnostics;
using System.IO;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Threading;
using System.Xml;

namespace Obtanix.ServiceToolApi.Commands
{
    public abstract class CommandBase
    {
        private readonly CommandId _commandId;
        private List<String> _replyData = new List<String>();

        private delegate void StateDelegate(String inValue);

        internal event Action<CommandBase> Finished;
        internal event Action<CommandBase, string> Failed;

        internal const int TimeoutMillisec = 3000;

        /// <summary>
        /// Result starts as NoResult, so a command that has not been answered reads as neither
        /// successful nor unsupported.
        /// </summary>
        internal CommandBase(CommandId commandId, Action<CommandBase> finished, Action<CommandBase, string> failed)
        {
            _commandId = commandId;
            Finished += finished;
            Failed += failed;
            Result = ResultCode.NoResult;
        }

        /// <summary>
        /// Each member's numeric value travels in the JSON as CommandIdentifier, and the factory
        /// reads it back as an int. Reordering or inserting members therefore changes the wire
        /// format on both ends.
        /// </summary>
        public enum CommandId
        {
            Initialize,
            IsConnectedToTcpIp,
            ConnectToTcpIp,
            AddToContainer,
            AddToNewContainer,
            AddToTrendChart,
            AddToNewTrendChart,
            GetContainerNames,
            GetTrendChartNames,
            ShowServiceTool,
            ReadSettings,
            LoadSettings
        }

        public CommandId CommandIdentifier => _commandId;

        public ResultCode Result { get; set; }
        public String ErrorMessage { get; set; }

        [JsonIgnore]
        public Boolean DidSucceed => Result == ResultCode.Successful;

        [JsonIgnore]
        public Boolean IsSupported => Result != ResultCode.CommandNotSupported;

        /// <summary>
        /// Aborted means no Finished handler remains. That is the state left by Abort and by a send
        /// failure, and also the state of a command built by the parameterless deserialization
        /// constructor, which passes null.
        /// </summary>
        [JsonIgnore]
        internal bool IsAborted => Finished == null;

        public void Send(StreamWriter writer)
        {
            try
            {
                using (var cts = new CancellationTokenSource(TimeoutMillisec))
                {
                    var json = JsonConvert.SerializeObject(this, Newtonsoft.Json.Formatting.None);
                    writer.WriteLine(json);
                    writer.Flush();
                }
            }
            catch (OperationCanceledException)
            {
                SignalError(String.Format("{0} operation timed out.", _commandId));
            }
            catch (Exception ex)
            {
                SignalError(ex.Message);
            }
        }

        /// <summary>
        /// The argument is the deserialized reply. Subclasses can override this method to copy
        /// their further reply fields.
        /// </summary>
        public virtual void ProcessResponse(CommandBase command)
        {
            Result = command.Result;
            ErrorMessage = command.ErrorMessage;

            SignalFinished();
        }

        public void Abort()
        {
            Finished = null;
            Failed = null;
        }

        /// <summary>
        /// Clearing the handlers after Failed fires means a later ProcessResponse on this command
        /// raises no Finished.
        /// </summary>
        private void SignalError(String message)
        {
            Trace.WriteLine(this, message);
            Failed?.Invoke(this, message);
            Abort(); 
        }

        private void SignalFinished()
        {
            Finished?.Invoke(this);
        }

        public override String ToString()
        {
            return _commandId + " Result code: " + Result;
        }
    }
}
