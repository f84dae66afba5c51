/*
 * Contract for the store behind a logic manager parameter: its LogicManagerValue, change tracking,
 * restriction checks, a prioritized write and abort calls.
 */
using System;
using Obtanix.Sid;

namespace Obtanix.DataAccess
{
    public interface ILogicManagerParameterValueCache : IUpdateValue
    {
        LogicManagerValue Value { get; }

        bool IsReadRestricted { get; }

        bool IsWriteRestricted { get; }

        bool HasChanges { get; }

        void ClearChanges();

        event Action Changed;

        void BeUnvalued();

        void WriteValue(LogicManagerValue value, WriteFinishedDelegate writefinished, int priority);

        bool IsWriting { get; }

        void AbortReadRequest();

        void AbortWriteRequest();
    }
}
