// Stand-in for a device, which is not rebuilt here: it holds the values of the parameters its SID
// describes, its functions' parameters and its logic managers' fields included, in memory,
// starting from their initial values. It acts as a device does where the data layer relies on it:
// a function runs when its invoke value is written, and the next read of its invoke parameter
// shows it has run (ready, and a type one function's result ready too), a password written to
// the security parameters sets a new random number and the level the password grants, Save
// Values keeps a copy of the values, Lock I/O locks the outputs until it is released, and a
// command to an event clears it.
using System;
using System.Collections.Generic;
using System.Linq;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess.Simulation
{
    public class SimulatedDevice
    {
        /// <summary>A logic manager's fields: its logic (0-7) and its lookup table (8-23), as Obtanix.Settings.LogicFieldEnumerator numbers them.</summary>
        private const int LogicManagerFieldCount = 24;

        private readonly Dictionary<ParameterName, TextValue> _values = new Dictionary<ParameterName, TextValue>();
        private readonly Dictionary<ParameterName, IFunctionDescriptor> _runningFunctions = new Dictionary<ParameterName, IFunctionDescriptor>();
        private int _passwordsProcessed;

        public SimulatedDevice(string deviceId, ISidDocument sidDocument)
        {
            DeviceId = deviceId;
            SidDocument = sidDocument;
            foreach (var descriptor in sidDocument.ParameterDescriptors.Values.Cast<ParameterDescriptor>()
                .Concat(sidDocument.ArrayDescriptors.Values.Cast<ParameterDescriptor>()))
            {
                _values[descriptor.Name] = descriptor.InitialValue;
            }
            foreach (var descriptor in sidDocument.StructureParameterDescriptors.Values)
            {
                _values[descriptor.Name] = descriptor.InitialValue;
            }
            foreach (IFunctionDescriptor function in sidDocument.FunctionDescriptors.Values)
            {
                var parameters = new List<ParameterDescriptor> { function.InvokeParameterDescriptor };
                if (function is FunctionDescriptor descriptor)
                {
                    parameters.AddRange(descriptor.ParameterDescriptors);
                }
                if (function is LegacyFunction1Descriptor legacy)
                {
                    parameters.Add(legacy.ResultParameterDescriptor);
                    parameters.AddRange(legacy.ParameterDescriptors.Values);
                }
                parameters.ForEach(parameter => _values[parameter.Name] = parameter.InitialValue);
            }
            foreach (LogicManagerDescriptor descriptor in sidDocument.LogicManagerDescriptors.Values)
            {
                LogicManagers[descriptor.Name] = new LogicManagerValue(Enumerable.Repeat<IConvertible>(0, LogicManagerFieldCount).ToArray());
            }
        }

        public string DeviceId { get; }
        public ISidDocument SidDocument { get; }

        /// <summary>The security level each password grants.</summary>
        public Dictionary<string, int> Passwords { get; } = new Dictionary<string, int>();

        /// <summary>The values as Save Values last kept them.</summary>
        public IReadOnlyDictionary<ParameterName, TextValue> SavedValues { get; private set; } = new Dictionary<ParameterName, TextValue>();

        public bool IsIOLocked { get; set; }

        /// <summary>The value of each logic manager.</summary>
        public Dictionary<ParameterName, LogicManagerValue> LogicManagers { get; } = new Dictionary<ParameterName, LogicManagerValue>();

        /// <summary>The active events of each event status parameter: each event's id, then its variable attributes.</summary>
        public Dictionary<ParameterName, List<TextValue[]>> ActiveEvents { get; } = new Dictionary<ParameterName, List<TextValue[]>>();

        public void RaiseEvent(ParameterName eventStatus, params TextValue[] fields)
        {
            if (!ActiveEvents.TryGetValue(eventStatus, out var events))
            {
                ActiveEvents[eventStatus] = events = new List<TextValue[]>();
            }
            events.Add(fields);
        }

        /// <summary>Clears the event with this id, or every event when there is none.</summary>
        public void Command(ParameterName eventStatus, int? eventId)
        {
            if (ActiveEvents.TryGetValue(eventStatus, out var events))
            {
                events.RemoveAll(fields => eventId == null || fields[0].AsInt() == eventId);
            }
        }

        /// <summary>The value of a parameter, or null when it has none. A function invoked before the read has run by then.</summary>
        public TextValue Read(ParameterName name)
        {
            if (_runningFunctions.TryGetValue(name, out var function))
            {
                _runningFunctions.Remove(name);
                // Every kind of function shows 0 when it is ready.
                _values[name] = new TextValue(FunctionDescriptor.ReadyValue.ToString());
                if (function is LegacyFunction1Descriptor legacy)
                {
                    _values[legacy.ResultParameterDescriptor.Name] = new TextValue(LegacyFunction1Descriptor.ReadyValue.ToString());
                }
            }
            return _values.TryGetValue(name, out var value) ? value : null;
        }

        public void Write(ParameterName name, TextValue value)
        {
            _values[name] = value;
            var function = SidDocument.FunctionDescriptors.Values.OfType<IFunctionDescriptor>().FirstOrDefault(f => f.InvokeParameterDescriptor.Name.Equals(name));
            if (function != null && Invokes(function, value))
            {
                _runningFunctions[name] = function;
            }
            var security = SidDocument.SecurityDescriptor?.ServlinkDASecurityDescriptor;
            if (security != null && security.PasswordDescriptor.Name.Equals(name))
            {
                // A processed password shows as a new random number, then the level it grants.
                _values[security.RandomNumberDescriptor.Name] = new TextValue((++_passwordsProcessed).ToString());
                _values[security.LevelDescriptor.Name] = new TextValue((Passwords.TryGetValue(value.AsString(), out var level) ? level : 0).ToString());
            }
        }

        public void SaveValues()
        {
            SavedValues = new Dictionary<ParameterName, TextValue>(_values);
        }

        /// <summary>Whether the value written to the function's invoke parameter starts it: types two and three take any value but ready and error.</summary>
        private static bool Invokes(IFunctionDescriptor function, TextValue value)
        {
            switch (function)
            {
                case FunctionDescriptor descriptor:
                    return value.AsInt() == descriptor.InvokeValue;
                case LegacyFunction1Descriptor _:
                    return value.AsString() == LegacyFunction1Descriptor.InvokeValue;
                case LegacyFunction2Descriptor _:
                    return value.AsInt() != LegacyFunction2Descriptor.ReadyValue && value.AsInt() != LegacyFunction2Descriptor.ErrorValue;
                default:
                    return value.AsUInt() != LegacyFunction3Descriptor.ReadyValue && value.AsUInt() != LegacyFunction3Descriptor.ErrorValue;
            }
        }
    }
}
