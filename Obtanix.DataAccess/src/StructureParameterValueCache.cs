/*
 * Caches one structure parameter's text value for a session. Subclasses do the actual reading and
 * writing through the abstract Begin/Abort operations and hand results back through FinishRead and
 * FinishWrite. At most one read and one write are tracked at a time. A read request with a lower
 * priority number replaces a pending read, while starting a second write throws. Changing the
 * session or a session reconnect aborts pending operations and clears the value. Each completion
 * raises ValueUpdated, and a successful write also raises Changed.
 */
using System;
using System.Diagnostics;

using Obtanix.Sid.Descriptors;
using Obtanix.Sid;
using Obtanix.Utility;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// TValueAccess is the handle of an in-flight operation: BeginRead and BeginWrite return it,
    /// and it is passed back to AbortOperation and to FinishRead/FinishWrite.
    /// </summary>
    public abstract class StructureParameterValueCache<TValueAccess> : IStructureParameterValueCache, IUpdateValue where TValueAccess : class
    {
        private readonly StructureParameterDescriptor _descriptor;

        private ISession _session;

        /// <summary>
        /// Handles of the pending read and write, null when none is pending; IsUpdating and
        /// IsWriting are derived from them.
        /// </summary>
        private TValueAccess _readOperation, _writeOperation;
        private WriteFinishedDelegate _writeFinished;
        /// <summary>
        /// Priority of the pending read, where a lower number wins; it is reset to InvalidPriority
        /// whenever no read is pending.
        /// </summary>
        private int _readPriority;
        private const int InvalidPriority = Int32.MaxValue;

        private TextValue _value;

        // The cache operation interface
        protected abstract TValueAccess BeginWrite(TextValue value, int priority);
        protected abstract TValueAccess BeginRead(int priority);
        protected abstract void AbortOperation(TValueAccess operation);
        protected abstract bool IsAborted(TValueAccess operation);

        protected StructureParameterValueCache(ISession session, StructureParameterDescriptor descriptor)
        {
            _descriptor = descriptor;
            // Going through the Session setter subscribes to Reconnecting; since _session starts
            // null, nothing is aborted here.
            Session = session;
        }
        public event Action<IUpdateValue> ValueUpdated;

        /// <summary>
        /// This is the same as adding to ValueUpdated; the current value is not reported at
        /// subscription time.
        /// </summary>
        public void SubscribeValueUpdatedNoImmediateCallback(Action<IUpdateValue> valueUpdated )
        {
            ValueUpdated += valueUpdated;
        }

        public bool IsWriting
        {
            get { return _writeOperation != null; }
        }

        public bool IsValued
        {
            get { return _value != null; }
        }

        public DateTime ValueUpdatedTime { get; set; }

        /// <summary>
        /// Clears the cached value and drops any pending read, but a pending write is kept and no
        /// event is raised.
        /// </summary>
        public void BeUnvalued()
        {
            TextValue = null;
            AbortReadRequest();
        }

        /// <summary>
        /// The authorization check comes first, so an unauthorized caller gets that error even
        /// while a write is running.
        /// </summary>
        public void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, int priority)
        {
            if(IsWriteRestricted)
            {
                throw new InvalidOperationException("Not authorized to Write");
            }
            if(IsWriting)
            {
                throw new InvalidOperationException("Can't write when a write is in progress");
            }

            _writeOperation = BeginWrite(value, priority);
            _writeFinished = writeFinished;
        }

        /// <summary>
        /// Local state is cleared even when the subclass abort is skipped because the session is
        /// disconnected.
        /// </summary>
        public void AbortReadRequest()
        {
            AbortOperationIfPossible(_readOperation);

            _readOperation = null;
            _readPriority = InvalidPriority;
        }

        public void AbortWriteRequest()
        {
            AbortOperationIfPossible(_writeOperation);

            _writeOperation = null;
            _writeFinished = null;
        }

        public bool IsReadRestricted
        {
            // Evaluated on every access against the current session's authorization.
            get { return !_session.AuthorizedAt(_descriptor.ReadSecurityLevel); }
        }

        public bool IsWriteRestricted
        {
            get { return !_session.AuthorizedAt(_descriptor.WriteSecurityLevel); }
        }

        public TextValue TextValue
        {
            get
            {
                return _value;
            }

            private set
            {
                _value = value;
            }
        }

        public void UpdateValue()
        {
            UpdateValue(BasicParameterValueCache.DefaultPriority);
        }

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, this returns when a read is pending at an
        /// equal or better priority, or when disconnected. Example: with a read pending at 5, a
        /// call with 5 or 7 returns, while a call with 3 aborts that read and starts a new one at
        /// 3.
        /// </summary>
        public void UpdateValue(int priority)
        {
            if(IsUpdating && priority >= _readPriority || !IsConnected)
            {
                return;
            }

            if(IsUpdating && priority < _readPriority)
            {
                AbortReadRequest();
            }

            _readPriority = priority;
            _readOperation = BeginRead(_readPriority);
        }

        public ISession Session
        {
            get
            {
                return _session;
            }
            set
            {
                // Aborts run while _session still refers to the old session, so
                // AbortOperationIfPossible checks that session's connection before it is replaced.
                TextValue = null;

                if(_session != null)
                {
                    _session.Reconnecting -= SessionReconnecting;

                    AbortReadRequest();
                    AbortWriteRequest();
                }

                _session = value;

                if(_session != null)
                {
                    _session.Reconnecting += SessionReconnecting;
                }
            }
        }

        protected CommunicationProperties Communication
        {
            get { return _descriptor.Communication; }
        }

        protected StructureDescriptor DataType
        {
            get { return _descriptor.DataType; }
        }

        /// <summary>
        /// A failed read clears the cached value, so IsValued becomes false; ValueUpdated is raised
        /// either way.
        /// </summary>
        protected void FinishRead(TValueAccess operation, Boolean succeeded, TextValue value)
        {
            _readOperation = null;
            _readPriority = InvalidPriority;

            if (succeeded)
            {
                TextValue = value;
            }
            else // Not successful
            {
                System.Diagnostics.Trace.WriteLine(_descriptor.Name.DisplayName + " Read failed.");
                TextValue = null;
            }

            IndicateValueUpdated();
        }

        protected void FinishWrite(TValueAccess operation, bool succeeded, TextValue writtenValue)
        {
            // Cleared first so IsWriting is false inside the callbacks below, which lets a
            // callback start a new write.
            _writeOperation = null;

            if(succeeded)
            {
                TextValue = writtenValue;
                IndicateValueChanged();
            }
            else
            {
                // On failure the previously cached value is kept.
                System.Diagnostics.Trace.WriteLine(_descriptor.Name.DisplayName + " Write failed.");
            }

            // The order is Changed (success only), then the caller's write callback, then
            // ValueUpdated.
            IndicateWriteFinished(succeeded);
            IndicateValueUpdated();
        }

        /// <summary>
        /// Any exception from parsing the stream is swallowed and reported as null.
        /// </summary>
        protected TextValue ValueFromStream(DataStream valueStream)
        {
            try
            {
                return _descriptor.DataType.ReadValueFromStream(valueStream);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Pending operations are aborted before the value is cleared; no ValueUpdated is raised.
        /// </summary>
        private void SessionReconnecting(ISession session)
        {
            AbortReadRequest();
            AbortWriteRequest();

            TextValue = null;
        }

        private void AbortOperationIfPossible(TValueAccess operation)
        {
            //We only get the operation for writes and reads when it is really being written or read
            if (operation != null && IsConnected)
            {
                AbortOperation(operation);
            }
        }

        private bool IsConnected
        {
            get { return _session != null && _session.IsConnected; }
        }

        private bool IsUpdating
        {
            get { return _readOperation != null; }
        }

        private void IndicateValueUpdated()
        {
            if(ValueUpdated != null)
            {
                ValueUpdated(this);
            }
        }

        private void IndicateWriteFinished(bool succeeded)
        {
            if(_writeFinished != null)
            {
                // The callback is cleared before it runs, so it fires once, and a write started
                // from inside it keeps its own new callback.
                var finished = _writeFinished;
                _writeFinished = null;
                finished(succeeded);
            }
        }
        private void IndicateValueChanged()
        {
            if (Changed != null)
            {
                Changed();
            }
        }

        /// <summary>
        /// Set only through SetChanged.
        /// </summary>
        public bool HasChanges { get; private set; }

        public virtual void ClearChanges()
        {
            SetChanged(false);
        }

        public event Action Changed;

        /// <summary>
        /// Changed is raised even when the flag already had this value.
        /// </summary>
        protected void SetChanged(bool changed)
        {
            HasChanges = changed;
            IndicateValueChanged();
        }
    }
}
