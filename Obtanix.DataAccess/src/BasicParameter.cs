/*
 * Wraps one value cache and its descriptor as a parameter of a document. Reads go straight to the
 * cache. Its ValueUpdated and Changed events are re-raised with this parameter as sender, and the
 * cache is hooked only while this class has handlers. A write is first checked here: it must be
 * writable, authorised, parsable and within the write constraint. It is then handed to the
 * document's write scheduler, which runs it on the cache, and the callback given to the cache
 * tells the scheduler the write ended before calling the caller's own. The write constraint is
 * built from the descriptor at construction and again after JSON deserialization, which restores
 * only the descriptor and the cache.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Obtanix.DataAccess.Formatters;
using Obtanix.DataAccess.Serialization;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// A parameter with one value, held by its value cache. Writes are checked against the data
    /// type and the write constraint, and wait for the document's write scheduler.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class BasicParameter : IBasicParameter, INumericParameter
    {
        /// <summary>
        /// Only the descriptor and the value cache are serialized; the document and the constraint
        /// are rebuilt in Deserialized.
        /// </summary>
        [JsonProperty(PropertyName = "Descriptor")]
        private readonly ParameterDescriptor _descriptor;

        [JsonProperty(PropertyName = "ValueCache")]
        private readonly IBasicParameterValueCache _valueCache;

        /// <summary>
        /// Not serialized and may be null, in which case writes run at once without a scheduler.
        /// </summary>
        private IParameterDocument _parameterDocument;
        /// <summary>
        /// The initialiser gives the private JSON constructor a constraint to hold until
        /// Deserialized replaces it.
        /// </summary>
        private IWriteConstraint _writeConstraint = NullWriteConstraint.SINGLETON;
        /// <summary>
        /// Handlers of ValueUpdated; while this is null, the cache's event is not hooked.
        /// </summary>
        private Action<IUpdateValue> _valueUpdatedDelegate;
        private event Action<IParameter> _changed;

        public BasicParameter(IBasicParameterValueCache valueCache, ParameterDescriptor descriptor, IParameterDocument parameterDocument)
        {
            _valueCache = valueCache;
            _descriptor = descriptor;
            _parameterDocument = parameterDocument;
            _writeConstraint = CreateWriteConstraint(parameterDocument, descriptor);
        }

        [JsonConstructor]
        private BasicParameter()
        {
        }

        [OnDeserialized]
        private void Deserialized(StreamingContext context)
        {
            // The document comes from the serialization context's temporary store. Any other kind
            // of context leaves it null, so the constraint is built without a document and later
            // writes skip the scheduler.
            _parameterDocument = (context.Context as DocumentSerializationContext)?.RetrieveTemporary(null, "IParameterDocument") as IParameterDocument;
            _writeConstraint = CreateWriteConstraint(_parameterDocument, _descriptor);
        }

        /// <summary>
        /// Texts are checked against the descriptor's string rules; values of a type with an order
        /// and both limits, against the range; anything else is not constrained.
        /// </summary>
        public static IWriteConstraint CreateWriteConstraint(IParameterDocument parameterDocument, ParameterDescriptor descriptor)
        {
            // Strings are tested first, so a string type gets string rules even when the
            // descriptor also has limits.
            if (descriptor.DataTypeDescriptor is StringDescriptor stringDescriptor)
            {
                return new StringWriteConstraint(stringDescriptor);
            }
            // Both limits are needed: a descriptor with only a Minimum, for example, falls through
            // to no constraint.
            if (descriptor.Minimum != null && descriptor.Maximum != null && descriptor.DataTypeDescriptor is IFormatDescriptor)
            {
                return new RangeWriteConstraint(descriptor, parameterDocument);
            }
            return NullWriteConstraint.SINGLETON;
        }

        public ParameterDescriptor Descriptor => _descriptor;
        public ParameterName Name => _descriptor.Name;
        public IWriteConstraint WriteConstraint => _writeConstraint;
        public string WriteConstraintString => _writeConstraint.ToString();
        public uint NonVolatileGroupId => _descriptor.NonVolatileGroupId;
        public bool IsDerived => false;
        public bool IsHidden => _descriptor.IsHidden;
        public bool IsWriteable => !_descriptor.IsReadOnly;
        public bool IsWriting => _valueCache.IsWriting;
        public bool IsValued => _valueCache.IsValued;
        public bool IsReadRestricted => _valueCache.IsReadRestricted;
        public bool IsWriteRestricted => _valueCache.IsWriteRestricted;
        public bool HasChanges => _valueCache.HasChanges;
        public TextValue TextValue => _valueCache.TextValue;
        public bool IsDifferentFromInitialValue => !TextValue.Equals(_descriptor.InitialValue);

        public string Units
        {
            get { return _descriptor.Units; }
            // Writes to the descriptor, which Clone shares, so new units show on every clone too.
            set { _descriptor.Units = value; }
        }

        public ISession Session
        {
            get { return _valueCache.Session; }
            set { _valueCache.Session = value; }
        }

        public DateTime ValueUpdatedTime
        {
            get { return _valueCache.ValueUpdatedTime; }
            set { _valueCache.ValueUpdatedTime = value; }
        }

        public string GetWriteConstraintString(string numberFormat, CultureInfo cultureInfo)
        {
            return _writeConstraint.ToString(numberFormat, cultureInfo);
        }

        public string ValueAsString(string numberFormat, CultureInfo cultureInfo)
        {
            return Format(TextValue, numberFormat, cultureInfo);
        }

        public IBasicParameter Clone()
        {
            // Only the cache is cloned. The descriptor and document are shared, and the
            // constructor builds the constraint again.
            return new BasicParameter(_valueCache.Clone(), _descriptor, _parameterDocument);
        }

        public bool IsValidValue(TextValue inputValue)
        {
            // A value must both parse for the data type and pass the write constraint.
            return _descriptor.CanParse(inputValue) && _writeConstraint.IsValid(inputValue);
        }

        public bool IsValidPartialValue(TextValue inputValue)
        {
            return _descriptor.IsPartialInputValid(inputValue);
        }

        public void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, object writeLock = null)
        {
            WriteValue(value, writeFinished, BasicParameterValueCache.DefaultPriority, writeLock);
        }

        public void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
        {
            // The checks throw before anything is scheduled, so a rejected value never reaches the
            // cache and the callback is not called.
            CheckWrite(value);
            // The scheduler hands the lock it holds to the write as lockHeld, and that lock is
            // passed on to the cache.
            ScheduleWrite(lockHeld => _valueCache.WriteValue(value, WriteFinished(writeFinished), priority, lockHeld), writeLock);
        }

        public void WriteValue2(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
        {
            // Same checks and scheduling as WriteValue; only the cache's WriteValue2 is called
            // instead.
            CheckWrite(value);
            ScheduleWrite(lockHeld => _valueCache.WriteValue2(value, WriteFinished(writeFinished), priority, lockHeld), writeLock);
        }

        /// <summary>Writes this parameter's value, read first when there is none, to the same parameter of the other document.</summary>
        public void WriteValue(IParameterDocument parameterDocument, WriteFinishedDelegate writeFinished)
        {
            // The target is looked up by descriptor, so the other document must hold the same
            // parameter.
            var target = parameterDocument.Parameter(_descriptor);
            if (target == null)
            {
                // A missing target is traced and reported as a failure at once, without an
                // exception.
                Trace.WriteLine(string.Format("Parameter {0} could not be written because it could not be found.", _descriptor.Name));
                writeFinished(false);
                return;
            }
            Action<IUpdateValue> valueUpdated = null;
            // The handler unsubscribes itself first so that it runs once. It then writes the value
            // if the update left one, and reports failure otherwise, for example after a failed
            // read.
            valueUpdated = updated =>
            {
                ValueUpdated -= valueUpdated;
                if (IsValued)
                {
                    target.WriteValue(TextValue, writeFinished);
                }
                else
                {
                    writeFinished(false);
                }
            };
            if (IsValued)
            {
                // Already valued, so the handler is called directly; its removal of a handler that
                // was never subscribed does nothing.
                valueUpdated(this);
            }
            else
            {
                // Subscribed before the read is asked for, so that a read that finishes at once is
                // not missed.
                SubscribeValueUpdatedNoImmediateCallback(valueUpdated);
                UpdateValue();
            }
        }

        public void AbortWriteRequest()
        {
            _valueCache.AbortWriteRequest();
        }

        public void UpdateValue()
        {
            _valueCache.UpdateValue();
        }

        public void UpdateValue(int priority)
        {
            _valueCache.UpdateValue(priority);
        }

        /// <summary>A new handler is called at once when there is a value already.</summary>
        public event Action<IUpdateValue> ValueUpdated
        {
            add
            {
                // A handler already in the list is ignored, so adding it twice neither doubles its
                // calls nor calls it again at once.
                if (_valueUpdatedDelegate != null && Array.IndexOf(_valueUpdatedDelegate.GetInvocationList(), value) >= 0)
                {
                    return;
                }
                _valueUpdatedDelegate += value;
                // The first handler hooks the cache; later handlers ride on that one subscription.
                if (_valueUpdatedDelegate.GetInvocationList().Length == 1)
                {
                    _valueCache.ValueUpdated += CacheValueUpdated;
                }
                if (_valueCache.IsValued)
                {
                    // Called for the new handler only, not for the ones already subscribed.
                    value(this);
                }
            }
            remove
            {
                _valueUpdatedDelegate -= value;
                // When the last handler leaves, the cache is unhooked, so an unwatched parameter
                // keeps no subscription on it.
                if (_valueUpdatedDelegate == null)
                {
                    _valueCache.ValueUpdated -= CacheValueUpdated;
                }
            }
        }

        /// <summary>
        /// Unlike the event's add, this neither skips a handler already present nor calls it at
        /// once. It hooks the cache only when it adds the first handler.
        /// </summary>
        public void SubscribeValueUpdatedNoImmediateCallback(Action<IUpdateValue> valueUpdated)
        {
            if (_valueUpdatedDelegate == null)
            {
                _valueCache.ValueUpdated += CacheValueUpdated;
            }
            _valueUpdatedDelegate += valueUpdated;
        }

        public event Action<IParameter> Changed
        {
            add
            {
                _changed += value;
                // The cache is hooked once, whatever the number of handlers.
                _valueCache.Changed -= CacheChanged;
                _valueCache.Changed += CacheChanged;
            }
            remove
            {
                _changed -= value;
                // The cache is unhooked only when the last handler has gone.
                if (_changed == null)
                    _valueCache.Changed -= CacheChanged;
            }
        }

        public void AddToPollingGroup(IParameterPollingGroup pollingGroup, object user)
        {
            pollingGroup.Add(this, user);
        }

        public void RemoveFromPollingGroup(IParameterPollingGroup pollingGroup, object user)
        {
            pollingGroup.Remove(this, user);
        }

        public void Export(IExportFormatter formatter, string numberFormat, CultureInfo cultureInfo)
        {
            formatter.RenderBasicParameter(Name, ValueAsString(numberFormat, cultureInfo), Units);
        }

        public bool HasSameValueAs(IParameter otherParam)
        {
            // Only basic parameters compare; a parameter of any other kind never has the same
            // value.
            return otherParam is IBasicParameter other && TextValue.Equals(other.TextValue);
        }

        public bool IsComparableTo(IParameter otherParam)
        {
            return otherParam is IBasicParameter;
        }

        public string[] GetMatchingValues(Regex regex)
        {
            // No value gives an empty array, not null.
            return IsValued ? TextValue.GetMatches(regex) : new string[0];
        }

        public override string ToString()
        {
            return _descriptor.Name.DisplayName;
        }

        #region INumericParameter Implementation

        /// <summary>As the data type shows values; texts of other types as they are.</summary>
        public string Format(TextValue value, string numberFormat, CultureInfo cultureInfo)
        {
            // Types without IFormatDescriptor ignore the number format and the culture.
            return _descriptor.DataTypeDescriptor is IFormatDescriptor format ? format.Format(value, numberFormat, cultureInfo) : value.AsString();
        }

        /// <summary>The value raised by the percentage, or the maximum the constraint allows.</summary>
        public string GetIncrementedValue(string numberFormat, CultureInfo cultureInfo, uint incrementPercentage)
        {
            // DataTypeAsNumeric is evaluated before NumericValue, so a non-numeric type is
            // reported ahead of a missing or non-numeric value.
            var incremented = DataTypeAsNumeric.Increment(NumericValue, numberFormat, cultureInfo, incrementPercentage);
            // If the raised text fails the constraint, for example by going above a maximum of
            // 100, the result is the constraint's Maximum in the same format. An increment
            // therefore never leaves the range upward.
            return _writeConstraint.IsValid(new TextValue(incremented, cultureInfo)) ? incremented : DataTypeAsNumeric.Format(_writeConstraint.Maximum, numberFormat, cultureInfo);
        }

        public string GetDecrementedValue(string numberFormat, CultureInfo cultureInfo, uint decrementPercentage)
        {
            var decremented = DataTypeAsNumeric.Decrement(NumericValue, numberFormat, cultureInfo, decrementPercentage);
            // Mirrors the increment: a lowered text outside the constraint is replaced by the
            // constraint's Minimum.
            return _writeConstraint.IsValid(new TextValue(decremented, cultureInfo)) ? decremented : DataTypeAsNumeric.Format(_writeConstraint.Minimum, numberFormat, cultureInfo);
        }

        public string GetAddedValue(TextValue addValue, string numberFormat, CultureInfo cultureInfo)
        {
            // Addition and the other arithmetic below are not held to the constraint; CheckWrite
            // rejects an out-of-range result when it is written.
            return DataTypeAsNumeric.Add(NumericValue, numberFormat, cultureInfo, addValue);
        }

        public string GetSubtractedValue(TextValue subtractValue, string numberFormat, CultureInfo cultureInfo)
        {
            return DataTypeAsNumeric.Subtract(NumericValue, numberFormat, cultureInfo, subtractValue);
        }

        public string GetMultipliedValue(TextValue multiplyValue, string numberFormat, CultureInfo cultureInfo)
        {
            return DataTypeAsNumeric.Multiply(NumericValue, numberFormat, cultureInfo, multiplyValue);
        }

        public string GetDividedValue(TextValue divideValue, string numberFormat, CultureInfo cultureInfo)
        {
            return DataTypeAsNumeric.Divide(NumericValue, numberFormat, cultureInfo, divideValue);
        }

        /// <summary>
        /// Throws for data types that are not numeric, naming the parameter.
        /// </summary>
        private INumericDescriptor DataTypeAsNumeric =>
            _descriptor.DataTypeDescriptor as INumericDescriptor
            ?? throw new InvalidOperationException(string.Format("Parameter {0} does not support numeric operations.", _descriptor.Name));

        private TextValue NumericValue
        {
            get
            {
                var value = TextValue;
                // Having no value throws, just as a non-numeric value does.
                if (value == null || !value.IsNumeric)
                {
                    throw new InvalidOperationException("Can't perform operation on non-numeric value.");
                }
                return value;
            }
        }

        #endregion INumericParameter Implementation

        private void CheckWrite(TextValue value)
        {
            // Checks run in order: writable, then authorised, then valid. The first check to fail
            // decides the type of exception.
            if (!IsWriteable)
            {
                throw new InvalidOperationException("The parameter is not writable");
            }
            if (IsWriteRestricted)
            {
                throw new InvalidOperationException("Not authorized to write");
            }
            if (!IsValidValue(value))
            {
                throw new ArgumentException("Invalid value being written for: " + Name.DisplayName);
            }
        }

        /// <summary>The write runs when the document's scheduler lets it; without a document, at once.</summary>
        private void ScheduleWrite(Action<object> write, object writeLock)
        {
            // Without a document or a scheduler, the write runs on this thread and still gets the
            // lock the caller passed.
            if (_parameterDocument?.ParameterWriteScheduler == null)
            {
                write(writeLock);
                return;
            }
            _parameterDocument.ParameterWriteScheduler.ScheduleWrite(this, write, writeLock);
        }

        private WriteFinishedDelegate WriteFinished(WriteFinishedDelegate writeFinished)
        {
            return succeeded =>
            {
                // The scheduler hears of the end before the caller's callback runs; the caller's
                // callback may be null.
                _parameterDocument?.ParameterWriteScheduler?.WriteFinished(this);
                writeFinished?.Invoke(succeeded);
            };
        }

        private void CacheValueUpdated(IUpdateValue cache)
        {
            // Handlers receive this parameter, not the cache.
            _valueUpdatedDelegate?.Invoke(this);
        }

        private void CacheChanged()
        {
            _changed?.Invoke(this);
        }
    }
}
