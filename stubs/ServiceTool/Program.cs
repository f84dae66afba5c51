// Stand-in for the service tool application, which is not rebuilt here. Its process name is
// ServiceTool and its pipe is "Service Tool-<pid>". It hosts the real ServiceToolApiService and
// answers every command, keeping the state the commands imply: the device addresses it is
// connected to, and its containers and trend charts (paths joined by '/') with their parameter
// names. It opens no address and shows no window; it runs until it is ended.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Obtanix.ServiceToolApi;
using Obtanix.ServiceToolApi.Commands;

namespace ServiceTool
{
    internal static class Program
    {
        /// <summary>The application name that ServiceToolApiClientFactory is given.</summary>
        public const string ApplicationName = "Service Tool";

        private static readonly object _gate = new object();
        private static readonly HashSet<string> _connectedAddresses = new HashSet<string>();
        private static readonly Dictionary<string, List<string>> _containers = new Dictionary<string, List<string>>();
        private static readonly Dictionary<string, List<string>> _trendCharts = new Dictionary<string, List<string>>();

        private static void Main()
        {
            var service = new ServiceToolApiService(ApplicationName, new SynchronizationContext());
            service.CommandReceived += command =>
            {
                lock (_gate)
                {
                    command.Result = ResultCode.Successful;
                    Handle(command);
                }
                service.Reply(command);
            };
            service.Start();
            Thread.Sleep(Timeout.Infinite);
        }

        private static void Handle(CommandBase command)
        {
            switch (command)
            {
                case Initialize initialize:
                    initialize.IsApiVersionSupported = initialize.RequestedApiVersion == ServiceToolApiService.CurrentApiVersion;
                    break;
                case ConnectToTcpIp connect:
                    if (!IPAddress.TryParse(connect.IpAddress, out _))
                        Fail(command, $"'{connect.IpAddress}' is not an IP address.");
                    else if (connect.SidFilePath != null && !File.Exists(connect.SidFilePath))
                        Fail(command, $"SID file '{connect.SidFilePath}' not found.");
                    else
                        _connectedAddresses.Add(connect.IpAddress);
                    break;
                case IsConnectedToTcpIp isConnected:
                    isConnected.IsConnected = _connectedAddresses.Contains(isConnected.IpAddress);
                    break;
                case GetContainerNames containerNames:
                    containerNames.Names = PathsUnder(_containers, containerNames.Parent);
                    break;
                case GetTrendChartNames trendChartNames:
                    trendChartNames.ChartNames = PathsUnder(_trendCharts, trendChartNames.Parent);
                    break;
                case AddToContainer addToContainer when Connected(command):
                    Add(_containers, addToContainer.ContainerName, addToContainer.ParameterNames);
                    break;
                case AddToNewContainer addToNewContainer when Connected(command):
                    Add(_containers, NewPath(_containers, addToNewContainer.Parent, "Container"), addToNewContainer.ParameterNames);
                    break;
                case AddToTrendChart addToTrendChart when Connected(command):
                    if (_trendCharts.ContainsKey(addToTrendChart.TrendChartName))
                        Add(_trendCharts, addToTrendChart.TrendChartName, addToTrendChart.ParameterNames);
                    else
                        Fail(command, $"Trend chart '{addToTrendChart.TrendChartName}' not found.");
                    break;
                case AddToNewTrendChart addToNewTrendChart when Connected(command):
                    Add(_trendCharts, NewPath(_trendCharts, addToNewTrendChart.Parent, "Trend Chart"), addToNewTrendChart.ParameterNames);
                    break;
                case ReadSettings _:
                case LoadSettings _:
                    Connected(command);
                    break;
            }
        }

        /// <summary>Parameters, containers and settings need a device; without one the command fails.</summary>
        private static bool Connected(CommandBase command)
        {
            if (_connectedAddresses.Count > 0)
            {
                return true;
            }
            Fail(command, "Not connected.");
            return false;
        }

        private static void Fail(CommandBase command, string message)
        {
            command.Result = ResultCode.CommandFailed;
            command.ErrorMessage = message;
        }

        private static void Add(Dictionary<string, List<string>> items, string path, string[] parameterNames)
        {
            if (!items.TryGetValue(path, out var names))
            {
                items[path] = names = new List<string>();
            }
            names.AddRange((parameterNames ?? new string[0]).Except(names));
        }

        /// <summary>The first free "Container N" or "Trend Chart N" under the parent.</summary>
        private static string NewPath(Dictionary<string, List<string>> items, string parent, string kind)
        {
            var prefix = string.IsNullOrEmpty(parent) ? "" : parent + "/";
            var number = 1;
            while (items.ContainsKey($"{prefix}{kind} {number}"))
            {
                number++;
            }
            return $"{prefix}{kind} {number}";
        }

        /// <summary>Every path below the parent, or all of them when there is none.</summary>
        private static string[] PathsUnder(Dictionary<string, List<string>> items, string parent)
        {
            return items.Keys.Where(path => string.IsNullOrEmpty(parent) || path.StartsWith(parent + "/")).OrderBy(path => path).ToArray();
        }
    }
}
