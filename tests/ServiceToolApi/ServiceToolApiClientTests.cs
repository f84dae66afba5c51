/*
 * Tests a client factory that either launches an external tool process or attaches to one already
 * running, and then drives connections, container and trend-chart listing, settings commands and
 * closure through the client it returns. Every job's result comes back through the Finished
 * callback, which appends to a locked list. After each awaited call a test reads the newest entry
 * with LastOutcome to check its code and message. Dispose kills every process with the tool's
 * name, so a tool one test leaves running is ended before the next one starts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Obtanix.ServiceToolApi;
using Xunit;

namespace Tests
{
    /// <summary>
    /// ServiceToolApiClientFactory starts the service tool stand-in from the test output folder and
    /// each job runs through the client it returns. The stand-in opens no address.
    /// </summary>
    public class ServiceToolApiClientTests : IDisposable
    {
        /// <summary>
        /// The same name is used to launch the executable, to find running tools and to kill them.
        /// </summary>
        private const string ProcessName = "ServiceTool";
        private readonly ServiceToolApiClientFactory _factory =
            new ServiceToolApiClientFactory("Service Tool", ProcessName, Path.Combine(AppContext.BaseDirectory, ProcessName));
        /// <summary>
        /// The list is locked because the client calls Finished, not the test, so it may do so from
        /// another thread.
        /// </summary>
        private readonly List<(ResultCode Code, string Message)> _outcomes = new List<(ResultCode, string)>();

        public void Dispose()
        {
            // WaitForExit makes sure each tool is gone before Dispose returns, so a following
            // attach cannot find a tool that is still exiting.
            foreach (var tool in Process.GetProcessesByName(ProcessName))
            {
                tool.Kill();
                tool.WaitForExit();
            }
        }

        private void Finished(ResultCode code, string message)
        {
            lock (_outcomes)
            {
                _outcomes.Add((code, message));
            }
        }

        /// <summary>
        /// The index ^1 is the last entry, and it throws if no outcome has been recorded yet.
        /// </summary>
        private (ResultCode Code, string Message) LastOutcome()
        {
            lock (_outcomes)
            {
                return _outcomes[^1];
            }
        }

        private Task<ServiceToolApiClient> StartAsync(string ipAddress)
        {
            // Each client gets its own new SynchronizationContext, which
            // RaisesClosedWhenTheToolExits also installs on its own thread.
            return _factory.CreateClientNewAsync(ipAddress, 5000, 3000, new SynchronizationContext(), Finished);
        }

        private Task<ServiceToolApiClient> AttachAsync(string ipAddress)
        {
            return _factory.CreateClientExistingAsync(ipAddress, 3000, new SynchronizationContext(), Finished);
        }

        [Fact]
        public async Task AttachesOnlyToAToolConnectedToTheAddress()
        {
            // Ends any tool left from earlier work, so the first attach finds nothing and returns
            // null.
            Dispose();
            Assert.Null(await AttachAsync("127.0.0.1"));

            using (var started = await StartAsync("127.0.0.1"))
            {
                Assert.NotNull(started);
            }

            // The tool serves one client at a time: the one it rejects for 127.0.0.2 is let go,
            // so the next attach is served.
            Assert.Null(await AttachAsync("127.0.0.2"));
            using var attached = await AttachAsync("127.0.0.1");
            Assert.NotNull(attached);
            Assert.True(await attached.InitializeAsync());
        }

        [Fact]
        public async Task ConnectsToAnAddressAndRefusesWhatIsNone()
        {
            using var tool = await StartAsync(null);
            Assert.False(await tool.IsConnectedToTcpIP("127.0.0.3"));

            Assert.True(await tool.ConnectToTcpIp("127.0.0.3", "user", "password"));
            Assert.True(await tool.IsConnectedToTcpIP("127.0.0.3"));

            // Text that is not an IP address returns false and reports CommandFailed through the
            // callback.
            Assert.False(await tool.ConnectToTcpIp("no address"));
            Assert.Equal((ResultCode.CommandFailed, "'no address' is not an IP address."), LastOutcome());
        }

        [Fact]
        public async Task ListsContainersAndTrendChartsThatParametersWereAddedTo()
        {
            using var tool = await StartAsync("127.0.0.1");
            // This creates Watch. Each AddToNewContainerAsync under Watch then gets the next
            // numbered child, first "Watch/Container 1" and then "Watch/Container 2". A null
            // parent lists all three names, while "Watch" lists only its children.
            await tool.AddToContainerAsync(new[] { "Speed", "Load" }, "Watch");
            await tool.AddToNewContainerAsync(new[] { "Alarm" }, "Watch");
            await tool.AddToNewContainerAsync(new[] { "Fault" }, "Watch");
            Assert.Equal(new[] { "Watch", "Watch/Container 1", "Watch/Container 2" }, await tool.GetContainerNamesAsync(null));
            Assert.Equal(new[] { "Watch/Container 1", "Watch/Container 2" }, await tool.GetContainerNamesAsync("Watch"));

            // The chart does not exist yet. The chart made by AddToNewTrendChartAsync under Watch
            // must then be named by its full path, "Watch/Trend Chart 1".
            await tool.AddToTrendChartAsync(new[] { "Speed" }, "Trend Chart 1");
            Assert.Equal((ResultCode.CommandFailed, "Trend chart 'Trend Chart 1' not found."), LastOutcome());
            await tool.AddToNewTrendChartAsync(new[] { "Speed" }, "Watch");
            await tool.AddToTrendChartAsync(new[] { "Load" }, "Watch/Trend Chart 1");
            Assert.Equal(ResultCode.Successful, LastOutcome().Code);
            Assert.Equal(new[] { "Watch/Trend Chart 1" }, await tool.GetTrendChartNamesAsync(null));
        }

        [Fact]
        public async Task SettingsAndShowAreReportedThroughTheCallback()
        {
            using var tool = await StartAsync(null);
            await tool.ReadSettingsAsync();
            // Settings commands fail with "Not connected." until an address is connected.
            Assert.Equal((ResultCode.CommandFailed, "Not connected."), LastOutcome());

            await tool.ConnectToTcpIp("127.0.0.1");
            await tool.ReadSettingsAsync();
            Assert.Equal(ResultCode.Successful, LastOutcome().Code);
            await tool.LoadSettingsAsync();
            Assert.Equal(ResultCode.Successful, LastOutcome().Code);
            await tool.ShowServiceToolAsync();
            Assert.Equal(ResultCode.Successful, LastOutcome().Code);
        }

        /// <summary>A request that the stopped tool never answers fails once the tool has exited.</summary>
        [Fact]
        public async Task RaisesClosedWhenTheToolExits()
        {
            var context = new SynchronizationContext();
            using var tool = await _factory.CreateClientNewAsync("127.0.0.1", 5000, 3000, context, Finished);
            var closed = new TaskCompletionSource<bool>();
            tool.Closed += () => closed.TrySetResult(true);
            // SIGSTOP freezes the tool, so it reads nothing and answers nothing, but it stays
            // alive. Index [0] expects exactly one tool to be running.
            Process.Start("kill", $"-STOP {Process.GetProcessesByName(ProcessName)[0].Id}").WaitForExit();
            // On the client's own context the request is written before the call returns.
            SynchronizationContext.SetSynchronizationContext(context);
            var reading = tool.ReadSettingsAsync();
            SynchronizationContext.SetSynchronizationContext(null);
            // Kills the frozen tool. Closed must then fire, and the pending read must complete
            // within 5 seconds each, because Task.WhenAny returns whichever task finishes first.
            Dispose();
            Assert.Same(closed.Task, await Task.WhenAny(closed.Task, Task.Delay(5000)));
            Assert.Same(reading, await Task.WhenAny(reading, Task.Delay(5000)));
            Assert.Equal((ResultCode.CommandFailed, "Connection to the service tool was closed."), LastOutcome());
        }
    }
}
