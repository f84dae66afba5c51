using System;
using Newtonsoft.Json;
using Obtanix.DataAccess;

namespace Obtanix.Settings
{
    /// <summary>
    /// The value of one parameter as a settings file holds it. No device is behind it: a read
    /// reports the value at once, a write takes the new value at once, and nothing is restricted.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class SettingsValueCache<T> : IUpdateValue where T : class
    {
        [JsonProperty(PropertyName = "Value")]
        protected T _value;

        protected SettingsValueCache(T value)
        {
            _value = value;
        }

        public event Action<IUpdateValue> ValueUpdated;
        public event Action Changed;

        public ISession Session { get; set; }
        public DateTime ValueUpdatedTime { get; set; }
        public bool IsValued => _value != null;
        public bool IsWriting => false;
        public bool HasChanges { get; private set; }
        public bool IsReadRestricted => false;
        public bool IsWriteRestricted => false;

        public void SubscribeValueUpdatedNoImmediateCallback(Action<IUpdateValue> valueUpdated)
        {
            ValueUpdated += valueUpdated;
        }

        public void UpdateValue()
        {
            ValueUpdated?.Invoke(this);
        }

        public void UpdateValue(int priority)
        {
            ValueUpdated?.Invoke(this);
        }

        /// <summary>The file's value is its only copy, with nothing to read it back from, so it stays.</summary>
        public void BeUnvalued()
        {
        }

        public void AbortReadRequest()
        {
        }

        public void AbortWriteRequest()
        {
        }

        public void ClearChanges()
        {
            HasChanges = false;
            Changed?.Invoke();
        }

        protected void Write(T value, WriteFinishedDelegate writeFinished)
        {
            _value = value;
            ValueUpdatedTime = DateTime.Now;
            HasChanges = true;
            Changed?.Invoke();
            writeFinished?.Invoke(true);
            ValueUpdated?.Invoke(this);
        }
    }
}
