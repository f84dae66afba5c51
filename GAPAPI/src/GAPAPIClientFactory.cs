/*
 * Creates and initializes GAPAPIClient connections to the GAP4 application, either by attaching to
 * a given process, by searching running GAP4 processes for one that has a given project open, or
 * by launching GAP4 with a project file. Each path calls GAPAPIClient.Create on a process and then
 * InitializeAsync before handing the client out. The only shared state is the executable path
 * fixed at construction, which only the launch path uses. On any failure the half-built client is
 * disposed, and the error is rethrown as a plain Exception carrying the inner message.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace GAPAPI
{
    public class GAPAPIClientFactory
    {
        /// <summary>
        /// Process.GetProcessesByName matches this name without the ".exe" extension.
        /// </summary>
        private const string GapProcessName = "GAP4";
        private readonly string _serverApplicationPath;

        /// <summary>
        /// A null or empty argument selects the default install location under the expanded 32-bit
        /// Program Files folder.
        /// </summary>
        public GAPAPIClientFactory(string serverApplicationPath = null)
        {
            if (!string.IsNullOrEmpty(serverApplicationPath))
            {
                _serverApplicationPath = serverApplicationPath;
                return;
            }

            _serverApplicationPath = $"{Environment.ExpandEnvironmentVariables("%ProgramFiles(x86)%")}\\Obtanix\\GAP4\\GAP4.exe";
        }

        /// <summary>
        /// A failure disposes the client and throws, as the other two do.
        /// </summary>
        public async Task<GAPAPIClient> CreateClientExistingAsync(Process existingProcess, int connectionTimeout, SynchronizationContext synchronizationContext = null)
        {
            GAPAPIClient client = null;

            try
            {
                client = GAPAPIClient.Create(existingProcess, existingProcess.Id, connectionTimeout, synchronizationContext);
                await client.InitializeAsync();
            }
            catch (Exception ex)
            {
                client?.Dispose();
                throw new Exception($"There was a problem launching GAP:\n\n{ex.Message}");
            }

            return client;
        }

        public async Task<GAPAPIClient> CreateClientExistingAsync(string projectFileName, int connectionTimeout, SynchronizationContext synchronizationContext = null)
        {
            GAPAPIClient client = null;
            try
            {
                // The list is empty when no GAP4 is running, so the loop is skipped and the method
                // returns null.
                List<Process> processes = new List<Process>(Process.GetProcessesByName(GapProcessName));

                foreach (Process p in processes)
                {
                    client = GAPAPIClient.Create(p, p.Id, connectionTimeout, synchronizationContext);
                    if (client == null)
                    {
                        continue;
                    }
                    // A GAP4 that already serves a client accepts a Unix pipe connection but never
                    // answers, so it is skipped after the connection timeout.
                    var initializeTask = client.InitializeAsync();
                    // Task.WhenAny returns whichever task finishes first, so a GAP4 that never
                    // answers costs at most connectionTimeout milliseconds before the next process
                    // is tried.
                    if (await Task.WhenAny(initializeTask, Task.Delay(connectionTimeout)) != initializeTask)
                    {
                        client.Dispose();
                        continue;
                    }
                    var initializeResult = await initializeTask;
                    if (initializeResult.ResultCode != ResultCode.Success)
                    {
                        client.Dispose();
                        continue;
                    }
                    var existingClientProjectFileNameResult = await client.GetProjectFileNameAsync();
                    // The comparison ignores case, so "C:\\A.gap" matches "c:\\a.gap".
                    if (existingClientProjectFileNameResult.Value.Equals(projectFileName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return client;
                    }
                    else
                    {
                        client.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                client?.Dispose();
                throw new Exception($"There was a problem launching GAP:\n\n{ex.Message}");
            }

            // Reached when no running GAP4 has the requested project open, which callers can take
            // as the cue to launch a new one.
            return null;
        }

        public async Task<GAPAPIClient> CreateClientNewAsync(string fileName, int processStartTimeout, int connectionTimeout, SynchronizationContext synchronizationContext = null)
        {
            GAPAPIClient client = null;
            try
            {
                // These checks run inside the try, so their messages also reach the caller
                // prefixed by the catch below.
                if (!File.Exists(_serverApplicationPath))
                {
                    throw new Exception("Please install GAP.");
                }

                if (string.IsNullOrWhiteSpace(fileName))
                {
                    throw new Exception("GAP file name not provided.");
                }

                if (!File.Exists(fileName))
                {
                    throw new Exception($"GAP file '{fileName}' not found.");
                }

                var process = new Process();
                process.StartInfo.FileName = _serverApplicationPath;
                // The quotes keep a path that contains spaces as a single argument.
                process.StartInfo.Arguments = $"\"{fileName}\"";

                if (Environment.OSVersion.Version.Major >= 6)
                {
                    process.StartInfo.UseShellExecute = true; // Force this for Vista and above in order to prevent UAC virtualization
                }

                if (!process.Start())
                {
                    throw new Exception($"GAP Process start failed '{process.StartInfo.FileName} {process.StartInfo.Arguments}'.");
                }

                // Wait a max of ProcessStartTimeout milliseconds for GAP to be idle in order to prevent
                // race conditions where our exe finds GAP before it's finished loading.
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) && !process.WaitForInputIdle(processStartTimeout))
                {
                    throw new Exception("Timed out waiting for GAP to start.");
                }

                // The deadline is set only after the idle wait, so the two waits together can take
                // up to twice processStartTimeout. For example, 5000 ms allows up to 10000 ms.
                var timeoutTime = DateTime.Now.AddMilliseconds(processStartTimeout);
                while (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) && string.IsNullOrEmpty(process.MainWindowTitle))
                {
                    if (timeoutTime < DateTime.Now)
                    {
                        throw new Exception("Timed out waiting for GAP to start.");
                    }

                    await Task.Delay(100);
                    // Refresh is needed because Process caches MainWindowTitle, so without it the
                    // loop would keep reading the stale empty title.
                    process.Refresh();
                }

                client = GAPAPIClient.Create(process, process.Id, connectionTimeout, synchronizationContext);
                if (client == null)
                {
                    // A null from Create is reported as an unsupported API, the same outcome that
                    // makes the search loop above skip a process.
                    throw new Exception("The version of GAP installed on the machine does not support the requested API");
                }
                var initializeResult = await client.InitializeAsync();
                if (initializeResult.ResultCode != ResultCode.Success)
                {
                    throw new Exception("The version of GAP installed on the machine does not support the requested API version");
                }

                // wait for it to load the project
                var isLoadingProjectResult = await client.GetIsLoadingProjectAsync();
                // The loop re-queries until the client reports that loading has finished, so the
                // caller receives a client with the project already open.
                while (isLoadingProjectResult.Value)
                {
                    isLoadingProjectResult = await client.GetIsLoadingProjectAsync();
                }

                return client;
            }
            catch (Exception ex)
            {
                client?.Dispose();
                // Only the inner message is kept, so callers cannot tell which step failed by the
                // exception type.
                throw new Exception($"There was a problem launching GAP:\n\n{ex.Message}");
            }
        }
    }
}
