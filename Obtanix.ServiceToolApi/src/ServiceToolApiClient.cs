/*
 * Connects to a running service tool process over a named pipe and sends one command at a time,
 * each awaited until its reply or failure. Connect starts a background thread running Run, which
 * opens the pipe, creates the reader and writer and then loops reading JSON lines; Connect blocks
 * until that thread connects or gives up. SendCommand stores the command as _currentRequest,
 * writes it on the synchronization context and waits on _waiter. Run posts each reply back to that
 * context, where ProcessResponse leads to CommandFinished, which reports through requestFinished
 * and completes _waiter. When the process exits, the client is disposed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Obtanix.ServiceToolApi.Commands;

namespace Obtanix.ServiceToolApi
{
    public class ServiceToolApiClient : IDisposable
    {
        public event Action Closed;
        private Thread _serviceThread;
        private readonly string _pipeName;
        private readonly int _connectionTimeout;
        private readonly CommandFactory _commandFactory = new CommandFactory();
        private readonly SynchronizationContext _synchronizationContext;
        private readonly Process _process;
        private NamedPipeClientStream _clientStream;
        private StreamReader _streamReader;
        private StreamWriter _streamWriter;
        /// <summary>
        /// Replies are matched to whatever this field holds, not by id. A second SendCommand issued
        /// before the first completes replaces the first command here.
        /// </summary>
        private CommandBase _currentRequest;
        private Action<ResultCode, string> _requestFinished;
        /// <summary>
        /// Run completes this once the pipe is connected, or once the attempt has failed, which
        /// releases the blocked Connect.
        /// </summary>
        private TaskCompletionSource<bool> _connectionWaiter;
        private TaskCompletionSource<bool> _waiter;

        public ServiceToolApiClient(Process process, string serviceToolApplicationName, int processId, int connectionTimeout, SynchronizationContext synchronizationContext, Action<ResultCode, string> requestFinished)
        {
            if (synchronizationContext == null) throw new ArgumentNullException("SynchronizationContext cannot be null");

            // Same name form that ServiceToolApiService builds from its own process id: for
            // example, application "Tool" and process id 4120 give "Tool-4120".
            _pipeName = $"{serviceToolApplicationName}-{processId}";
            _connectionTimeout = connectionTimeout;
            _synchronizationContext = synchronizationContext;
            _requestFinished = requestFinished;
            _process = process;
            _process.Exited += ProcessExited;
        }

        /// <summary>
        /// Returns a connected client or null. A client that did not connect within
        /// connectionTimeout is disposed before null is returned.
        /// </summary>
        public static ServiceToolApiClient Create(Process process, string serviceToolApplicationName, int processId, int connectionTimeout, SynchronizationContext synchronizationContext, Action<ResultCode, string> requestFinished)
        {
            ServiceToolApiClient client = new ServiceToolApiClient(process, serviceToolApplicationName, processId, connectionTimeout, synchronizationContext, requestFinished);
            client.Connect();

            if (client.IsConnected)
            {
                return client;
            }

            client.Dispose();
            return null;
        }

        /// <summary>
        /// Exited is unhooked only after Disconnect, so Closed and the failure of any pending
        /// request still fire first.
        /// </summary>
        public void Dispose()
        {
            Disconnect();
            _process.Exited -= ProcessExited;
        }

        /// <summary>
        /// The result is read from the command object once SendCommand returns. That happens on a
        /// reply, on a send error and on a disconnect alike, so a failed command yields whatever
        /// value it holds.
        /// </summary>
        public async Task<bool> IsConnectedToTcpIP(string ipAddress)
        {
            var isConnectedCommand = new IsConnectedToTcpIp(ipAddress, CommandFinished, CommandFailed);
            await SendCommand(isConnectedCommand);
            return isConnectedCommand.IsConnected;
        }

        public async Task<bool> ConnectToTcpIp(string ipAddress, string userName = null, string password = null, string fingerprint = null, string sidFilePath = null)
        {
            var connectCommand = new ConnectToTcpIp(ipAddress, userName, password, fingerprint, sidFilePath, CommandFinished, CommandFailed);
            await SendCommand(connectCommand);
            return connectCommand.DidSucceed;
        }

        public async Task<string[]> GetContainerNamesAsync(string parentContainer)
        {
            var getContainerNamesCommand = new GetContainerNames(parentContainer, CommandFinished, CommandFailed);
            await SendCommand(getContainerNamesCommand);
            return getContainerNamesCommand.Names;
        }

        public async Task<string[]> GetTrendChartNamesAsync(string parentContainer)
        {
            var getTrendChartNamesCommand = new GetTrendChartNames(parentContainer, CommandFinished, CommandFailed);
            await SendCommand(getTrendChartNamesCommand);
            return getTrendChartNamesCommand.ChartNames;
        }

        public async Task AddToContainerAsync(string[] parameterNames, string containerName)
        {
            var command = new AddToContainer(parameterNames, containerName, CommandFinished, CommandFailed);
            await SendCommand(command);
        }


        public async Task AddToNewContainerAsync(string[] parameterNames, string parentContainer)
        {
            var command = new AddToNewContainer(parameterNames, parentContainer, CommandFinished, CommandFailed);
            await SendCommand(command);
        }

        public async Task AddToTrendChartAsync(string[] parameterNames, string trendChartName)
        {
            var command = new AddToTrendChart(parameterNames, trendChartName, CommandFinished, CommandFailed);
            await SendCommand(command);
        }

        public async Task AddToNewTrendChartAsync(string[] parameterNames, string parentContainer)
        {
            var command = new AddToNewTrendChart(parameterNames, parentContainer, CommandFinished, CommandFailed);
            await SendCommand(command);
        }

        public async Task ReadSettingsAsync()
        {
            var command = new ReadSettings(CommandFinished, CommandFailed);
            await SendCommand(command);
        }

        public async Task LoadSettingsAsync()
        {
            var command = new LoadSettings(CommandFinished, CommandFailed);
            await SendCommand(command);
        }

        public async Task ShowServiceToolAsync()
        {
            var command = new ShowServiceTool(CommandFinished, CommandFailed);
            await SendCommand(command);
        }

        public async Task<bool> InitializeAsync()
        {
            // The client's API version goes to the tool, and the reply's IsApiVersionSupported
            // decides whether the factory keeps this client.
            var initialize = new Initialize(ServiceToolApiService.CurrentApiVersion, CommandFinished, CommandFailed);
            await SendCommand(initialize);
            return initialize.IsApiVersionSupported;
        }

        private void Connect()
        {
            // Any earlier connection is dropped first; Disconnect also raises Closed.
            Disconnect();

            _connectionWaiter = new TaskCompletionSource<bool>();
            _serviceThread = new Thread(Run) { Name = "NamedPipeService Run", IsBackground = true };
            _serviceThread.Start();
            // Blocks the caller synchronously, for up to about connectionTimeout when no server
            // answers.
            _connectionWaiter.Task.Wait();
        }

        private bool IsConnected
        {
            get { return _clientStream != null && _clientStream.IsConnected; }
        }

        private void Disconnect()
        {
            try
            {
                if (IsConnected)
                {
                    // WaitForPipeDrain is Windows-only; on other systems the stream is closed
                    // without waiting for the server to read pending data.
                    if (OperatingSystem.IsWindows()) _clientStream?.WaitForPipeDrain();
                    _clientStream?.Close();
                }

                _streamReader?.Dispose();
                _streamWriter?.Dispose();
                _clientStream?.Dispose();
            }
            catch
            {
            }

            // These fields are cleared even if disposing threw, so IsConnected reads false
            // afterwards.
            _clientStream = null;
            _streamReader = null;
            _streamWriter = null;
            // A request still waiting for its reply will never get one.
            if (_currentRequest != null) CommandFailed(_currentRequest, "Connection to the service tool was closed.");
            // A null _serviceThread ends Run's outer loop after its current pass, so the client
            // does not reconnect on its own.
            _serviceThread = null;

            Closed?.Invoke();
        }

        private async Task SendCommand(CommandBase command)
        {
            // A new waiter is created for each command. Whichever of CommandFinished,
            // CommandFailed or a send exception comes first completes it, and TrySetResult makes
            // any later completion a no-op.
            _currentRequest = command;
            _waiter = new TaskCompletionSource<bool>();

            // When called off the synchronization context, the write is posted to it, so the
            // writer is used on that context's thread.
            if (_synchronizationContext != SynchronizationContext.Current)
            {
                _synchronizationContext.Post(async callback =>
                {
                    SendCommand();
                }, null);
            }
            else
            {
                SendCommand();
            }

            // This wait has no timeout of its own. It resolves on a reply, on a send failure, or
            // when Disconnect fails the pending request.
            await _waiter.Task;
            _waiter = null;
        }

        private void SendCommand()
        {
            try
            {
                // Send reports its own errors through the command's Failed handler. This catch
                // covers a call that fails before Send runs, such as a null _currentRequest.
                _currentRequest.Send(_streamWriter);
            }
            catch (Exception ex)
            {
                _currentRequest = null;
                _requestFinished?.Invoke(ResultCode.CommandFailed, ex.ToString());
                _waiter?.TrySetResult(true);
            }
        }

        /// <summary>
        /// _currentRequest is cleared before reporting, so a late reply finds no request to hand
        /// itself to.
        /// </summary>
        private void CommandFinished(CommandBase command)
        {
            _currentRequest = null;
            _requestFinished?.Invoke(command.Result, command.ErrorMessage);
            _waiter?.TrySetResult(true);
        }

        protected void CommandFailed(CommandBase command, string errorMessage)
        {
            _currentRequest = null;
            _requestFinished?.Invoke(ResultCode.CommandFailed, errorMessage);
            _waiter?.TrySetResult(true);
        }

        private void ProcessExited(object sender, EventArgs e)
        {
            Dispose();
        }

        private async void Run()
        {
            while (_serviceThread != null)
            {
                try
                {
                    // The server name "." means the local machine.
                    _clientStream = new NamedPipeClientStream(".", _pipeName,
                        PipeDirection.InOut, PipeOptions.Asynchronous);
                    // Throws TimeoutException when no server accepts within connectionTimeout
                    // milliseconds; the outer catch logs it.
                    _clientStream.Connect(_connectionTimeout);
                    
                    _streamReader = new StreamReader(_clientStream, Encoding.UTF8);
                    _streamWriter = new StreamWriter(_clientStream, Encoding.UTF8);
                    _connectionWaiter?.TrySetResult(true);

                    while (_clientStream.IsConnected)
                    {
                        try
                        {
                            // A null line means end of stream. A Unix pipe keeps reporting
                            // connected, so the loop ends here.
                            var json = await _streamReader.ReadLineAsync();
                            if (json == null) break;

                            if (json != null)
                            {
                                Trace.WriteLine("Received JSON: " + json);
                                var command = _commandFactory.CreateCommand(json);

                                // A reply that arrives while no request is pending is dropped.
                                if (_currentRequest != null)
                                {
                                    // ProcessResponse runs on the synchronization context, so
                                    // Finished handlers and requestFinished run there rather than
                                    // on this pipe thread.
                                    _synchronizationContext.Post(state =>
                                    {
                                        // _currentRequest is read again inside the post because it
                                        // can be cleared between queuing the post and running it.
                                        _currentRequest?.ProcessResponse(command);
                                    }, null);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Trace.WriteLine($"Error in ServiceToolApi named pipe: {ex}");
                        }
                    }
                }
                catch (TimeoutException ex)
                {
                    Trace.WriteLine($"Timeout in ServiceToolApi named pipe: {ex}");
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"Error in ServiceToolApi named pipe: {ex}");
                }
                finally
                {
                    // Connect always sets _connectionWaiter, so a failed or dropped connection
                    // releases Connect and then disconnects, which ends the outer loop.
                    if (_connectionWaiter != null)
                    {
                        _connectionWaiter.TrySetResult(true);
                        Disconnect();
                    }
                }
            }
        }

    }

}
