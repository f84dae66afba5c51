using System;
using System.Diagnostics;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// The value of one basic parameter as it was last read or written over a session. A protocol
    /// derives from it: it reads in UpdateValue and reports with ReadValueFinished, and writes in
    /// BeginWrite and reports with WriteOperationFinished.
    /// </summary>
    public abstract class BasicParameterValueCache : IBasicParameterValueCache
    {
        public const int DefaultPriority = 250;

        private readonly ParameterDescriptor _descriptor;
        private ISession _session;
        private TextValue _value;
        private WriteFinishedDelegate _writeFinished;
        private bool _isWriting;

        protected BasicParameterValueCache(ISession session, ParameterDescriptor descriptor)
        {
            _descriptor = descriptor;
            Session = session;
        }

        /// <summary>A copy with the same session, value and changes.</summary>
        protected BasicParameterValueCache(BasicParameterValueCache other)
        {
            _descriptor = other._descriptor;
            Session = other._session;
            _value = other._value;
            ValueUpdatedTime = other.ValueUpdatedTime;
            HasChanges = other.HasChanges;
        }

        public abstract IBasicParameterValueCache Clone();

        /// <summary>Starts writing the value to the device.</summary>
        protected abstract void BeginWrite(TextValue value, int priority, object writeLock = null);

        /// <summary>Starts writing the value as WriteValue2 asks.</summary>
        protected abstract void BeginWrite2(TextValue value, int priority, object writeLock = null);

        /// <summary>Starts reading the value from the device, unless a read of higher priority is running.</summary>
        public abstract void UpdateValue(int priority);

        public event Action<IUpdateValue> ValueUpdated;
        public event Action Changed;

        public void SubscribeValueUpdatedNoImmediateCallback(Action<IUpdateValue> valueUpdated)
        {
            ValueUpdated += valueUpdated;
        }

        public void UpdateValue()
        {
            UpdateValue(DefaultPriority);
        }

        public ISession Session
        {
            get { return _session; }
            set
            {
                _value = null;
                if (_session != null)
                {
                    _session.Reconnecting -= SessionReconnecting;
                    AbortReadRequest();
                    AbortWriteRequest();
                }
                _session = value;
                if (_session != null)
                {
                    _session.Reconnecting += SessionReconnecting;
                }
            }
        }

        public DateTime ValueUpdatedTime { get; set; }

        public TextValue TextValue => _value;

        public bool IsValued => _value != null;

        public virtual bool IsWriting => _isWriting;

        public bool IsReadRestricted => !_session.AuthorizedAt(_descriptor.ReadSecurityLevel);

        public bool IsWriteRestricted => !_session.AuthorizedAt(_descriptor.WriteSecurityLevel);

        public bool HasChanges { get; private set; }

        public virtual void BeUnvalued()
        {
            _value = null;
            AbortReadRequest();
        }

        /// <summary>Drops the read in progress; a protocol that can abort one overrides this.</summary>
        public virtual void AbortReadRequest()
        {
        }

        /// <summary>Drops the write in progress; a protocol that can abort one overrides this.</summary>
        protected virtual void AbortWrite()
        {
        }

        public void AbortWriteRequest()
        {
            if (_isWriting)
            {
                AbortWrite();
            }
            _isWriting = false;
            _writeFinished = null;
        }

        public void WriteValue(TextValue value, WriteFinishedDelegate writeFinished)
        {
            WriteValue(value, writeFinished, DefaultPriority);
        }

        public void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
        {
            StartWrite(writeFinished);
            BeginWrite(value, priority, writeLock);
        }

        public void WriteValue2(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
        {
            StartWrite(writeFinished);
            BeginWrite2(value, priority, writeLock);
        }

        public virtual void ClearChanges()
        {
            SetChanged(false);
        }

        /// <summary>Reports a read: the value when it succeeded, no value when it failed.</summary>
        public void ReadValueFinished(bool succeeded, TextValue value)
        {
            if (!succeeded)
            {
                Trace.WriteLine(_descriptor.Name.DisplayName + " Read failed.");
            }
            _value = succeeded ? value : null;
            if (succeeded)
            {
                ValueUpdatedTime = DateTime.Now;
            }
            ValueUpdated?.Invoke(this);
        }

        /// <summary>Reports a write: the value is the written one when it succeeded.</summary>
        protected void WriteOperationFinished(bool succeeded, TextValue writtenValue)
        {
            if (succeeded)
            {
                _value = writtenValue;
                ValueUpdatedTime = DateTime.Now;
                Changed?.Invoke();
            }
            else
            {
                Trace.WriteLine(_descriptor.Name.DisplayName + " Write failed.");
            }
            _isWriting = false;
            var finished = _writeFinished;
            _writeFinished = null;
            finished?.Invoke(succeeded);
            ValueUpdated?.Invoke(this);
        }

        protected void SetChanged(bool changed)
        {
            HasChanges = changed;
            Changed?.Invoke();
        }

        private void StartWrite(WriteFinishedDelegate writeFinished)
        {
            if (IsWriteRestricted)
            {
                throw new InvalidOperationException("Not authorized to Write");
            }
            if (IsWriting)
            {
                throw new InvalidOperationException("Can't write when a write is in progress");
            }
            _isWriting = true;
            _writeFinished = writeFinished;
        }

        private void SessionReconnecting(ISession session)
        {
            AbortReadRequest();
            AbortWriteRequest();
            _value = null;
        }
    }
}
