/*
 * Base for parameters that report a device's list of active events as structures. Subclasses do
 * the reading and the commands through the abstract members and report back through SignalUpdated,
 * which fills Values. A read starts only when the session is connected, no read is running and
 * StatusChanged has a listener. Pending reads are aborted on reconnect, on a change of session and
 * when the last StatusChanged listener leaves.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    public abstract class EventStatusParameter : IEventStatusParameter
    {
        private const int AllEventsId = 0;
        private EventStatusChangedDelegate _statusChangedDelegate;
        private ISession _session;
        private readonly EventStatusDescriptor _descriptor;
        protected abstract bool IsUpdating { get; }

        protected abstract void AbortReadRequest();
        protected abstract void Command(EventStatusDescriptor.CommandDescriptor command, int eventId);
        protected abstract void BeginCommand(EventStatusDescriptor.CommandDescriptor command);
        protected abstract void BeginReadEventsState();

        public EventStatusParameter(ISession session, EventStatusDescriptor descriptor)
        {
            _session = session;
            _descriptor = descriptor;

            Values = new List<IStructure>();

            if (_session != null)
                _session.Reconnecting += SessionReconnecting;
        }

        public EventStatusDescriptor Descriptor { get { return _descriptor; } }

        public ISession Session
        {
            get { return _session; }

            // Moves the reconnect subscription to the new session, aborts any read, empties the
            // values and drops every StatusChanged listener, so callers must subscribe again after
            // setting a session.
            set
            {
                if (_session != null)
                    _session.Reconnecting -= SessionReconnecting;

                _session = value;

                if (_session != null)
                    _session.Reconnecting += SessionReconnecting;

                AbortReadRequest();
                Values.Clear();

                IsInitialRead = true;
                _statusChangedDelegate = null;
            }
        }

        protected bool IsInitialRead { get; set; }

        protected List<IStructure> Values { get; private set; }

        public bool IsReadAuthorized
        {
            get
            {
                // Throws when there is no session.
                return _session.AuthorizedAt(_descriptor.ReadSecurityLevel);
            }
        }

        public bool IsCommandAuthorized
        {
            get
            {
                return _session.AuthorizedAt(_descriptor.WriteSecurityLevel);
            }
        }

        public IStructure[] Value
        {
            // Returns a copy, so callers cannot change the stored list.
            get { return Values.ToArray(); }
        }

        private void SessionReconnecting(ISession session)
        {
            AbortReadRequest();
        }

        protected bool HasStatusChangedListeners { get { return _statusChangedDelegate != null; } }

        public event EventStatusChangedDelegate StatusChanged
        {
            add
            {
                // A handler that is already subscribed is ignored; each new one marks the next
                // read as an initial read.
                if (_statusChangedDelegate != null && Array.IndexOf(_statusChangedDelegate.GetInvocationList(), value) >= 0) return;

                IsInitialRead = true;

                _statusChangedDelegate += value;
            }
            remove
            {
                _statusChangedDelegate -= value;

                // Last observer is gone, interrupt polling.
                if (_statusChangedDelegate == null)
                    AbortReadRequest();
            }
        }

        public event Action<IUpdateValue> ValueUpdated;

        /// <summary>
        /// Same as adding to ValueUpdated; subscribing triggers no read and no callback.
        /// </summary>
        public void SubscribeValueUpdatedNoImmediateCallback(Action<IUpdateValue> valueUpdated)
        {
            ValueUpdated += valueUpdated;
        }

        /// <summary>
        /// The priority is ignored.
        /// </summary>
        public void UpdateValue(int priority)
        {
            UpdateValue();
        }

        public void UpdateValue()
        {
            if (_session == null || !_session.IsConnected) return;
            // ValueUpdated listeners alone never start a read; only StatusChanged listeners do.
            if (IsUpdating || _statusChangedDelegate == null) return;

            BeginReadEventsState();
        }

        public DateTime ValueUpdatedTime { get; set; }

        public TextValue ExtractAttributeValue(IStructure eventStructure, IEventAttributeDescriptor attribute)
        {
            // Element 0 of the structure is the event id. Attributes that are constant for that id
            // come from the descriptor; any other attribute is read at its variable index, so
            // index 2 returns eventStructure.Value[2].
            var value = _descriptor.ConstantAttributeValue(eventStructure.Value[0].AsInt(), attribute);

            if (value != null)
                return value;

            var index = _descriptor.IndexOfVariableAttribute(attribute);

            if (index < 0)
            {
                Trace.WriteLine(GetType() + " " + _descriptor.Name + " ExtractAttributeValue failed: Attribute " + attribute.Name + " does not exist.", "DataAccess");
                return null;
            }

            return eventStructure.Value[index];
        }

        public void Command(EventStatusDescriptor.CommandDescriptor command, int[] eventIds)
        {
            // The command descriptor decides whether to issue one Command per event id or a single
            // BeginCommand.
            command.Execute(
                (commandDescriptor, eventId) => Command(commandDescriptor, eventId),
                commandDescriptor => BeginCommand(commandDescriptor),
                eventIds);
        }

        public void AddToPollingGroup(IParameterPollingGroup pollingGroup, object user)
        {
            pollingGroup.Add(this, user);
        }

        public void RemoveFromPollingGroup(IParameterPollingGroup pollingGroup, object user)
        {
            pollingGroup.Remove(this, user);
        }

        /// <summary>
        /// StatusChanged gets the current values only when they changed; ValueUpdated fires after
        /// every read.
        /// </summary>
        protected void SignalUpdated(bool changed)
        {
            if (changed && _statusChangedDelegate != null)
                _statusChangedDelegate.Invoke(Value);

            ValueUpdated?.Invoke(this);
        }
    }
}
