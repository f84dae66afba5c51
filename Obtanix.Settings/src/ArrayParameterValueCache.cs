/*
 * Holds an array parameter's whole value as one TextValue of elements in a settings file, with no
 * device behind it. Reads take an element from the held value. Writes build a full new element
 * array and hand it to the base class's Write, so a write of a few elements still replaces the
 * value as a whole.
 */
using Newtonsoft.Json;
using Obtanix.DataAccess;
using Obtanix.Sid;

namespace Obtanix.Settings
{
    /// <summary>
    /// The values of an array parameter in a settings file; a write replaces the elements it
    /// covers.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ArrayParameterValueCache : SettingsValueCache<TextValue>, IArrayParameterValueCache
    {
        public ArrayParameterValueCache(TextValue value) : base(value)
        {
        }

        public TextValue TextValue
        {
            get { return _value; }
            // Assigning here replaces the value directly, without going through Write or calling
            // any write-finished delegate.
            set { _value = value; }
        }

        public virtual bool IsMultiParameterArray => false;

        public bool CanWriteAtomically => true;

        public TextValue GetElementValue(uint index)
        {
            return _value[index];
        }

        public void WriteValues(uint beginIndex, TextValue[] newValues, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
        {
            // The elements are cloned so the held value stays untouched until Write. For example,
            // elements [a, b, c, d] with beginIndex 1 and newValues [x, y] give [a, x, y, d].
            // priority and writeLock are not used.
            var values = (TextValue[])_value.Elements.Clone();
            newValues.CopyTo(values, beginIndex);
            Write(new TextValue(values), writeFinished);
        }

        public void WriteValues2(uint beginIndex, TextValue[] newValues, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
        {
            // Behaves exactly as WriteValues.
            WriteValues(beginIndex, newValues, writeFinished, priority, writeLock);
        }
    }
}
