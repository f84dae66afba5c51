/*
 * Wraps a logic manager value cache as a document parameter whose value is a LogicManagerValue
 * object rather than text. Writes accept only that type and are handed to the write scheduler,
 * which is taken from the document at construction or deserialization. They run on the cache with
 * a callback that tells the scheduler the write ended before calling the caller's own. The cache's
 * ValueUpdated is hooked for the object's whole life and re-raised with this parameter as sender,
 * while Changed is hooked only while it has handlers.
 */
using System;
using System.Globalization;
using System.Linq;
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
    /// A logic manager setting: its value, a LogicManagerValue, is held by its value cache and is
    /// replaced as a whole on each write, which waits for the document's write scheduler.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class LogicManagerParameter : ILogicManagerParameter
    {
        [JsonProperty(PropertyName = "Descriptor")]
        private readonly LogicManagerDescriptor _descriptor;

        [JsonProperty(PropertyName = "ValueCache")]
        private readonly ILogicManagerParameterValueCache _valueCache;

        /// <summary>
        /// Taken from the document once; a null document or scheduler makes writes go straight to
        /// the cache.
        /// </summary>
        private ParameterWriteScheduler _parameterWriteScheduler;
        private Action<IUpdateValue> _valueUpdated;
        private Action<IParameter> _changed;

        public LogicManagerParameter(ILogicManagerParameterValueCache valueCache, LogicManagerDescriptor descriptor, IParameterDocument parameterDocument)
        {
            _valueCache = valueCache;
            _descriptor = descriptor;
            _parameterWriteScheduler = parameterDocument?.ParameterWriteScheduler;
            // Hooked for good, unlike Changed, so ValueUpdated handlers hear every update of the
            // cache.
            _valueCache.ValueUpdated += CacheValueUpdated;
        }

        [JsonConstructor]
        private LogicManagerParameter()
        {
        }

        [OnDeserialized]
        private void Deserialized(StreamingContext context)
        {
            // JSON does not run the public constructor, so the hook and the scheduler are set up
            // again here. A context that is not a DocumentSerializationContext leaves no
            // scheduler.
            _valueCache.ValueUpdated += CacheValueUpdated;
            var parameterDocument = (context.Context as DocumentSerializationContext)?.RetrieveTemporary(null, "IParameterDocument") as IParameterDocument;
            _parameterWriteScheduler = parameterDocument?.ParameterWriteScheduler;
        }

        public LogicManagerDescriptor Descriptor => _descriptor;
        public ParameterName Name => _descriptor.Name;
        public bool IsHidden => _descriptor.IsHidden;
        /// <summary>
        /// Always true: there is no read-only flag, and WriteValue checks only the value's type.
        /// </summary>
        public bool IsWriteable => true;
        public bool IsWriting => _valueCache.IsWriting;
        public bool IsValued => _valueCache.Value != null;
        public bool IsReadRestricted => _valueCache.IsReadRestricted;
        public bool IsWriteRestricted => _valueCache.IsWriteRestricted;
        public bool HasChanges => _valueCache.HasChanges;

        /// <summary>A logic manager has no initial value in its SID, so every value counts as set.</summary>
        public bool IsDifferentFromInitialValue => true;

        public object Value
        {
            get { return _valueCache.Value; }
            // Setting starts a write with no callback and does not wait for it; the getter keeps
            // returning the cache's value.
            set { WriteValue(value, null); }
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

        /// <summary>A delay is a number of seconds, zero or more.</summary>
        public bool IsValidDelay(string input, CultureInfo cultureInfo)
        {
            // NumberStyles.Float also allows a sign and an exponent. For example, "1e2" is 100 and
            // valid, while "-1" fails the zero-or-more test.
            return double.TryParse(input, NumberStyles.Float, cultureInfo, out var delay) && delay >= 0;
        }

        /// <summary>Accepts what can still become a delay: nothing yet, or digits with at most one decimal separator.</summary>
        public bool IsValidPartialDelay(string inputValue, CultureInfo cultureInfo)
        {
            var separator = cultureInfo.NumberFormat.NumberDecimalSeparator;
            var parts = inputValue.Split(new[] { separator }, StringSplitOptions.None);
            // An empty input splits into one empty part and is accepted. With a "." separator,
            // "1.5" gives two digit parts and passes, while "1.5.2" gives three parts and fails. A
            // sign fails the digit test.
            return parts.Length <= 2 && parts.All(part => part.All(char.IsDigit));
        }

        public void WriteValue(object value, WriteFinishedDelegate writeFinished, object writeLock = null)
        {
            WriteValue(value, writeFinished, (int)Priority.Default, writeLock);
        }

        public void WriteValue(object value, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
        {
            // Null or any other type throws before scheduling, so the callback is not called.
            var logicManagerValue = value as LogicManagerValue ?? throw new ArgumentException("Invalid value being written for: " + Name.DisplayName);
            WriteFinishedDelegate finished = succeeded =>
            {
                _parameterWriteScheduler?.WriteFinished(this);
                writeFinished?.Invoke(succeeded);
            };
            if (_parameterWriteScheduler == null)
            {
                _valueCache.WriteValue(logicManagerValue, finished, priority);
                return;
            }
            _parameterWriteScheduler.ScheduleWrite(this, lockHeld => _valueCache.WriteValue(logicManagerValue, finished, priority), writeLock);
        }

        /// <summary>Writes this value to the logic manager of the same name in the other document.</summary>
        public void WriteValue(IParameterDocument parameterDocument, WriteFinishedDelegate writeFinished)
        {
            var target = parameterDocument.GetLogicManagerParameter(Name);
            // Unlike the basic parameter, no read is made when there is no value; the write is
            // reported failed at once. The target is found by name, not by descriptor.
            if (target == null || !IsValued)
            {
                writeFinished(false);
                return;
            }
            // The same LogicManagerValue object is passed on; no copy is made here.
            target.WriteValue(Value, writeFinished);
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

        public event Action<IUpdateValue> ValueUpdated
        {
            // There is no duplicate check and no immediate call, so this behaves like
            // SubscribeValueUpdatedNoImmediateCallback.
            add { _valueUpdated += value; }
            remove { _valueUpdated -= value; }
        }

        public void SubscribeValueUpdatedNoImmediateCallback(Action<IUpdateValue> valueUpdated)
        {
            _valueUpdated += valueUpdated;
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

        /// <summary>The value holds no delay fields of its own, so only its logic is rendered.</summary>
        public void Export(IExportFormatter formatter, string numberFormat, CultureInfo cultureInfo)
        {
            // An unvalued parameter renders an empty value text.
            formatter.RenderLogicManagerParameter(Name, IsValued ? _valueCache.Value.ToString() : string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
        }

        public bool HasSameValueAs(IParameter otherParam)
        {
            // The static object.Equals treats two missing values as the same.
            return otherParam is ILogicManagerParameter other && Equals(Value, other.Value);
        }

        public bool IsComparableTo(IParameter otherParam)
        {
            return otherParam is ILogicManagerParameter;
        }

        public string[] GetMatchingValues(Regex regex)
        {
            // Only the value's field texts are searched; no value gives an empty array.
            return IsValued ? _valueCache.Value.FieldTexts.Where(text => regex.IsMatch(text)).ToArray() : new string[0];
        }

        public override string ToString()
        {
            return _descriptor.Name.DisplayName;
        }

        private void CacheValueUpdated(IUpdateValue cache)
        {
            // Handlers receive this parameter as the updated object, not the cache.
            _valueUpdated?.Invoke(this);
        }

        private void CacheChanged()
        {
            _changed?.Invoke(this);
        }
    }
}
