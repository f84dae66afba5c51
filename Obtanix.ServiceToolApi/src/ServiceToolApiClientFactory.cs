/*
 * Produces a ready ServiceToolApiClient, either by attaching to a service tool process that is
 * already running or by starting a new one from a fixed path. Both paths create a client for the
 * process, run Initialize to check the API version, and then check or make the tool's TCP/IP
 * connection to the given address. A client that fails a check is disposed. Any exception is
 * rethrown as a plain Exception whose message names the application and carries the inner message.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Obtanix.ServiceToolApi.Commands;

namespace Obtanix.ServiceToolApi
{
    public class ServiceToolApiClientFactory
    {
        private readonly string _serverApplicationName;
        private readonly string _serverProcessName;
        private readonly string _serverApplicationPath;

        public ServiceToolApiClientFactory(string serverApplicationName, string serverProcessName, string serverApplicationPath)
        {
            _serverApplicationName = serverApplicationName;
            _serverProcessName = serverProcessName;
            _serverApplicationPath = serverApplicationPath;
        }

        public async Task<ServiceToolApiClient> CreateClientExistingAsync(string ipAddress, int connectionTimeout,
            SynchronizationContext synchronizationContext, Action<ResultCode, string> requestFinished)
        {
            try
            {
                ServiceToolApiClient client = null;

                // Each process with the given name is tried in turn. The first one whose tool
                // accepts the API version and reports a connection to ipAddress is returned; if
                // none qualifies, the method returns null.
                var processes = new List<Process>(Process.GetProcessesByName(_serverProcessName));

                foreach (var process in processes)
                {
                    client = ServiceToolApiClient.Create(process, _serverApplicationName, process.Id, connectionTimeout, 
                        synchronizationContext, requestFinished);

                    if (client != null)
                    {
                        if (await client.InitializeAsync())
                        {
                            if (await client.IsConnectedToTcpIP(ipAddress))
                            {
                                return client;
                            }
                        }
                        // The tool serves one client at a time, so a rejected one is let go.
                        client.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message text of the original exception is carried into the new one.
                throw new Exception("There was a problem launching the " + _serverApplicationName + ":\n\n" + ex.Message);
            }

            return null;
        }

        public async Task<ServiceToolApiClient> CreateClientNewAsync(string ipAddress, int processStartTimeout, int connectionTimeout,
            SynchronizationContext synchronizationContext, Action<ResultCode, string> requestFinished, 
            string userName = null, string password = null, string fingerprint = null, string sidFilePath = null)
        {
            try
            {
                if (!File.Exists(_serverApplicationPath))
                {
                    throw new Exception("Please install " + _serverApplicationName + ".");
                }

                Process process = Process.Start(_serverApplicationPath);

                // WaitForInputIdle is called only on Windows; on other systems both this wait and
                // the window-title poll below are skipped.
                if (OperatingSystem.IsWindows() && !process.WaitForInputIdle(processStartTimeout))
                {
                    throw new Exception("Timed out waiting for " + _serverApplicationName + " to start.");
                }

                // processStartTimeout is used again as a fresh deadline for the title poll, so the
                // total wait can reach about twice that value.
                DateTime timeoutTime = DateTime.Now.AddMilliseconds(processStartTimeout);

                // An empty MainWindowTitle counts as not yet started. The title is checked again
                // every 100 ms, after Refresh updates the cached process data.
                while (OperatingSystem.IsWindows() && string.IsNullOrEmpty(process.MainWindowTitle))
                {
                    if (timeoutTime < DateTime.Now)
                    {
                        throw new Exception("Timed out waiting for " + _serverApplicationName + " to start.");
                    }

                    await Task.Delay(100);
                    process.Refresh();
                }

                await Task.Delay(500);
                var client = ServiceToolApiClient.Create(process, _serverApplicationName, process.Id, connectionTimeout,
                    synchronizationContext, requestFinished);

                // Create returns null when no pipe connection was made within connectionTimeout.
                if (client == null)
                {
                    throw new Exception("The version of " + _serverApplicationName + " installed on the machine does not support the requested API");
                }

                if (!await client.InitializeAsync())
                {
                    throw new Exception("The version of " + _serverApplicationName + " installed on the machine does not support the requested API version");
                }

                // A null address returns the initialized client without asking the tool to connect
                // anywhere.
                if (ipAddress == null)
                {
                    return client;
                }
                else
                {
                    if (await client.ConnectToTcpIp(ipAddress, userName, password, fingerprint, sidFilePath))
                    {
                        return client;
                    }
                    // A failed TCP/IP connect disposes the client, and the method then returns
                    // null rather than throwing.
                    client.Dispose();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("There was a problem launching the " + _serverApplicationName + ":\n\n" + ex.Message);
            }

            return null;
        }
    }
}
