/*
 * Defines the contract shared by all device parameters. It covers status flags, write state,
 * membership in polling groups, export through a formatter, and comparison and regex search across
 * values. ParameterStatus is a flags enum, so one value can hold several conditions at once.
 */
using Obtanix.DataAccess.Formatters;
using Obtanix.Sid.Descriptors;
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Obtanix.Utility;
using Obtanix.Sid;

namespace Obtanix.DataAccess
{
    public delegate void MessageExchangedFinishedDelegate(IMessageExchange sender, DataStream dataStream);

    /// <summary>
    /// Connected is 0, meaning no flag is set. For example, Disconnected | ValueUnavailable is 17.
    /// Test other states with bit masks, not equality.
    /// </summary>
    [Flags]
    public enum ParameterStatus
    {
        Connected = 0,
        Disconnected = 1,
        ParameterNotFound = 2,
        NotReadAuthorized = 4,
        NotWriteAuthorized = 8,
        ValueUnavailable = 16,
        ParameterIncompatible = 32,
        WriteInProgress = 64
    }

    public interface IParameter
    {
        ParameterName Name { get; }
        bool IsWriteable { get; }
        bool IsWriting { get; }
        bool IsValued { get; }
        bool IsReadRestricted { get; }
        bool IsWriteRestricted { get; }
        bool IsHidden { get; }
        bool HasChanges { get; }
        bool IsDifferentFromInitialValue { get; }
        event Action<IParameter> Changed;

        /// <summary>
        /// Adding and removing both take a user object with the group, so one parameter can be
        /// registered by several users.
        /// </summary>
        void AddToPollingGroup(IParameterPollingGroup pollingGroup, object user);
        void RemoveFromPollingGroup(IParameterPollingGroup pollingGroup, object user);
        void WriteValue(IParameterDocument parameterDocument, WriteFinishedDelegate writeFinished);
        void AbortWriteRequest();
        /// <summary>
        /// Formats its own values with numberFormat and cultureInfo, then passes the strings to the
        /// formatter's render method for its type.
        /// </summary>
        void Export(IExportFormatter formatter, string numberFormat, CultureInfo cultureInfo);
        bool HasSameValueAs(IParameter otherParam);
        /// <summary>
        /// IsComparableTo and HasSameValueAs are separate checks: whether two parameters can be
        /// compared, and whether their values match.
        /// </summary>
        bool IsComparableTo(IParameter otherParam);
        string[] GetMatchingValues(Regex regex);
    }

}
