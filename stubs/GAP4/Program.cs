// Stand-in for the GAP4 editor, which is not rebuilt here. It hosts the real GAPAPIService on the
// pipe of its own process and answers every command: Initialize checks the API version; the
// project or template file is its argument, and SaveProjectAs and OpenProject change it; a Set
// command stores its value and the matching Get command reads it back, keyed by the command's
// scope and address; the module commands change its list of module names; Close replies and ends
// the process a moment later; every other command answers Success with default values. It opens
// no files and models no sheets, blocks or links. Start it through the GAP4.exe launcher beside it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using GAPAPI;
using Newtonsoft.Json.Linq;

namespace GAP4
{
    internal static class Program
    {
        /// <summary>The command properties that say which project, module, sheet, block, field or block type a command is about.</summary>
        private static readonly string[] AddressProperties = { "ModuleName", "SheetNumber", "BlockName", "FieldName", "FullFieldName", "BlockType", "RepeatGroupName", "FieldDefName" };

        private static readonly object _gate = new object();
        private static readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        private static readonly List<string> _moduleNames = new List<string>();
        private static readonly ManualResetEventSlim _closed = new ManualResetEventSlim();
        private static string _projectFileName;

        private static void Main(string[] args)
        {
            _projectFileName = Path.GetFullPath(args[0]);
            using (var service = new GAPAPIService())
            {
                // Commands arrive on pool threads, so they are handled one at a time.
                service.CommandReceived += (s, command) =>
                {
                    lock (_gate)
                    {
                        Handle(command);
                        s.Reply(command);
                    }
                    if (command.CommandIdentifier == CommandBase.CommandId.Close)
                    {
                        _closed.Set();
                    }
                };
                service.Start();
                _closed.Wait();
                // The editor closes its windows before it ends, so the client has left its write of
                // Close before the pipe goes.
                Thread.Sleep(250);
            }
        }

        private static void Handle(CommandBase command)
        {
            object value = null;
            string failure = null;
            try
            {
                switch (command.CommandIdentifier)
                {
                    case CommandBase.CommandId.Initialize:
                        var initialize = (Initialize)command;
                        initialize.IsApiVersionSupported = initialize.RequestedApiVersion <= GAPAPIService.CurrentApiVersion;
                        failure = initialize.IsApiVersionSupported ? null : $"API version {initialize.RequestedApiVersion} is not supported";
                        break;
                    case CommandBase.CommandId.OpenProject:
                    case CommandBase.CommandId.SaveProjectAs:
                        _projectFileName = Path.GetFullPath(Property<string>(command, "FileName"));
                        break;
                    case CommandBase.CommandId.GetProjectFileName:
                        value = _projectFileName;
                        break;
                    case CommandBase.CommandId.GetModuleNames:
                        value = _moduleNames.ToArray();
                        break;
                    case CommandBase.CommandId.AppendNewModule:
                        value = Property<string>(command, "ModuleName");
                        failure = AddModule((string)value, _moduleNames.Count);
                        break;
                    case CommandBase.CommandId.InsertNewModule:
                        value = Property<string>(command, "NewModuleName");
                        failure = AddModule((string)value, Math.Min(Math.Max(Property<int>(command, "RootItemNumber"), 0), _moduleNames.Count));
                        break;
                    case CommandBase.CommandId.InsertNewModuleBefore:
                    case CommandBase.CommandId.InsertNewModuleAfter:
                        value = Property<string>(command, "NewModuleName");
                        var anchor = _moduleNames.IndexOf(Property<string>(command, "ModuleName"));
                        var after = command.CommandIdentifier == CommandBase.CommandId.InsertNewModuleAfter ? 1 : 0;
                        failure = anchor < 0 ? NotFound(Property<string>(command, "ModuleName")) : AddModule((string)value, anchor + after);
                        break;
                    case CommandBase.CommandId.SplitModule:
                        var split = _moduleNames.IndexOf(Property<string>(command, "ModuleName"));
                        failure = split < 0 ? NotFound(Property<string>(command, "ModuleName")) : AddModule(Property<string>(command, "SplitModuleName"), split + 1);
                        break;
                    case CommandBase.CommandId.DeleteModule:
                        failure = RemoveModule(Property<string>(command, "ModuleName"));
                        break;
                    case CommandBase.CommandId.MergeModule:
                        failure = _moduleNames.Contains(Property<string>(command, "DestinationModuleName"))
                            ? RemoveModule(Property<string>(command, "SourceModuleName"))
                            : NotFound(Property<string>(command, "DestinationModuleName"));
                        break;
                    case CommandBase.CommandId.RenameModule:
                        var renamed = _moduleNames.IndexOf(Property<string>(command, "ModuleName"));
                        value = Property<string>(command, "NewName");
                        failure = renamed < 0 ? NotFound(Property<string>(command, "ModuleName"))
                            : _moduleNames.Contains((string)value) ? $"Module '{value}' already exists" : null;
                        if (failure == null)
                        {
                            _moduleNames[renamed] = (string)value;
                        }
                        break;
                    default:
                        // A Set command carries its value as Data; any other command reads the
                        // value stored under its own key, or gets the default.
                        var data = command.GetType().GetProperty("Data");
                        if (data != null)
                        {
                            _values[Key(command)] = data.GetValue(command);
                        }
                        else
                        {
                            _values.TryGetValue(Key(command), out value);
                        }
                        break;
                }
                SetResult(command, failure, value);
            }
            catch (Exception e)
            {
                SetResult(command, e.Message, null);
            }
        }

        /// <summary>
        /// The value's name with the verb taken off, so that SetX, GetX, IsX and HasX meet, and
        /// ShowX meets IsXShown; then the address the command names.
        /// </summary>
        private static string Key(CommandBase command)
        {
            var name = Regex.Replace(command.CommandIdentifier.ToString(), "^(Set|Get|Is|Has)", "");
            if (name.StartsWith("Show"))
            {
                name = name.Substring("Show".Length) + "Shown";
            }
            var address = AddressProperties.Select(p => command.GetType().GetProperty(p)?.GetValue(command)).Where(v => v != null);
            return string.Join("|", address.Prepend(name));
        }

        private static T Property<T>(CommandBase command, string name)
        {
            return (T)command.GetType().GetProperty(name).GetValue(command);
        }

        private static string AddModule(string moduleName, int index)
        {
            if (_moduleNames.Contains(moduleName))
            {
                return $"Module '{moduleName}' already exists";
            }
            _moduleNames.Insert(index, moduleName);
            return null;
        }

        private static string RemoveModule(string moduleName)
        {
            return _moduleNames.Remove(moduleName) ? null : NotFound(moduleName);
        }

        private static string NotFound(string moduleName)
        {
            return $"Module '{moduleName}' not found";
        }

        /// <summary>
        /// Fills the command's Result: a plain Result, or a typed one whose Value is the given
        /// value converted to the Value's type.
        /// </summary>
        private static void SetResult(CommandBase command, string failure, object value)
        {
            var result = new Result { ResultCode = failure == null ? ResultCode.Success : ResultCode.Failure, Details = failure };
            var resultProperty = command.GetType().GetProperty("Result");
            if (resultProperty.PropertyType == typeof(Result))
            {
                resultProperty.SetValue(command, result);
                return;
            }
            var typedResult = Activator.CreateInstance(resultProperty.PropertyType);
            resultProperty.PropertyType.GetProperty("Result").SetValue(typedResult, result);
            var valueProperty = resultProperty.PropertyType.GetProperty("Value");
            if (value != null && failure == null)
            {
                valueProperty.SetValue(typedResult, JToken.FromObject(value).ToObject(valueProperty.PropertyType));
            }
            resultProperty.SetValue(command, typedResult);
        }
    }
}
