/*
 * Represents an array-valued device parameter on top of a value cache. Reads go through the cache
 * and are converted from device form to user form by the array descriptor. Writes pass the
 * writable, overlap, authorization and per-element constraint checks, including neighbour bounds
 * for monotonic arrays. Each write is then wrapped in an ArrayWrite. Only one write is current at
 * a time; later ones wait in a queue and start in turn as each finishes. The parameter write
 * scheduler is released when the chain ends or is dropped by a session change, reconnect or abort.
 * When the last ValueUpdated subscriber leaves, or an update arrives with none, the cache is made
 * unvalued and its read aborted.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Obtanix.DataAccess.Formatters;
using Obtanix.DataAccess.Serialization;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;

namespace Obtanix.DataAccess
{
    [Serializable, JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public partial class ArrayParameter : IArrayParameter, ISerializable
    {
        #region Members

        /// <summary>
        /// Supplies the name, units, read-only flag and initial value. Its DataTypeDescriptor is
        /// cast both to the array descriptor and to the numeric descriptor below.
        /// </summary>
        [JsonProperty(PropertyName = "Descriptor")]
        readonly ParameterDescriptor _descriptor;
        /// <summary>
        /// Both constructors that take a document, and Deserialized, replace this value. For
        /// monotonic arrays, BuildWriteConstraint casts it to RangeWriteConstraint to read the
        /// overall minimum and maximum.
        /// </summary>
        IWriteConstraint _writeConstraint = NullWriteConstraint.SINGLETON;
        /// <summary>
        /// Receives ScheduleWrite when a write becomes current, and WriteFinished whenever the
        /// write chain ends or is thrown away.
        /// </summary>
        ParameterWriteScheduler _parameterWriteScheduler;
        bool _isDisposed;
        /// <summary>
        /// Null means nobody is listening, and then a cache update or the last unsubscription drops
        /// the cached value.
        /// </summary>
        Action<IUpdateValue> _valueUpdated;
        Action<IParameter> _changed;
        /// <summary>
        /// Stamped with DateTime.Now when the cache reports a new value and when a write succeeds.
        /// </summary>
        private DateTime _valueUpdatedTime;
        [JsonProperty(PropertyName = "ArrayParameterValueCache")]
        IArrayParameterValueCache _arrayParameterValueCache;

        #region Write members
        /// <summary>
        /// Non-null from the moment a write is scheduled until its chain ends; while it is set, new
        /// writes go into the queue.
        /// </summary>
        private ArrayWrite _currentWrite;
        /// <summary>
        /// This field and the next hold the target and callback of WriteValue until the value
        /// arrives and is forwarded; both are then reset to null.
        /// </summary>
        private IArrayParameter _asychronousWriteParameter;
        private WriteFinishedDelegate _asychronousWriteFinished;
        /// <summary>
        /// Holds writes that arrived while another ran. Overlap checks only look here. It is
        /// emptied on a failed write, a session change, a reconnect or an abort.
        /// </summary>
        private readonly Queue<ArrayWrite> _deferredWrites = new Queue<ArrayWrite>();
        #endregion

        #endregion

        /// <summary>
        /// Hooks the cache's ValueUpdated and the session's Reconnecting handlers; Dispose and the
        /// Session setter undo these.
        /// </summary>
        public ArrayParameter(IArrayParameterValueCache arrayParameterValueCache, ParameterDescriptor descriptor, IParameterDocument paramDocument)
        {
            _arrayParameterValueCache = arrayParameterValueCache;
            _arrayParameterValueCache.ValueUpdated += ValueCacheUpdated;
            _descriptor = descriptor;
            _writeConstraint = BasicParameter.CreateWriteConstraint(paramDocument, _descriptor);
            _parameterWriteScheduler = paramDocument.ParameterWriteScheduler;

            if (_arrayParameterValueCache.Session != null)
                _arrayParameterValueCache.Session.Reconnecting += SessionReconnecting;
        }

        #region IDispose
        /// <summary>
        /// The write abort comes first because it also empties the queue and releases the
        /// scheduler. After _isDisposed is set, UpdateValue and the constraint-string getters
        /// throw.
        /// </summary>
        public void Dispose()
        {
            _arrayParameterValueCache.AbortReadRequest();
            AbortWriteRequest();
            _isDisposed = true;
            // The session and the cache no longer hold this parameter.
            _arrayParameterValueCache.ValueUpdated -= ValueCacheUpdated;
            _arrayParameterValueCache.Changed -= SignalChanged;
            if (_arrayParameterValueCache.Session != null)
                _arrayParameterValueCache.Session.Reconnecting -= SessionReconnecting;
        }
        #endregion
        #region Constructor and Serialization

        /// <summary>
        /// Because the class opts in, Json.NET fills only the fields marked JsonProperty; the
        /// scheduler and handlers stay unset here.
        /// </summary>
        [JsonConstructor]
        public ArrayParameter()
        {

        }

        /// <summary>
        /// Binary deserialization restores only the cache and descriptor; handlers, constraint and
        /// scheduler are set afterwards in Deserialized.
        /// </summary>
        protected ArrayParameter(SerializationInfo info, StreamingContext context)
        {
            _arrayParameterValueCache = (IArrayParameterValueCache)info.GetValue("_arrayParameterValueCache", typeof(IArrayParameterValueCache));
            _descriptor = (ParameterDescriptor)info.GetValue("_descriptor", typeof(ParameterDescriptor));
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_arrayParameterValueCache", _arrayParameterValueCache);
            info.AddValue("_descriptor", _descriptor);
        }

        /// <summary>
        /// The streaming context must carry a DocumentSerializationContext holding an
        /// IParameterDocument temporary, otherwise the casts throw and no scheduler is set.
        /// </summary>
        [OnDeserialized]
        public void Deserialized(StreamingContext context)
        {
            _arrayParameterValueCache.ValueUpdated += ValueCacheUpdated;
            IParameterDocument paramDocument = (IParameterDocument)((DocumentSerializationContext)context.Context).RetrieveTemporary(null, typeof(IParameterDocument).Name);
            _writeConstraint = BasicParameter.CreateWriteConstraint(null, _descriptor);
            _parameterWriteScheduler = paramDocument.ParameterWriteScheduler;
        }
        #endregion

        /// <summary>
        /// Returns the whole cached array in user form with invariant culture and no number format.
        /// It is the baseline for per-index constraints, and unlike TextValue it does not check
        /// IsValued.
        /// </summary>
        TextValue CachedValue
        {
            get { return ArrayDescriptor.DeviceToUser(_arrayParameterValueCache.TextValue, null, CultureInfo.InvariantCulture); }
        }

        #region IBasicParameter

        public ParameterDescriptor Descriptor { get { return _descriptor; } }

        /// <summary>
        /// Comes from the descriptor rather than the cache, so it is available even when nothing is
        /// valued.
        /// </summary>
        public int Size { get { return ArrayDescriptor.Size; } }
        public bool IsHidden { get { return _descriptor.IsHidden; } }
        public string Units { get { return _descriptor.Units; } set { _descriptor.Units = value; } }

        /// <summary>
        /// Scans from index 0 for the first cached element that is at least the value (inclusive)
        /// or greater than it. Example: cached [1,3,5] and value 3 give 1 when inclusive and 2
        /// otherwise. Value 9 gives 3, which equals Size.
        /// </summary>
        public int AscendingLookup(TextValue value, bool isInclusive)
        {
            for (uint i = 0; i < Size; i++)
            {
                if (isInclusive)
                {
                    if (NumericDescriptor.Compare(CachedElementValue(i), value) >= 0)
                        return (int)i;
                }
                else
                {
                    if (NumericDescriptor.Compare(CachedElementValue(i), value) > 0)
                        return (int)i;
                }
            }
            return Size;
        }

        /// <summary>
        /// The getter throws when unvalued. The setter stores device-form text straight into the
        /// cache and runs none of the write checks.
        /// </summary>
        public TextValue TextValue
        {
            get
            {
                if (!IsValued)
                    throw new InvalidOperationException("Parameter is not valued");
                return ArrayDescriptor.DeviceToUser(_arrayParameterValueCache.TextValue, null, CultureInfo.InvariantCulture);
            }
            set
            {
                _arrayParameterValueCache.TextValue = ArrayDescriptor.UserToDevice(value);
            }
        }

        public ParameterName Name { get { return _descriptor.Name; } }

        /// <summary>
        /// Moves the Reconnecting handler from the old session to the new one. Like a reconnect, it
        /// then drops the current and queued writes and releases the scheduler.
        /// </summary>
        public ISession Session
        {
            get { return _arrayParameterValueCache.Session; }
            set
            {
                var oldSession = _arrayParameterValueCache.Session;
                if (oldSession != null)
                    oldSession.Reconnecting -= SessionReconnecting;

                if (value != null)
                    value.Reconnecting += SessionReconnecting;

                _arrayParameterValueCache.Session = value;
                _currentWrite = null;
                _deferredWrites.Clear();
                _parameterWriteScheduler.WriteFinished(this);
            }
        }
        public bool IsMonotonicRestricted { get { return ArrayDescriptor.IsMonotonicRestricted; } }

        public bool IsReadRestricted { get { return _arrayParameterValueCache.IsReadRestricted; } }

        public bool IsWriteRestricted { get { return _arrayParameterValueCache.IsWriteRestricted; } }

        /// <summary>
        /// Describes the overall constraint only; per-element monotonic limits come from
        /// GetWriteConstraintString with an index.
        /// </summary>
        public string WriteConstraintString
        {
            get
            {
                if (_isDisposed)
                    throw new ObjectDisposedException(this.GetType().ToString());
                if (_writeConstraint == null)
                    return string.Empty;
                return _writeConstraint.ToString();
            }
        }
        public DateTime ValueUpdatedTime
        {
            get { return _valueUpdatedTime; }
            set { _valueUpdatedTime = value; }
        }
        public bool IsValued
        {
            get { return _arrayParameterValueCache.IsValued; }
        }

        /// <summary>
        /// Two unvalued arrays count as equal, and a valued one never equals an unvalued one.
        /// Otherwise the user-form text values are compared.
        /// </summary>
        public bool HasSameValueAs(IParameter other)
        {
            IArrayParameter otherArray = other as IArrayParameter;
            if (otherArray == null)
                return false;
            if (!IsValued)
                return !otherArray.IsValued;
            return otherArray.IsValued && Object.Equals(TextValue, otherArray.TextValue);
        }

        /// <summary>
        /// Only the element counts are compared, not the values.
        /// </summary>
        public bool IsComparableTo(IParameter otherParam)
        {
            if (otherParam is IArrayParameter)
                return Size.Equals(((IArrayParameter)otherParam).Size);
            else
                return false;
        }

        public bool IsWriteable { get { return !_descriptor.IsReadOnly; } }

        /// <summary>
        /// Also true while writes only wait in the queue and the cache has finished its own write.
        /// </summary>
        public bool IsWriting
        {
            get { return _arrayParameterValueCache.IsWriting || _deferredWrites.Count > 0; }
        }

        /// <summary>
        /// Goes through the TextValue getter, so it throws when the parameter is unvalued.
        /// </summary>
        public bool IsDifferentFromInitialValue
        {
            get { return !TextValue.Equals(Descriptor.InitialValue); }
        }

        /// <summary>
        /// Pending writes are discarded, not retried, and their writeFinished callbacks are not
        /// called. The scheduler is released so other parameters can write.
        /// </summary>
        void SessionReconnecting(ISession session)
        {
            _currentWrite = null;
            _deferredWrites.Clear();
            _parameterWriteScheduler.WriteFinished(this);
        }

        /// <summary>
        /// Cancels the cache's write. Queued writes are discarded without their writeFinished
        /// callbacks.
        /// </summary>
        public void AbortWriteRequest()
        {
            _arrayParameterValueCache.AbortWriteRequest();
            _currentWrite = null;
            _deferredWrites.Clear();
            _parameterWriteScheduler.WriteFinished(this);
        }
        #endregion

        #region IArrayParameter

        /// <summary>
        /// Checks parsing, then the constraint for that index, built on the current cached
        /// neighbours.
        /// </summary>
        public bool IsValidValue(uint valueIndex, TextValue inputValue)
        {
            if (!_descriptor.CanParse(inputValue))
                return false;
            return BuildWriteConstraint(valueIndex, CachedValue).IsValid(inputValue);
        }

        /// <summary>
        /// Builds the full proposed array first, so each element's monotonic bounds come from the
        /// new neighbours. Example: cached [1,2,3] and writing [5,6] at index 1 gives [1,5,6].
        /// Index 1 is then bounded by 1 and 6, and index 2 by 5 and the overall maximum.
        /// </summary>
        bool IsValidValue(uint beginIndex, TextValue[] inputValue)
        {
            var proposedChangedValue = new TextValue(GetProposedNewArrayValues(beginIndex, inputValue));
            for (uint i = 0; i < inputValue.Length; i++)
            {
                if (!_descriptor.CanParse(inputValue[i]))
                    return false;
                if (!BuildWriteConstraint(beginIndex + i, proposedChangedValue).IsValid(inputValue[i]))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// An unvalued array accepts only a full write starting at 0 and throws otherwise. A valued
        /// array yields the cached user-form values with the new ones laid over them from
        /// beginIndex.
        /// </summary>
        TextValue[] GetProposedNewArrayValues(uint beginIndex, TextValue[] newValues)
        {
            if (!IsValued)
            {
                if (beginIndex != 0 || newValues.Length != ArrayDescriptor.Size)
                    throw new InvalidOperationException("Cannot write a partial value to a unvalued array");
                return newValues;
            }

            var proposedValues = new TextValue(CachedValue.Elements).Elements;
            var index = beginIndex;
            for (uint i = 0; i < newValues.Length; i++)
            {
                proposedValues[index] = newValues[i];
                index++;
            }
            return proposedValues;
        }
        
        public bool IsValidPartialValue(TextValue inputValue)
        {
            return _descriptor.IsPartialInputValid(inputValue);
        }

        /// <summary>
        /// Hands the name, the formatted element strings and the units to the formatter.
        /// </summary>
        public void Export(IExportFormatter formatter, string numberFormat, CultureInfo cultureInfo)
        {
            formatter.RenderArrayParameter(Name, FormattedValues(numberFormat, cultureInfo), Units);
        }

        /// <summary>
        /// Produces one string per index from 0 to Size-1, each through GetValue.
        /// </summary>
        public string[] FormattedValues(string numberFormat, CultureInfo cultureInfo)
        {
            string[] formattedValues = new string[Size];
            for (uint i = 0; i < formattedValues.Length; i++)
                formattedValues[i] = GetValue(i, numberFormat, cultureInfo);
            return formattedValues;
        }

        /// <summary>
        /// Reads a single element from the cache and converts it with the caller's number format
        /// and culture.
        /// </summary>
        public string GetValue(uint valueIndex, string numberFormat, CultureInfo cultureInfo)
        {
            return ArrayDescriptor.DeviceToUser(_arrayParameterValueCache.GetElementValue(valueIndex), numberFormat, cultureInfo).AsString();
        }

        /// <summary>
        /// Adding a handler that is already subscribed does nothing. A new handler is called at
        /// once if the parameter is valued. Removing the last handler drops the cached value and
        /// aborts the read.
        /// </summary>
        public event Action<IUpdateValue> ValueUpdated
        {
            add
            {
                if (_valueUpdated != null && Array.IndexOf(_valueUpdated.GetInvocationList(), value) >= 0)
                    return;
                _valueUpdated += value;
                if (IsValued)
                    value(this);
            }
            remove
            {
                _valueUpdated -= value;
                if (_valueUpdated == null)
                    BeUnvalued();
            }
        }

        /// <summary>
        /// Uses the same duplicate guard as the event's add accessor, but the handler waits for the
        /// next cache update instead of being called now.
        /// </summary>
        public void SubscribeValueUpdatedNoImmediateCallback(Action<IUpdateValue> valueUpdated)
        {
            if (_valueUpdated != null && Array.IndexOf(_valueUpdated.GetInvocationList(), valueUpdated) >= 0)
                return;
            _valueUpdated += valueUpdated;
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
        /// A cache update with no listeners leads to the value being discarded rather than kept.
        /// </summary>
        void IndicateValueUpdated()
        {
            if (_valueUpdated != null)
                _valueUpdated(this);
            else
                BeUnvalued();
        }

        void BeUnvalued()
        {
            _arrayParameterValueCache.BeUnvalued();
            _arrayParameterValueCache.AbortReadRequest();
        }

        /// <summary>
        /// The time is stamped before handlers run, so they see the new ValueUpdatedTime.
        /// </summary>
        void ValueCacheUpdated(IUpdateValue updateValue)
        {
            _valueUpdatedTime = DateTime.Now;
            IndicateValueUpdated();
        }

        /// <summary>
        /// Only asks the cache to refresh; the value arrives later through ValueCacheUpdated.
        /// </summary>
        public void UpdateValue()
        {
            if (_isDisposed)
                throw new ObjectDisposedException(this.GetType().ToString());

            _arrayParameterValueCache.UpdateValue();
        }

        /// <summary>
        /// Requests nothing when no handler is subscribed, and unlike the overload above it does
        /// not check disposal.
        /// </summary>
        public void UpdateValue(int priority)
        {
            if (_valueUpdated == null)
                return;
            _arrayParameterValueCache.UpdateValue(priority);
        }

        /// <summary>
        /// Checks access, validates against the proposed array, then queues or starts the write.
        /// InvalidOperationExceptions from these steps, such as a partial write to an unvalued
        /// array, are traced and rethrown with the parameter name. An ArgumentException for invalid
        /// values passes through unchanged.
        /// </summary>
        private void WriteValues(uint beginIndex, TextValue[] newValues, WriteFinishedDelegate writeFinished, ArrayWrite.WriteValuesDelegate writeValuesAction,
                                    int priority, object writeLock)
        {
            try
            {
                CheckWriteConstraints(beginIndex, newValues);

                if (!IsValidValue(beginIndex, newValues))
                {
                    TraceInvalidValues(newValues);
                    throw new ArgumentException("Invalid array parameter values being written for: "
                                                + Name.DisplayName + "\nSee the diagnostic log for more information.");
                }

                PerformArrayWrite(beginIndex, newValues, writeFinished, writeValuesAction, priority, writeLock);
            }
            catch (InvalidOperationException e)
            {
                string failureMessage = string.Format("Write to parameter ({0}) failed: {1}.", _descriptor.Name, e.Message);
                Trace.WriteLine(failureMessage, "Data Access");
                throw new InvalidOperationException(failureMessage, e);
            }
        }

        /// <summary>
        /// Compares only against queued writes, not against _currentWrite.
        /// </summary>
        bool WritesOverlap(uint beginIndex, TextValue[] newValues)
        {
            return _deferredWrites.Any(pendingWrite => pendingWrite.Overlaps(beginIndex, newValues));
        }

        /// <summary>
        /// Joins the values with ", " and trims the last separator. For an empty array the length
        /// becomes negative and ToString throws; the catch then swallows it, so nothing is logged.
        /// </summary>
        private void TraceInvalidValues(TextValue[] invalidValues)
        {
            try
            {
                StringBuilder writeValuesText = new StringBuilder();
                foreach (TextValue value in invalidValues)
                {
                    writeValuesText.Append(value.ToString());
                    writeValuesText.Append(", ");
                }
                Trace.WriteLine(string.Format("Invalid array parameter values being written for {0}. Values requested: {1}",
                    this.Name.DisplayName, writeValuesText.ToString(0, writeValuesText.Length - 2)));
            }
            catch
            {
                //dont propogate any trace errors
            }
        }

        /// <summary>
        /// Copies this parameter's value to the same-named array in another document. If no array
        /// is found, the callback gets false at once. If this parameter is unvalued, it subscribes
        /// and requests a read, and the copy happens when the value arrives.
        /// </summary>
        public void WriteValue(IParameterDocument parameterDocument, WriteFinishedDelegate writeFinished)
        {
            _asychronousWriteParameter = parameterDocument.GetArrayParameter(_descriptor.Name);
            _asychronousWriteFinished = writeFinished;
            if (_asychronousWriteParameter == null)
            {
                Trace.WriteLine(string.Format("Parameter {0} could not be written because it could not be found.", _descriptor.Name));
                writeFinished(false);
            }
            else
            {
                if (IsValued)
                    ValueUpdatedForAsynchronousWrite(this);
                else
                {
                    ValueUpdated += ValueUpdatedForAsynchronousWrite;
                    UpdateValue();
                }
            }
        }

        /// <summary>
        /// Writes the whole array from index 0 and then unsubscribes itself. If no other handler
        /// remains, that unsubscription makes this parameter's cache unvalued. The stored target
        /// and callback are reset, and the cache's change record is cleared.
        /// </summary>
        void ValueUpdatedForAsynchronousWrite(IUpdateValue parameter)
        {
            var values = IsValued ? TextValue.Elements : null;
            _asychronousWriteParameter.WriteValues(0, values, _asychronousWriteFinished);
            ValueUpdated -= ValueUpdatedForAsynchronousWrite;
            _asychronousWriteParameter = null;
            _asychronousWriteFinished = null;
            _arrayParameterValueCache.ClearChanges();
        }

        /// <summary>
        /// Goes through the cache's WriteValues at HIGHEST_PRIORITY. WriteValues2 below passes the
        /// caller's priority to the cache's WriteValues2 instead.
        /// </summary>
        public void WriteValues(uint beginIndex, TextValue[] newValues, WriteFinishedDelegate writeFinished, object writeLock = null)
        {
            WriteValues(beginIndex, newValues, writeFinished, _arrayParameterValueCache.WriteValues, ArrayWrite.HIGHEST_PRIORITY, writeLock);
        }

        public void WriteValues2(uint beginIndex, TextValue[] newValues, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
        {
            WriteValues(beginIndex, newValues, writeFinished, _arrayParameterValueCache.WriteValues2, priority, writeLock);
        }

        public bool CanWriteAtomically { get { return _arrayParameterValueCache.CanWriteAtomically; } }

        /// <summary>
        /// Each element is checked against bounds taken from its neighbours within inputValues
        /// itself. Example: [1,3,2] fails at index 1, because its right neighbour 2 caps it below
        /// 3. When the array is not monotonic-restricted, the shared constraint applies to every
        /// element.
        /// </summary>
        public bool AreValuesMonotonic(TextValue inputValues)
        {
            if (!_descriptor.CanParse(inputValues))
                return false;

            for (uint i = 0; i < inputValues.ElementCount; i++)
            {
                if (!BuildWriteConstraint(i, inputValues).IsValid(inputValues.Elements[i]))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// The values are validated against themselves rather than the cache, so the whole array
        /// must be given. It is written at MONOTONIC_WRITE_PRIORITY instead of HIGHEST_PRIORITY,
        /// after the same writable, overlap and authorization checks as any other write.
        /// </summary>
        public void WriteMonotonicValues(TextValue newValues, WriteFinishedDelegate writeFinished, object writeLock = null)
        {
            try
            {
                CheckWriteConstraints(0, newValues.Elements);

                if (!AreValuesMonotonic(newValues))
                {
                    TraceInvalidValues(newValues.Elements);
                    throw new ArgumentException("Invalid array parameter values being written for: " + Name.DisplayName
                                + "\nSee the diagnostic log for more information.");
                }

                PerformArrayWrite(0, newValues.Elements, writeFinished, _arrayParameterValueCache.WriteValues, ArrayWrite.MONOTONIC_WRITE_PRIORITY, writeLock);
            }
            catch (InvalidOperationException e)
            {
                string failureMessage = string.Format("Write to parameter ({0}) failed: {1}.", _descriptor.Name, e.Message);
                Trace.WriteLine(failureMessage, "Data Access");
                throw new InvalidOperationException(failureMessage, e);
            }
        }

        /// <summary>
        /// The checks run in this order: writable, no overlap with a queued write, authorized. Each
        /// failure throws InvalidOperationException, which the callers rewrap.
        /// </summary>
        private void CheckWriteConstraints(uint beginIndex, TextValue[] newValues)
        {
            if (!IsWriteable)
                throw new InvalidOperationException("The parameter is not writable");
            if (WritesOverlap(beginIndex, newValues))
                throw new InvalidOperationException("Write already pending");
            if (IsWriteRestricted)
                throw new InvalidOperationException("Not authorized to write");
        }

        /// <summary>
        /// A failure discards every queued write without calling their callbacks. The caller's
        /// callback runs next. Then either the next queued write starts directly with the same
        /// lock, bypassing the scheduler, or the chain ends and the scheduler is released.
        /// </summary>
        void WriteFinished(ArrayWrite write, object writeLock)
        {
            if (write.Succeeded)
                _valueUpdatedTime = DateTime.Now;
            else
                _deferredWrites.Clear();

            write.IndicateFinished();
            if (_deferredWrites.Count > 0)
            {
                _currentWrite = _deferredWrites.Dequeue();
                _currentWrite.Begin(WriteFinished, writeLock);
            }
            else
            {
                _currentWrite = null;
                _parameterWriteScheduler.WriteFinished(this);
            }
        }

        /// <summary>
        /// Formats the shared constraint, not a per-index one.
        /// </summary>
        public string GetWriteConstraintString(string numberFormat, CultureInfo cultureInfo)
        {
            if (_isDisposed)
                throw new ObjectDisposedException(this.GetType().ToString());
            if (_writeConstraint == null)
                return string.Empty;
            return _writeConstraint.ToString(numberFormat, cultureInfo);
        }

        /// <summary>
        /// Builds the limits for one index from the cached neighbours, so the text changes as the
        /// values change.
        /// </summary>
        public string GetWriteConstraintString(uint valueIndex, string numberFormat, CultureInfo cultureInfo)
        {
            if (_isDisposed)
                throw new ObjectDisposedException(this.GetType().ToString());
            return BuildWriteConstraint(valueIndex, CachedValue).ToString(numberFormat, cultureInfo);
        }

        public IWriteConstraint GetWriteConstraint(uint valueIndex)
        {
            return BuildWriteConstraint(valueIndex, CachedValue);
        }

        /// <summary>
        /// Without the monotonic restriction, every index gets the shared constraint. With it,
        /// index 0 uses the overall minimum and the last index the overall maximum; other indexes
        /// are bounded by their neighbours. A null element at the index uses both overall limits.
        /// Example: [0,10,20,30] at index 2 is bounded by 10 and 30.
        /// </summary>
        IWriteConstraint BuildWriteConstraint(uint valueIndex, TextValue proposedChangedValue)
        {
            if (IsMonotonicRestricted)
            {
                RangeLimitDescriptor minLimit;
                if (valueIndex == 0 || proposedChangedValue[valueIndex] == null)
                    minLimit = new RangeLimitDescriptor(true, ((RangeWriteConstraint)_writeConstraint).Minimum);
                else
                    minLimit = new RangeLimitDescriptor(false, proposedChangedValue[valueIndex - 1]);

                RangeLimitDescriptor maxLimit;
                if (valueIndex == ((IArrayDescriptor)_descriptor.DataTypeDescriptor).Size - 1 || proposedChangedValue[valueIndex] == null)
                    maxLimit = new RangeLimitDescriptor(true, ((RangeWriteConstraint)_writeConstraint).Maximum);
                else
                    maxLimit = new RangeLimitDescriptor(false, proposedChangedValue[valueIndex + 1]);

                return new RangeWriteConstraint(minLimit, maxLimit, NumericDescriptor, null);
            }
            return _writeConstraint;
        }

        public bool IsMultiParameterArray
        {
            get { return _arrayParameterValueCache.IsMultiParameterArray; }
        }

        /// <summary>
        /// Returns null when either side is unvalued. Otherwise it compares element by element over
        /// this array's length. Example: [1,2,3] against [1,5,3] gives [1].
        /// </summary>
        public int[] GetDifferenceIndexes(IArrayParameter otherArray)
        {
            if (!IsValued || !otherArray.IsValued)
                return null;

            TextValue array1 = this.TextValue;
            TextValue array2 = otherArray.TextValue;
            var differenceIndexes = new List<int>();

            for (int x = 0; x < array1.ElementCount; x++)
                if (!array1[x].Equals(array2[x]))
                    differenceIndexes.Add(x);

            return differenceIndexes.ToArray();
        }

        /// <summary>
        /// This method and the three below apply numeric-descriptor arithmetic to the cached
        /// user-form element. They return a formatted string and leave the cache unchanged.
        /// </summary>
        public string GetAddedValue(uint valueIndex, TextValue addValue, string numberFormat, CultureInfo cultureInfo)
        {
            return NumericDescriptor.Add(CachedElementValue(valueIndex), numberFormat, cultureInfo, addValue);
        }

        public string GetSubtractedValue(uint valueIndex, TextValue subtractValue, string numberFormat, CultureInfo cultureInfo)
        {
            return NumericDescriptor.Subtract(CachedElementValue(valueIndex), numberFormat, cultureInfo, subtractValue);
        }

        public string GetMultipliedValue(uint valueIndex, TextValue multiplyValue, string numberFormat, CultureInfo cultureInfo)
        {
            return NumericDescriptor.Multiply(CachedElementValue(valueIndex), numberFormat, cultureInfo, multiplyValue);
        }

        public string GetDividedValue(uint valueIndex, TextValue divideValue, string numberFormat, CultureInfo cultureInfo)
        {
            return NumericDescriptor.Divide(CachedElementValue(valueIndex), numberFormat, cultureInfo, divideValue);
        }

        private TextValue CachedElementValue(uint index)
        {
            return ArrayDescriptor.DeviceToUser(_arrayParameterValueCache.TextValue[index], null, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Casts the same data type descriptor as ArrayDescriptor below; the cast throws if the
        /// type does not implement that interface.
        /// </summary>
        INumericDescriptor NumericDescriptor { get { return (INumericDescriptor)_descriptor.DataTypeDescriptor; } }

        #endregion

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        IArrayDescriptor ArrayDescriptor { get { return (IArrayDescriptor)_descriptor.DataTypeDescriptor; } }

        public string[] GetMatchingValues(Regex regex)
        {
            return new string[0];
        }

        #region IBasicOrArrayParameter

        /// <summary>
        /// ValueUpdatedForAsynchronousWrite clears this through the cache's ClearChanges.
        /// </summary>
        public bool HasChanges
        {
            get { return _arrayParameterValueCache.HasChanges; }
        }

        /// <summary>
        /// When the last handler is removed, the cache subscription is dropped too.
        /// </summary>
        public event Action<IParameter> Changed
        {
            add
            {
                _changed += value;
                // The cache is hooked once, whatever the number of handlers.
                _arrayParameterValueCache.Changed -= SignalChanged;
                _arrayParameterValueCache.Changed += SignalChanged;
            }
            remove
            {
                _changed -= value;
                if (_changed == null)
                    _arrayParameterValueCache.Changed -= SignalChanged;
            }
        }

        /// <summary>
        /// Forwards the cache's signal with this parameter as the argument.
        /// </summary>
        void SignalChanged()
        {
            if (_changed != null)
                _changed(this);
        }
        #endregion
        #region BeginCurrentWrite

        /// <summary>
        /// A write waits behind the one that is running; otherwise it becomes the current write and
        /// starts when the scheduler lets it. The cache takes the values as the device holds them.
        /// </summary>
        void PerformArrayWrite(uint beginIndex, TextValue[] newValues, WriteFinishedDelegate writeFinished, ArrayWrite.WriteValuesDelegate writeValuesAction,
                                    int priority, object writeLock)
        {
            // Validation happens in user form, while the ArrayWrite carries device-form values.
            var write = new ArrayWrite(beginIndex, ArrayDescriptor.UserToDevice(new TextValue(newValues)).Elements, priority, writeFinished, writeValuesAction);
            // A queued write is later started by WriteFinished without going back through the
            // scheduler.
            if (_currentWrite != null)
            {
                _deferredWrites.Enqueue(write);
                return;
            }
            _currentWrite = write;
            // The scheduler calls BeginCurrentWrite and hands over the lock to use.
            _parameterWriteScheduler.ScheduleWrite(this, BeginCurrentWrite, writeLock);
        }

        /// <summary>
        /// If Begin throws, the scheduler is released and the failure is traced. The finish path
        /// then runs with Succeeded still false, so the caller's callback reports failure and the
        /// queue is emptied.
        /// </summary>
        void BeginCurrentWrite(object newWriteLock)
        {
            try
            {
                _currentWrite.Begin(WriteFinished, newWriteLock);
            }
            catch (Exception e)
            {
                _parameterWriteScheduler.WriteFinished(this);
                Trace.WriteLine(string.Format("Write to parameter ({0}) failed: {1}.", _descriptor.Name, e.Message), "Data Access");
                WriteFinished(_currentWrite, newWriteLock);
            }
        }
        #endregion
    }

    /// <summary>
    /// Carries one write's start index, device-form values, priority and callbacks, and relays
    /// completion back to its owner.
    /// </summary>
    class ArrayWrite
    {
        /// <summary>
        /// Matches the cache's WriteValues and WriteValues2, which ArrayParameter passes in as the
        /// write action.
        /// </summary>
        public delegate void WriteValuesDelegate(uint beginIndex, TextValue[] values, WriteFinishedDelegate writeFinished, int priority, object writeLock);

        /// <summary>
        /// Used by WriteValues; WriteMonotonicValues uses the next constant and WriteValues2 takes
        /// the caller's priority.
        /// </summary>
        public const int HIGHEST_PRIORITY = 1;
        public const int MONOTONIC_WRITE_PRIORITY = 250;    //it is ok to write values that validate because of monotonicity at interactive priorities

        readonly uint _beginIndex;
        readonly TextValue[] _newValues;
        readonly WriteFinishedDelegate _writeFinished;
        readonly WriteValuesDelegate _write;
        readonly int _priority;
        Action<ArrayWrite, object> _finished;
        object _writeLock;

        public ArrayWrite(uint beginIndex, TextValue[] newValues, int priority, WriteFinishedDelegate writeFinished, WriteValuesDelegate write)
        {
            _beginIndex = beginIndex;
            _newValues = newValues;
            _writeFinished = writeFinished;
            _write = write;
            _priority = priority;
        }

        /// <summary>
        /// Both ranges are inclusive, and they overlap when either start lies inside the other.
        /// Example: an existing write at 2 with 3 values covers 2..4. A new start at 4 overlaps it;
        /// a start at 5 does not.
        /// </summary>
        public bool Overlaps(uint beginIndex, TextValue[] newValues)
        {
            return beginIndex >= _beginIndex && beginIndex <= _beginIndex + _newValues.Length - 1 ||
                _beginIndex >= beginIndex && _beginIndex <= beginIndex + newValues.Length - 1;
        }

        /// <summary>
        /// The finish handler and lock are stored before the call, so they are ready even if the
        /// cache completes the write before returning.
        /// </summary>
        public void Begin(Action<ArrayWrite, object> finished, object writeLock)
        {
            _finished = finished;
            _writeLock = writeLock;
            _write(_beginIndex, _newValues, Finished, _priority, writeLock);
        }

        /// <summary>
        /// Records the result and passes the lock saved at Begin back to the owner.
        /// </summary>
        private void Finished(bool succeeded)
        {
            Succeeded = succeeded;
            _finished(this, _writeLock);
        }

        public bool Succeeded { get; private set; }

        /// <summary>
        /// The caller's callback is optional; a null one is skipped.
        /// </summary>
        public void IndicateFinished()
        {
            if (_writeFinished != null)
                _writeFinished(Succeeded);
        }
    }
}
