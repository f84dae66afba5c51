using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using GAPAPI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    public class CommandFactoryTests
    {
        /// <summary>
        /// Every public command of the client goes through the real service over the pipe. A reply
        /// whose mapped type differs from the sent one never completes the call, and an argument
        /// that the mapped type lacks is missing from what the service received.
        /// </summary>
        [Fact]
        public async Task EveryClientCommandArrivesWithItsArgumentsAndIsAnswered()
        {
            // Under pwsh there is no synchronization context; the client then answers inline.
            SynchronizationContext.SetSynchronizationContext(null);
            using var service = new GAPAPIService();
            CommandBase received = null;
            service.CommandReceived += (s, command) =>
            {
                received = command;
                s.Reply(command);
            };
            service.Start();
            var process = Process.GetCurrentProcess();
            var client = GAPAPIClient.Create(process, process.Id, 2000, null);
            Assert.NotNull(client);
            var methods = typeof(GAPAPIClient).GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                .Where(m => m.Name.EndsWith("Async") && !m.IsGenericMethodDefinition).ToArray();
            Assert.True(methods.Length > 250);

            foreach (var method in methods)
            {
                var parameters = method.GetParameters();
                var arguments = parameters.Select((p, i) => ArgumentFor(p.ParameterType, i)).ToArray();
                received = null;
                var call = (Task)method.Invoke(client, arguments);
                Assert.True(await Task.WhenAny(call, Task.Delay(5000)) == call, $"{method.Name} was never answered");
                await call;

                var sent = JObject.FromObject(received);
                for (int i = 0; i < parameters.Length; i++)
                {
                    var expected = JToken.FromObject(arguments[i]);
                    var property = sent.Property(parameters[i].Name, StringComparison.OrdinalIgnoreCase)
                        ?? sent.Properties().FirstOrDefault(p => JToken.DeepEquals(p.Value, expected));
                    Assert.True(property != null && JToken.DeepEquals(property.Value, expected), $"{method.Name} lost {parameters[i].Name}");
                }
            }
            client.Dispose();
        }

        /// <summary>
        /// A call that no answer can reach fails: the tool goes away before answering, the send
        /// itself fails on the client's context, or attaching cannot initialize. A client without a
        /// context answers on any thread.
        /// </summary>
        [Fact]
        public async Task CallsThatCannotBeAnsweredFail()
        {
            SynchronizationContext.SetSynchronizationContext(null);
            var process = Process.GetCurrentProcess();
            GAPAPIService Start(bool answers)
            {
                var service = new GAPAPIService();
                service.CommandReceived += (s, command) =>
                {
                    if (answers)
                        s.Reply(command);
                    else
                        s.Dispose();
                };
                service.Start();
                return service;
            }
            async Task<Exception> Failure(Task call)
            {
                Assert.True(await Task.WhenAny(call, Task.Delay(5000)) == call, "the call never ended");
                return await Record.ExceptionAsync(() => call);
            }

            using (Start(false))
            {
                using var client = GAPAPIClient.Create(process, process.Id, 2000, null);
                Assert.IsType<IOException>(await Failure(client.PingAsync()));
            }
            using (Start(false))
            {
                Assert.NotNull(await Failure(new GAPAPIClientFactory().CreateClientExistingAsync(process, 2000)));
            }
            using (Start(true))
            {
                var context = new FoundationTests.RecordingContext();
                var client = GAPAPIClient.Create(process, process.Id, 2000, context);
                client.Dispose();
                var call = client.PingAsync();
                SynchronizationContext.SetSynchronizationContext(context);
                try
                {
                    context.RunPosted();
                }
                finally
                {
                    SynchronizationContext.SetSynchronizationContext(null);
                }
                Assert.NotNull(await Failure(call));
            }
            using (Start(true))
            {
                SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
                using var contextFree = GAPAPIClient.Create(process, process.Id, 2000, null);
                Assert.Null(await Failure(contextFree.PingAsync()));
            }
        }

        /// <summary>
        /// Replies written at once from pool threads each arrive as one whole line, and a disposed
        /// service leaves no pipe behind, even when no client ever came.
        /// </summary>
        [Fact]
        public void ServiceRepliesLineByLineAndClosesItsPipe()
        {
            SynchronizationContext.SetSynchronizationContext(null);
            var process = Process.GetCurrentProcess();
            const int count = 16;
            ThreadPool.GetMinThreads(out var workers, out var ports);
            ThreadPool.SetMinThreads(count + 8, ports);
            using (var service = new GAPAPIService())
            {
                // Every handler replies once all commands have come, so the replies are written at once.
                var arrived = new CountdownEvent(count);
                service.CommandReceived += (s, command) =>
                {
                    arrived.Signal();
                    arrived.Wait(5000);
                    s.Reply(command);
                };
                service.Start();
                using var pipe = new System.IO.Pipes.NamedPipeClientStream(".", $"GAPAPI-{process.Id}", System.IO.Pipes.PipeDirection.InOut);
                pipe.Connect(2000);
                // Replies are read on a thread of their own, so no pool thread is needed to drain them.
                var lines = new System.Collections.Concurrent.BlockingCollection<string>();
                var reader = new StreamReader(pipe);
                new Thread(() =>
                {
                    try
                    {
                        for (var line = reader.ReadLine(); line != null; line = reader.ReadLine())
                            lines.Add(line);
                    }
                    catch (Exception e) when (e is IOException || e is ObjectDisposedException)
                    {
                        // The pipe closed at the end of the test.
                    }
                }) { IsBackground = true }.Start();
                var module = new string('m', 50000);
                var writer = new StreamWriter(pipe);
                for (int i = 0; i < count; i++)
                    writer.WriteLine(JsonConvert.SerializeObject(new ExecuteModuleCommand<Result>(CommandBase.CommandId.DeleteModule, module, null), Formatting.None));
                writer.Flush();
                var factory = new CommandFactory();
                for (int i = 0; i < count; i++)
                {
                    Assert.True(lines.TryTake(out var line, 5000), $"reply {i} never came");
                    Assert.Equal(module, Assert.IsType<ExecuteModuleCommand<Result>>(factory.CreateCommand(line)).ModuleName);
                }
            }
            ThreadPool.SetMinThreads(workers, ports);

            var unattended = new GAPAPIService();
            unattended.Start();
            // Disposed while it waits for a client.
            Thread.Sleep(200);
            unattended.Dispose();
            Assert.Null(GAPAPIClient.Create(process, process.Id, 500, null));
        }

        private static object ArgumentFor(Type type, int index)
        {
            if (type == typeof(string)) return $"value{index}";
            if (type == typeof(int)) return index + 1;
            if (type == typeof(float)) return index + 0.5f;
            if (type == typeof(bool)) return true;
            if (type == typeof(string[])) return new[] { $"value{index}", "other" };
            if (type == typeof(int[])) return new[] { index + 1, 7 };
            if (type == typeof(RedundantCPULabel)) return RedundantCPULabel.Right;
            if (type == typeof(ModuleExportSpec)) return new ModuleExportSpec { ModuleName = $"module{index}" };
            if (type == typeof(ModuleExportSpec[])) return new[] { new ModuleExportSpec { ModuleName = $"module{index}" } };
            throw new NotSupportedException(type.Name);
        }

        /// <summary>
        /// A request and its typed reply each travel as one JSON line, are rebuilt by the factory
        /// as the mapped type, and the reply's value is copied into the waiting request.
        /// </summary>
        [Fact]
        public void TypedReplySurvivesTheOneLineJsonRoundTrip()
        {
            var factory = new CommandFactory();
            var request = new ExportProject("out", new[] { new ModuleExportSpec { ModuleName = "M1" } }, null);
            var requestJson = JsonConvert.SerializeObject(request, Formatting.None);

            var atService = Assert.IsType<ExportProject>(factory.CreateCommand(requestJson));
            Assert.Equal("M1", atService.ExportSpecs.Single().ModuleName);
            atService.Result = new ResultArrayResult
            {
                Result = new Result { ResultCode = ResultCode.Failure, Details = "one module failed" },
                Value = new[] { new Result(), new Result { ResultCode = ResultCode.Failure, Details = "M2" } }
            };
            var replyJson = JsonConvert.SerializeObject(atService, Formatting.None);
            Assert.DoesNotContain("\n", replyJson);

            request.ProcessResponse(factory.CreateCommand(replyJson));
            Assert.Equal(ResultCode.Failure, request.Result.Result.ResultCode);
            Assert.Equal("M2", request.Result.Value[1].Details);

            var properties = new GetModuleData<ModulePropertiesResult>(CommandBase.CommandId.GetModuleProperties, "M1", null);
            properties.Result = new ModulePropertiesResult { Result = new Result(), Value = new() { ["Title"] = "T" } };
            var rebuilt = Assert.IsType<GetModuleData<ModulePropertiesResult>>(factory.CreateCommand(JsonConvert.SerializeObject(properties)));
            Assert.Equal(CommandBase.CommandId.GetModuleProperties, rebuilt.CommandIdentifier);
            Assert.Equal("T", rebuilt.Result.Value["Title"]);
        }
    }
}
