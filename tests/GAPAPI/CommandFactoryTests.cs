using System;
using System.Diagnostics;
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
