/*
 * Contract for the value store behind a basic parameter: current value, writes, cloning, change
 * tracking and read or write restriction.
 */
using System;
using Obtanix.Sid;

namespace Obtanix.DataAccess
{
    public interface IBasicParameterValueCache : IUpdateValue
    {
        TextValue TextValue { get; }

        void BeUnvalued();

        void AbortReadRequest();

        void AbortWriteRequest();

        bool IsWriting { get; }

        void WriteValue(TextValue value, WriteFinishedDelegate writeFinished);

        void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock = null);

        IBasicParameterValueCache Clone();

        void WriteValue2(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock = null);

        bool HasChanges { get; }

        void ClearChanges();

        event Action Changed;

        bool IsReadRestricted { get; }

        bool IsWriteRestricted { get; }

        bool IsValued { get; }
        /// <summary>
        /// Public so that a reader can hand in the outcome of a read; the callers shown pass null
        /// together with succeeded set to false.
        /// </summary>
        void ReadValueFinished(bool succeeded, TextValue value);
    }
}
