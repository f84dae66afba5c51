// Stand-in for a device, which is not rebuilt here: it holds the values of the parameters its SID
// describes, in memory, starting from their initial values. It acts as a device does where the
// data layer relies on it: a function's invoke parameter goes back to ready once the function
// has run, a password written to the security parameters sets a new random number and the level
// the password grants, Save Values keeps a copy of the values, Lock I/O locks the outputs
// until it is released, and a command to an event clears it.
using System;
using System.Collections.Generic;
using System.Linq;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess.Simulation
{
    public class SimulatedDevice
    {
        private readonly Dictionary<ParameterName, TextValue> _values = new Dictionary<ParameterName, TextValue>();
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
        }

        public string DeviceId { get; }
        public ISidDocument SidDocument { get; }

        /// <summary>The security level each password grants.</summary>
        public Dictionary<string, int> Passwords { get; } = new Dictionary<string, int>();

        /// <summary>The values as Save Values last kept them.</summary>
        public IReadOnlyDictionary<ParameterName, TextValue> SavedValues { get; private set; } = new Dictionary<ParameterName, TextValue>();

        public bool IsIOLocked { get; set; }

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

        /// <summary>The value of a parameter, or null when it has none.</summary>
        public TextValue Read(ParameterName name)
        {
            return _values.TryGetValue(name, out var value) ? value : null;
        }

        public void Write(ParameterName name, TextValue value)
        {
            _values[name] = value;
            var function = SidDocument.FunctionDescriptors.Values.OfType<FunctionDescriptor>().FirstOrDefault(f => f.InvokeParameterDescriptor.Name.Equals(name));
            if (function != null && value.AsInt() == function.InvokeValue)
            {
                _values[name] = new TextValue(FunctionDescriptor.ReadyValue.ToString());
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
    }
}
