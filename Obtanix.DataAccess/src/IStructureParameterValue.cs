/*
 * Caches the value of a structure parameter. It refreshes like any IUpdateValue, can be written
 * with an int priority, have reads and writes aborted, track and clear changes, and be reset to
 * unvalued. IStructure exposes a structure's value as an array of TextValue.
 */
using System;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    public interface IStructureParameterValueCache : IUpdateValue
    {
        bool IsWriting { get; }
        void BeUnvalued();
        /// <summary>
        /// The write reports through WriteFinishedDelegate, and its priority is a plain int.
        /// </summary>
        void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, int priority);
        void AbortReadRequest();
        void AbortWriteRequest();
        bool HasChanges { get; }
        void ClearChanges();
        event Action Changed;
        bool IsReadRestricted { get; }
        bool IsWriteRestricted { get; }
        TextValue TextValue { get; }
        bool IsValued { get; }
    }

    public interface IStructure
    {
        TextValue[] Value { get; }
    }
}
