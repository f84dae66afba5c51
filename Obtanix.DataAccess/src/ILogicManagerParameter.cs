/*
 * Contract for a logic manager parameter whose value is an untyped object. It adds delay
 * validation against a culture and two write overloads, one with a priority and one without.
 */
using System;
using System.Globalization;
using Obtanix.Sid;

namespace Obtanix.DataAccess
{
    public interface ILogicManagerParameter : IUpdateValue, IParameter
    {
        LogicManagerDescriptor Descriptor { get; }

        bool IsValidDelay(String input, CultureInfo cultureInfo);

        bool IsValidPartialDelay(String inputValue, CultureInfo cultureInfo);

        void WriteValue(object value, WriteFinishedDelegate writeFinished, object writeLock = null);

        void WriteValue(object value, WriteFinishedDelegate writeFinished, int priority, object writeLock = null);

        object Value { get; set; }
    }
}
