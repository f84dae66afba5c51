/*
 * Server side of the pipe. A background thread creates a named pipe named after the application
 * and this process's id, waits for a client and reads JSON lines. Each line becomes a command that
 * is posted to the synchronization context and raised through CommandReceived. Handlers answer by
 * calling Reply, which writes on the same connection under a lock. When the client leaves or an
 * error occurs, the streams are disposed and the loop creates a fresh pipe for the next client,
 * until Dispose sets _isDisposed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using Obtanix.ServiceToolApi.Commands;

namespace Obtanix.ServiceToolApi
{
    public class ServiceToolApiService : IDisposable
    {
        public event Action<CommandBase> CommandReceived;
        private Thread _serviceThread;
        private NamedPipeServerStream _serverStream;
        private readonly SynchronizationContext _synchronizationContext;
        /// <summary>
        /// The version that clients send in their Initialize command.
        /// </summary>
        public const int CurrentApiVersion = 1;
        private readonly CommandFactory _commandFactory = new CommandFactory();
        private readonly string _pipeName;
        private readonly object _replyLock = new object();
        private StreamReader _streamReader;
        private StreamWriter _streamWriter;
        /// <summary>
        /// Volatile because Dispose sets it on one thread while Run polls it on another.
        /// </summary>
        private volatile bool _isDisposed = false;

        public ServiceToolApiService(string serviceToolApplicationName, SynchronizationContext synchronizationContext)
        {
            _pipeName = $"{serviceToolApplicationName}-{Process.GetCurrentProcess().Id}";
            _synchronizationContext = synchronizationContext;
        }

        /// <summary>
        /// Disposing the stream can make a pending WaitForConnectionAsync or ReadLineAsync throw.
        /// Run catches that and then leaves its loop because _isDisposed is already set.
        /// </summary>
        public void Dispose()
        {
            _isDisposed = true;
            _serviceThread = null;
            DisconnectAndDisposeStreams();
        }

        public void Start()
        {
            _serviceThread = new Thread(Run) { Name = "NamedPipeService Run", IsBackground = true };
            _serviceThread.Start();
        }

        public void Reply(CommandBase command)
        {
            // The send is under the lock too, so replies from two threads do not interleave.
            lock (_replyLock)
            {
                // With no connected client, the reply is dropped without any error.
                if ((_serverStream == null) || !_serverStream.IsConnected)
                {
                    return;
                }
                try
                {
                    // Send catches its own errors and reports them through the command's Failed
                    // handler, so this catch covers only what escapes Send.
                    command.Send(_streamWriter);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"Error in ServiceToolApi named pipe: {ex}");                
                }
            }
        }

        private async void Run()
        {
            while (!_isDisposed)
            {
                try
                {
                    // Message mode and asynchronous options apply to this end only; the client
                    // opens its end in byte mode. Unix pipes have no message mode.
                    _serverStream = new NamedPipeServerStream(
                        _pipeName,
                        PipeDirection.InOut,
                        NamedPipeServerStream.MaxAllowedServerInstances,
                        OperatingSystem.IsWindows() ? PipeTransmissionMode.Message : PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                    // A service disposed while the stream was made stops here; the finally disposes it.
                    if (_isDisposed)
                        break;

                    await _serverStream.WaitForConnectionAsync();

                    
                    _streamReader = new StreamReader(_serverStream, Encoding.UTF8);
                    _streamWriter = new StreamWriter(_serverStream, Encoding.UTF8);
                    
                    // _serverStream is checked again because Dispose on another thread can set it
                    // to null.
                    while (!_isDisposed && (_serverStream != null) && _serverStream.IsConnected)
                    {
                        string json = await _streamReader.ReadLineAsync();
                        // The client has gone; a Unix pipe keeps reporting connected.
                        if (json == null) break;

                        if (json != null)
                        {
                            var command = _commandFactory.CreateCommand(json);

                            // Commands are raised on the synchronization context's thread while
                            // this thread goes on reading.
                            _synchronizationContext.Post(state =>
                            {
                                CommandReceived?.Invoke(command);
                            }, null);
                        }
                    }
                }
                catch (ObjectDisposedException)
                {
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"Error in ServiceToolApi named pipe: {ex}");
                }
                finally
                {
                    // Runs after each client, so the next pass builds a new server stream for the
                    // next connection.
                    DisconnectAndDisposeStreams();
                }
            }
        }

        private void DisconnectAndDisposeStreams()
        {
            try
            {
                if (_serverStream != null)
                {
                    if (_serverStream.IsConnected)
                    {
                        _serverStream.Disconnect();
                    }

                    _serverStream.Dispose();
                }

                _streamReader?.Dispose();
                _streamWriter?.Dispose();
            }
            catch
            {
            }
            finally
            {
                // The fields are cleared even when disposal threw, so Reply's null check sees no
                // stream afterwards.
                _serverStream = null;
                _streamReader = null;
                _streamWriter = null;
            }
        }
    }
}
