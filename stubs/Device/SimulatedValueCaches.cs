// The online value caches of the device stand-in (see SimulatedDevice.cs): each reads and writes
// its parameter's value in the simulated device. Reads complete at once; writes complete at once
// with the value written, but a structure's, which completes once its write has started, on the
// caller's synchronization context or else on the thread pool, as a device's answer would. The
// event status parameter reads the device's active events and sends it commands.
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess.Simulation
{
    public class SimulatedValueCache : BasicParameterValueCache
    {
        private readonly SimulatedDevice _device;
        private readonly ParameterName _name;

        public SimulatedValueCache(SimulatedSession session, ParameterDescriptor descriptor) : base(session, descriptor)
        {
            _device = session.Device;
            _name = descriptor.Name;
        }

        private SimulatedValueCache(SimulatedValueCache other) : base(other)
        {
            _device = other._device;
            _name = other._name;
        }

        public override IBasicParameterValueCache Clone() => new SimulatedValueCache(this);

        public override void UpdateValue(int priority)
        {
            var value = _device.Read(_name);
            ReadValueFinished(value != null, value);
        }

        protected override void BeginWrite(TextValue value, int priority, object writeLock = null)
        {
            _device.Write(_name, value);
            WriteOperationFinished(true, value);
        }

        protected override void BeginWrite2(TextValue value, int priority, object writeLock = null) => BeginWrite(value, priority, writeLock);
    }

    public class SimulatedArrayCache : IArrayParameterValueCache
    {
        private readonly SimulatedDevice _device;
        private readonly ParameterDescriptor _descriptor;

        public SimulatedArrayCache(SimulatedSession session, ParameterDescriptor descriptor)
        {
            Session = session;
            _device = session.Device;
            _descriptor = descriptor;
        }

        public event Action<IUpdateValue> ValueUpdated;
        public event Action Changed;
        public ISession Session { get; set; }
        public DateTime ValueUpdatedTime { get; set; }
        public TextValue TextValue { get; set; }
        public bool IsValued => TextValue != null;
        public bool IsWriting => false;
        public bool CanWriteAtomically => true;
        public bool HasChanges { get; private set; }
        public bool IsReadRestricted => !Session.AuthorizedAt(_descriptor.ReadSecurityLevel);
        public bool IsWriteRestricted => !Session.AuthorizedAt(_descriptor.WriteSecurityLevel);
        public bool IsMultiParameterArray => false;
        public TextValue GetElementValue(uint index) => TextValue[index];
        public void SubscribeValueUpdatedNoImmediateCallback(Action<IUpdateValue> valueUpdated) => ValueUpdated += valueUpdated;
        public void UpdateValue() => UpdateValue(BasicParameterValueCache.DefaultPriority);
        public void BeUnvalued() => TextValue = null;
        public void AbortReadRequest() { }
        public void AbortWriteRequest() { }
        public void ClearChanges() => HasChanges = false;

        public void UpdateValue(int priority)
        {
            TextValue = _device.Read(_descriptor.Name);
            ValueUpdatedTime = DateTime.Now;
            ValueUpdated?.Invoke(this);
        }

        public void WriteValues(uint beginIndex, TextValue[] newValues, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
        {
            var values = _device.Read(_descriptor.Name).Elements;
            newValues.CopyTo(values, beginIndex);
            _device.Write(_descriptor.Name, new TextValue(values));
            HasChanges = true;
            writeFinished?.Invoke(true);
            Changed?.Invoke();
            UpdateValue(priority);
        }

        public void WriteValues2(uint beginIndex, TextValue[] newValues, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
            => WriteValues(beginIndex, newValues, writeFinished, priority, writeLock);
    }

    public class SimulatedLogicManagerCache : ILogicManagerParameterValueCache
    {
        private readonly SimulatedDevice _device;
        private readonly ParameterName _name;

        public SimulatedLogicManagerCache(SimulatedSession session, LogicManagerDescriptor descriptor)
        {
            Session = session;
            _device = session.Device;
            _name = descriptor.Name;
        }

        public event Action<IUpdateValue> ValueUpdated;
        public event Action Changed;
        public ISession Session { get; set; }
        public DateTime ValueUpdatedTime { get; set; }
        public LogicManagerValue Value { get; private set; }
        public bool IsWriting => false;
        public bool HasChanges { get; private set; }
        public bool IsReadRestricted => false;
        public bool IsWriteRestricted => false;
        public void SubscribeValueUpdatedNoImmediateCallback(Action<IUpdateValue> valueUpdated) => ValueUpdated += valueUpdated;
        public void UpdateValue() => UpdateValue(BasicParameterValueCache.DefaultPriority);
        public void BeUnvalued() => Value = null;
        public void AbortReadRequest() { }
        public void AbortWriteRequest() { }
        public void ClearChanges() => HasChanges = false;

        public void UpdateValue(int priority)
        {
            Value = _device.LogicManagers[_name];
            ValueUpdatedTime = DateTime.Now;
            ValueUpdated?.Invoke(this);
        }

        public void WriteValue(LogicManagerValue value, WriteFinishedDelegate writefinished, int priority)
        {
            _device.LogicManagers[_name] = value;
            HasChanges = true;
            writefinished?.Invoke(true);
            Changed?.Invoke();
            UpdateValue(priority);
        }
    }

    public class SimulatedStructureCache : StructureParameterValueCache<Task>, IStructureParameterValueCache
    {
        private readonly SimulatedDevice _device;
        private readonly ParameterName _name;
        private Task _pendingWrite;

        public SimulatedStructureCache(SimulatedSession session, StructureParameterDescriptor descriptor) : base(session, descriptor)
        {
            _device = session.Device;
            _name = descriptor.Name;
        }

        protected override Task BeginRead(int priority)
        {
            var value = _device.Read(_name);
            FinishRead(null, value != null, value);
            return null;
        }

        /// <summary>The write is answered once the cache has taken it, so that its report reaches the caller.</summary>
        void IStructureParameterValueCache.WriteValue(TextValue value, WriteFinishedDelegate writeFinished, int priority)
        {
            WriteValue(value, writeFinished, priority);
            var write = _pendingWrite;
            var context = SynchronizationContext.Current;
            if (context != null)
            {
                context.Post(_ => write.RunSynchronously(), null);
            }
            else
            {
                write.Start();
            }
        }

        protected override Task BeginWrite(TextValue value, int priority)
        {
            Task write = null;
            write = new Task(() =>
            {
                _device.Write(_name, value);
                FinishWrite(write, true, value);
            });
            _pendingWrite = write;
            return write;
        }

        protected override void AbortOperation(Task operation) { }
        protected override bool IsAborted(Task operation) => false;
    }

    public class SimulatedEventStatusParameter : EventStatusParameter
    {
        private readonly SimulatedDevice _device;
        private string _lastRead;

        public SimulatedEventStatusParameter(SimulatedSession session, EventStatusDescriptor descriptor) : base(session, descriptor)
        {
            _device = session.Device;
        }

        protected override bool IsUpdating => false;

        protected override void AbortReadRequest()
        {
        }

        protected override void BeginReadEventsState()
        {
            _device.ActiveEvents.TryGetValue(Descriptor.Name, out var events);
            Values.Clear();
            Values.AddRange((events ?? new System.Collections.Generic.List<TextValue[]>()).Select(fields => new Structure(fields)));
            var read = string.Join(";", Values.Select(v => string.Join(",", v.Value.Select(f => f.AsString()))));
            var changed = IsInitialRead || read != _lastRead;
            IsInitialRead = false;
            _lastRead = read;
            ValueUpdatedTime = DateTime.Now;
            SignalUpdated(changed);
        }

        protected override void Command(EventStatusDescriptor.CommandDescriptor command, int eventId)
        {
            _device.Command(Descriptor.Name, eventId);
            BeginReadEventsState();
        }

        protected override void BeginCommand(EventStatusDescriptor.CommandDescriptor command)
        {
            _device.Command(Descriptor.Name, null);
            BeginReadEventsState();
        }
    }
}
