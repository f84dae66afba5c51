/*
 * Turns a received JSON line back into its concrete command class. The constructor maps each
 * CommandId to a class. CreateCommand reads the numeric CommandIdentifier field from the JSON, and
 * reflection then builds DeserializeCommand<T> for the mapped class, so Json.NET fills the public
 * properties through that class's parameterless constructor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Reflection;


namespace Obtanix.ServiceToolApi.Commands
{
    internal class CommandFactory
    {
        /// <summary>
        /// An id missing from this map makes CreateCommand throw KeyNotFoundException, so a new
        /// command class needs both a CommandId member and an entry here.
        /// </summary>
        private IDictionary<CommandBase.CommandId, Type> _commandMap = new Dictionary<CommandBase.CommandId, Type>();
        public CommandFactory()
        {
            _commandMap.Add(CommandBase.CommandId.Initialize, typeof(Initialize));
            _commandMap.Add(CommandBase.CommandId.IsConnectedToTcpIp, typeof(IsConnectedToTcpIp));
            _commandMap.Add(CommandBase.CommandId.ConnectToTcpIp, typeof(ConnectToTcpIp));
            _commandMap.Add(CommandBase.CommandId.GetContainerNames, typeof(GetContainerNames));
            _commandMap.Add(CommandBase.CommandId.GetTrendChartNames, typeof(GetTrendChartNames));
            _commandMap.Add(CommandBase.CommandId.AddToContainer, typeof(AddToContainer));
            _commandMap.Add(CommandBase.CommandId.AddToNewContainer, typeof(AddToNewContainer));
            _commandMap.Add(CommandBase.CommandId.AddToTrendChart, typeof(AddToTrendChart));
            _commandMap.Add(CommandBase.CommandId.AddToNewTrendChart, typeof(AddToNewTrendChart));
            _commandMap.Add(CommandBase.CommandId.ShowServiceTool, typeof(ShowServiceTool));
            _commandMap.Add(CommandBase.CommandId.ReadSettings, typeof(ReadSettings));
            _commandMap.Add(CommandBase.CommandId.LoadSettings, typeof(LoadSettings));
        }

        public CommandBase CreateCommand(string json)
        {
            // JSON without a CommandIdentifier field, or with a non-integer one, makes this line
            // throw; the pipe reading loops on both ends catch and log that.
            CommandBase.CommandId commandId = (CommandBase.CommandId)JObject.Parse(json)["CommandIdentifier"].Value<int>();
            return (CommandBase)CallGenericMethod(_commandMap[commandId], json);
        }

        private static T DeserializeCommand<T>(string json)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json);
        }

        public object CallGenericMethod(Type type, string input)
        {
            // The name and the static non-public flags must match DeserializeCommand's
            // declaration. Renaming it or changing its access makes the lookup return null, and
            // the next line then fails.
            MethodInfo method = typeof(CommandFactory).GetMethod("DeserializeCommand", BindingFlags.Static | BindingFlags.NonPublic);
            MethodInfo generic = method.MakeGenericMethod(type);
            return generic.Invoke(null, new object[] { input });
        }
    }
}
