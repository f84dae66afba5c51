using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace GAPAPI
{
    /// <summary>
    /// Named pipe server that runs on a background thread, accepts one client at a time and hands
    /// each received line to CommandReceived.
    /// </summary>
    public class GAPAPIService : IDisposable
    {
        public const int CurrentApiVersion = 2;
        private readonly CommandFactory _commandFactory = new CommandFactory();
        private Thread _serviceThread;
        private NamedPipeServerStream _serverStream;
        private readonly string _pipeName;
        private volatile bool _isRunning = false;
        private StreamReader _streamReader;
        private StreamWriter _streamWriter;
        private readonly object _replyLock = new object();

        public event Action<GAPAPIService, CommandBase> CommandReceived;
        public event Action<GAPAPIService> Connected;
        public event Action<GAPAPIService> Disposed;

        public GAPAPIService()
        {
            // The pipe name carries this process id, so a client that knows the id can find the
            // pipe.
            _pipeName = $"GAPAPI-{Process.GetCurrentProcess().Id}";
        }

        public void Dispose()
        {
            _isRunning = false;
            DisconnectAndDisposeStreams();
            // Waits at most 5 seconds for the service thread; after that it is abandoned, which
            // does not block exit since it is a background thread.
            _serviceThread?.Join(5000);
            _serviceThread = null;
        }

        public void Start()
        {
            _isRunning = true;
            _serviceThread = new Thread(Run) { Name = "NamedPipeService Run", IsBackground = true };
            _serviceThread?.Start();
        }

        public void Reply(CommandBase command)
        {
            // Replies are dropped silently when no client is connected.
            if (_serverStream != null && _serverStream.IsConnected)
            {
                try
                {
                    // Handlers reply from pool threads, so one reply is written at a time.
                    lock (_replyLock)
                        command.Send(_streamWriter);
                }
                catch (Exception)
                {
                    // Just Eat it... 
                }
            }
        }

        /// <summary>
        /// Returns to the thread at its first await, so the loop continues on pool threads rather
        /// than the named thread.
        /// </summary>
        private async void Run()
        {
            while (_isRunning)
            {
                try
                {
                    // A fresh server stream is created for every client, since a disconnected one
                    // is not reused here.
                    _serverStream = new NamedPipeServerStream(_pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? PipeTransmissionMode.Message : PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                    // A service disposed while the stream was made stops here; the finally disposes it.
                    if (!_isRunning)
                        break;
                    await _serverStream.WaitForConnectionAsync();
                    _streamReader = new StreamReader(_serverStream, Encoding.UTF8);
                    _streamWriter = new StreamWriter(_serverStream, Encoding.UTF8);
                    Connected?.Invoke(this);
                    
                    while (_serverStream != null && _serverStream.IsConnected)
                    {
                        // Each command is one line of JSON.
                        string commandJson = await _streamReader.ReadLineAsync();
                        if (commandJson == null)
                        {
                            // The client connection was lost. A Unix pipe keeps reporting connected, so the
                            // loop ends here, and we'll start new and listen for new client connection.
                            break;
                        }
                        var command = _commandFactory.CreateCommand(commandJson);
                        // Handlers run on the thread pool so a slow handler does not hold up
                        // reading the next command; commands may therefore be handled out of
                        // order.
                        ThreadPool.QueueUserWorkItem(state =>
                        {
                            CommandReceived?.Invoke(this, command);
                        });
                    }
                }
                catch (Exception)
                {
                    // To keep the service running..
                    continue;
                }
                finally
                {
                    DisconnectAndDisposeStreams();
                    // Raised after every client session ends, not only when the service itself is
                    // disposed.
                    Disposed?.Invoke(this);
                }
            }
        }

        private void DisconnectAndDisposeStreams()
        {
            try
            {
                // Disconnect throws if no client is connected, so it is called only on a connected
                // stream, and the stream is always disposed.
                if (_serverStream != null && _serverStream.IsConnected)
                    _serverStream.Disconnect();
                _serverStream?.Dispose();
                _serverStream = null;
                _streamReader?.Dispose();
                _streamReader = null;
                _streamWriter?.Flush();
                _streamWriter?.Dispose();
                _streamWriter = null;
            }
            catch
            {
                // just eat it...
            }
        }
    }
}
