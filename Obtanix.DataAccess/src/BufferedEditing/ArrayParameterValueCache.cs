/*
 * Keeps a local copy of an array parameter's elements so that edits are buffered and not sent to a
 * device. Reads are pulled from the matching array parameter of an online parameter document.
 * Writes only change the local buffer, raise ValueUpdated and set HasChanges. The allowUpdate
 * delegate decides whether later online values may overwrite the buffer; once every element is
 * filled and updates are disallowed, a refresh just re-announces the local values. The online
 * ValueUpdated subscription is added by the first UpdateValue call and dropped by BeUnvalued, and
 * a flag keeps it from being added twice.
 */
using System;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess.BufferedEditing
{
    class ArrayParameterValueCache : IArrayParameterValueCache
    {
        private readonly ParameterDescriptor _descriptor;

        private TextValue[] _values;

        private ISession _session;

        private readonly IArrayParameter _onlineParameter;

        public ArrayParameterValueCache(ISession session, ParameterDescriptor descriptor, IParameterDocument onlineParameterDocument, Func<bool> allowUpdate)
        {
            _session = session;
            _descriptor = descriptor;

            // One slot per element, and all are null until a read or write fills them; the cast
            // throws InvalidCastException if the descriptor's data type is not an array
            // descriptor.
            _values = new TextValue[((IArrayDescriptor)_descriptor.DataTypeDescriptor).Size];

            // Looks up the online counterpart by the descriptor's name; every read and every
            // unsubscribe goes through this object.
            _onlineParameter = onlineParameterDocument.GetArrayParameter(_descriptor.Name);

            _allowUpdate = allowUpdate;
        }

        private bool _hasChanges;

        public event Action<IUpdateValue> ValueUpdated;

        public void SubscribeValueUpdatedNoImmediateCallback(Action<IUpdateValue> valueUpdated)
        {
            ValueUpdated += valueUpdated;
        }

        /// <summary>
        /// Returns null for an element not yet read or written; an index at or past the array size
        /// throws IndexOutOfRangeException.
        /// </summary>
        public TextValue GetElementValue(uint index)
        {
            return _values[index];
        }

        public TextValue TextValue
        {
            get
            {
                if (!IsValued)
                {
                    throw new InvalidOperationException("Parameter is not valued");
                }

                return new TextValue(_values);
            }
            set
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }

        public bool IsValued
        {
            // Valued only when no element is null, so a partial write leaves it unvalued: with
            // size 3, WriteValues(1, [a]) gives [null, a, null] and IsValued stays false. A
            // zero-size array counts as valued.
            get { return false == Array.Exists(_values, element => element == null); }
        }

        private bool _listeningToOnlineUpdates;

        public void BeUnvalued()
        {
            // Only stops following the online parameter; the buffered elements are kept, so
            // IsValued does not change.
            _onlineParameter.ValueUpdated -= OnlineParameterValueUpdated;
            _listeningToOnlineUpdates = false;
        }

        public void AbortReadRequest() { }

        public void AbortWriteRequest() { }

        public bool IsWriting
        {
            // Writes finish inside the call, so none is ever in progress.
            get { return false; }
        }

        public void WriteValues(uint beginIndex, TextValue[] newValues, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
        {
            // Elements land from beginIndex onward; if beginIndex plus the new count exceeds the
            // array size, Array.Copy throws before anything is copied. ValueUpdated is raised
            // before HasChanges is set, so its handlers still see the previous flag; Changed fires
            // next, and writeFinished gets success last, synchronously. Priority and writeLock
            // play no part.
            SetValues(beginIndex, newValues);
            IndicateValueUpdated();

            HasChanges = true;

            writeFinished?.Invoke(true);
            writeFinished = null;
        }

        public void WriteValues2(uint beginIndex, TextValue[] newValues, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
        {
            // Same local write; writeLock is not passed on, and WriteValues does not use it
            // anyway.
            WriteValues(beginIndex, newValues, writeFinished, priority);
        }

        public bool CanWriteAtomically
        {
            // A write is a single in-memory copy, so it applies as a whole.
            get { return true; }
        }

        private void SetValues(uint beginIndex, TextValue[] deviceValues)
        {
            Array.Copy(deviceValues, 0, _values, beginIndex, deviceValues.Length);
        }


        private void ReadArrayValues(uint beginIndex)
        {
            // Subscribes on the first read request; the flag stops a second subscription, which
            // would make each online update be handled twice.
            if (false == _listeningToOnlineUpdates)
            {
                _onlineParameter.ValueUpdated += OnlineParameterValueUpdated;
                _listeningToOnlineUpdates = true;
            }
            // When updates are allowed, the online parameter is always asked to refresh, and its
            // ValueUpdated then feeds OnlineParameterValueUpdated.
            if (_allowUpdate())
            {
                _onlineParameter.UpdateValue();
            }
            else
            {
                // Updates disallowed: a filled buffer is re-announced unchanged so local edits
                // survive, but an incomplete one still asks the online parameter, because the
                // handler accepts values while the buffer is unvalued.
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
            // Online values are taken when updates are allowed or the buffer is not yet complete;
            // otherwise they are ignored so that buffered edits are not overwritten.
            if (_allowUpdate() || (IsValued == false))
            {
                if (_onlineParameter.IsValued)
                {
                    // Assumes the online array has the same length as the local one, or SetValues
                    // throws. The online parameter shows its values; the cache keeps the device's.
                    ReadValueFinished(true, ((IArrayDescriptor)_descriptor.DataTypeDescriptor).UserToDevice(_onlineParameter.TextValue).Elements);
                }
                else
                {
                    // The online read produced no value: the buffer stays as it was, but listeners
                    // are still told that the read finished.
                    ReadValueFinished(false, null);
                }
            }
        }

        private void ReadValueFinished(bool succeeded, TextValue[] values)
        {
            if (succeeded)
            {
                // A successful read overwrites from element 0; HasChanges is left alone, so a
                // refresh does not clear pending edits.
                SetValues(0, values);
            }

            IndicateValueUpdated();
        }

        private int Size
        {
            get
            {
                return ((IArrayDescriptor)_descriptor.DataTypeDescriptor).Size;
            }
        }

        public ISession Session
        {
            get { return _session; }
            // Replacing the session changes which authorization IsReadRestricted and
            // IsWriteRestricted check from then on.
            set { _session = value; }
        }

        public bool IsReadRestricted
        {
            // Restricted means the session is not authorized at the descriptor's read security
            // level.
            get { return false == _session.AuthorizedAt(_descriptor.ReadSecurityLevel); }
        }

        public bool IsWriteRestricted
        {
            get { return false == _session.AuthorizedAt(_descriptor.WriteSecurityLevel); }
        }

        public bool IsMultiParameterArray { get { return false; } }

        public bool HasChanges
        {
            get { return _hasChanges; }
            private set
            {
                _hasChanges = value;
                // Changed fires on every assignment, even when the value is the same, for example
                // ClearChanges with no pending edits.
                Changed?.Invoke();
            }
        }
        
        public void ClearChanges()
        {
            HasChanges = false;
        }

        public event Action Changed;

        private void IndicateValueUpdated()
        {
            ValueUpdated?.Invoke(this);
        }
        private bool IsUpdating
        {
            get
            {
                return false;
            }
        }
        public void UpdateValue()
        {
            UpdateValue(BasicParameterValueCache.DefaultPriority);
        }

        public void UpdateValue(int priority)
        {
            // Priority plays no part; the whole array is always read from index 0.
            ReadArrayValues(0);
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

        private Func<bool> _allowUpdate;

        private INumericDescriptor GetNumericDescriptor()
        {
            if (((IArrayDescriptor)_descriptor.DataTypeDescriptor).DeviceDataType is INumericDescriptor == false)
            {
                throw new InvalidOperationException(String.Format("Parameter {0} does not support numeric operations.", _descriptor.Name));
            }

            return (INumericDescriptor)((IArrayDescriptor)_descriptor.DataTypeDescriptor).DeviceDataType;
        }
    }
}
