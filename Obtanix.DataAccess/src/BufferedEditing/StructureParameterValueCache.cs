/*
 * Holds one structure value locally for buffered editing, reading it from the online structure
 * parameter of the same name and keeping writes in memory. A write replaces the value, reports
 * success at once, raises ValueUpdated and sets HasChanges. The allowUpdate delegate decides
 * whether later online values may replace the local one. While it returns false and a value is
 * held, UpdateValue only re-announces that value. The online ValueUpdated subscription is added on
 * the first UpdateValue and removed by BeUnvalued.
 */
using System;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess.BufferedEditing
{
    class StructureParameterValueCache : IStructureParameterValueCache
    {
        private readonly StructureParameterDescriptor _descriptor;

        private ISession _session;

        private readonly StructureParameter _onlineParameter;

        private bool _listeningToOnlineUpdates;

        /// <summary>
        /// Null until the first online read or write; IsValued and the TextValue getter both depend
        /// on it.
        /// </summary>
        private TextValue _value;

        public StructureParameterValueCache(ISession session, StructureParameterDescriptor descriptor, IParameterDocument onlineParameterDocument, Func<bool> allowUpdate)
        {
            _session = session;
            _descriptor = descriptor;

            _onlineParameter = onlineParameterDocument.GetStructureParameter(_descriptor.Name);

            _allowUpdate = allowUpdate;
        }

        public event Action<IUpdateValue> ValueUpdated;

        public void SubscribeValueUpdatedNoImmediateCallback(Action<IUpdateValue> valueUpdated)
        {
            ValueUpdated += valueUpdated;
        }

        public bool IsWriting
        {
            get { return false; }
        }

        public bool IsValued
        {
            get { return _value != null; }
        }

        public void BeUnvalued()
        {
            // Stops following the online parameter but keeps _value, so IsValued is unchanged.
            _onlineParameter.ValueUpdated -= OnlineParameterValueUpdated;
            _listeningToOnlineUpdates = false;
        }

        public void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, int priority)
        {
            // The callback runs before ValueUpdated and HasChanges, unlike in the array cache.
            // Writing null leaves the cache unvalued, so online values are accepted again.
            // Priority plays no part.
            TextValue = value;

            writeFinished?.Invoke(true);

            IndicateValueUpdated();

            HasChanges = true;
        }

        public void AbortReadRequest()
        {
        }

        public void AbortWriteRequest()
        {
        }

        public bool IsReadRestricted
        {
            get { return false == _session.AuthorizedAt(_descriptor.ReadSecurityLevel); }
        }

        public bool IsWriteRestricted
        {
            get { return false == _session.AuthorizedAt(_descriptor.WriteSecurityLevel); }
        }

        public TextValue TextValue
        {
            get
            {
                if (!IsValued)
                {
                    throw new InvalidOperationException("Parameter is not valued");
                }
                return _value;
            }
            private set
            {
                _value = value;
            }
        }

        private bool _hasChanges;

        public bool HasChanges
        {
            get { return _hasChanges; }
            private set
            {
                _hasChanges = value;
                // Changed fires on every assignment, even one that leaves the flag unchanged.
                Changed?.Invoke();
            }
        }

        public void ClearChanges()
        {
            HasChanges = false;
        }

        public event Action Changed;

        public void UpdateValue()
        {
            if (false == _listeningToOnlineUpdates)
            {
                _onlineParameter.ValueUpdated += OnlineParameterValueUpdated;
                _listeningToOnlineUpdates = true;
            }
            if (_allowUpdate())
            {
                _onlineParameter.UpdateValue();
            }
            else
            {
                // With updates disallowed, a held value is re-announced so edits survive; without
                // one, the online value is still requested.
                if (IsValued)
                {
                    IndicateValueUpdated();
                }
                else
                {
                    _onlineParameter.UpdateValue();
                }
            }
        }

        private void OnlineParameterValueUpdated(IUpdateValue param)
        {
            if (_allowUpdate() || (IsValued == false))
            {
                // An online update with no value is ignored here: the value does not change and no
                // ValueUpdated is raised, unlike in the array cache.
                if (_onlineParameter.IsValued)
                {
                    TextValue = _onlineParameter.TextValue;
                    IndicateValueUpdated();
                }
            }
        }

        private Func<bool> _allowUpdate;

        public void UpdateValue(int priority)
        {
            // Priority is ignored.
            UpdateValue();
        }

        public ISession Session
        {
            get { return _session; }
            set { _session = value; }
        }

        public DateTime ValueUpdatedTime
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        private void IndicateValueUpdated()
        {
            ValueUpdated?.Invoke(this);
        }
    }
}
