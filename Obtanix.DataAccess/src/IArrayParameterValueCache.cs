/*
 * Contract for the local store behind an array parameter: whole-array and per-element values,
 * range writes from a begin index, change tracking with a Changed event, and checks for read and
 * write restrictions.
 */
using System;
using Obtanix.Sid;

namespace Obtanix.DataAccess
{
    public interface IArrayParameterValueCache : IUpdateValue
    {
        /// <summary>
        /// The whole array as one TextValue; GetElementValue reads a single element by index.
        /// </summary>
        TextValue TextValue { get; set; }

        TextValue GetElementValue(uint index);

        void BeUnvalued();

        void AbortReadRequest();

        void AbortWriteRequest();

        bool IsWriting { get; }

        bool CanWriteAtomically { get; }

        void WriteValues(uint beginIndex, TextValue[] newValues, WriteFinishedDelegate writeFinished, int priority, object writeLock = null);

        void WriteValues2(uint beginIndex, TextValue[] newValues, WriteFinishedDelegate writeFinished, int priority, object writeLock = null);

        bool HasChanges { get; }

        void ClearChanges();

        event Action Changed;

        bool IsReadRestricted { get; }

        bool IsWriteRestricted { get; }

        bool IsMultiParameterArray { get; }

        bool IsValued { get; }
    }
}
