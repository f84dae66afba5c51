/*
 * Defines the per-session set of parameters, found by name, descriptor or function, with
 * asynchronous operations on them: saving values, locking IO and writing to another document. Long
 * operations report back through callbacks, not return values. These include prompts to enable or
 * confirm a step before it goes ahead. Settings are obtained separately for reading and for
 * writing.
 */
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using System;

namespace Obtanix.DataAccess
{
    public delegate void SaveSettingDelegate(bool successful, ParameterName settingName);
    public delegate void WriteFinishedDelegate(bool succeeded);
    /// <summary>
    /// On completion, a read reports both success and the value it obtained as a TextValue.
    /// </summary>
    public delegate void ReadValueFinishedDelegate(bool succeeded, TextValue value);
    public delegate void SaveFailedDelegate(string failure);
    /// <summary>
    /// Reports the outcome of one setting write together with that setting's name, so each setting
    /// in a batch can be tracked. Skipped is its own result, distinct from Success and Failure.
    /// </summary>
    public delegate void WriteSettingDelegate(WriteSettingResult result, ParameterName settingName);
    public enum WriteSettingResult { Success, Failure, Skipped }

    public interface IParameterDocument : IDisposable
    {
        IBasicParameter Parameter(ParameterName paramName);
        IBasicParameter Parameter(ParameterDescriptor pd);
        /// <summary>
        /// Function parameters are found by function and parameter name together, with the function
        /// given either by name or by descriptor.
        /// </summary>
        IBasicParameter FunctionParameter(ParameterName functionName, ParameterName paramName);
        IBasicParameter FunctionParameter(IFunctionDescriptor functionDescriptor, ParameterName paramName);
        /// <summary>
        /// A bit field needs two descriptors: the bit and the bit vector that holds it.
        /// </summary>
        BitFieldParameter GetBitFieldParameter(ParameterDescriptor bitDescriptor, ParameterDescriptor bitVectorDescriptor);
        IFunctionDescriptor FunctionDescriptor(ParameterName functionName);
        LookupTableParameter GetTableParameter(ParameterName tableName);
        IArrayParameter GetArrayParameter(ParameterName arrayName);

        bool HasChanged { get; }
        /// <summary>
        /// Uses five callbacks: finished, failed with a message, a two-string prompt to enable
        /// saving, and a one-string confirmation request, each prompt handing over an Action, and a
        /// disabled notice with a message. CancelSave stops a pending save.
        /// </summary>
        void SaveValues(Action saveFinished, Action<string> saveFailed, Action<string, string, Action> promptToEnableSave, Action<string, Action> confirmSave, Action<string> saveDisabled);
        void CancelSave();
        ISidDocument SidDocument { get; }
        ISession Session { get; set; }
        IEventStatusParameter GetEventStatusParameter(ParameterName name);
        ILogicManagerParameter GetLogicManagerParameter(ParameterName name);
        StructureParameter GetStructureParameter(ParameterName name);
        event ChangeStatusEventHandler Changed;

        IDeviceSettings GetSettingsForRead();
        IDeviceSettings GetSettingsForWrite();

        /// <summary>
        /// The map is settable after construction and links the document to the SID specifications
        /// of a tool device.
        /// </summary>
        ToolDeviceToSidSpecificationsMap ToolDeviceToSidSpecificationsMap { get; set; }
        bool IsAssociatedWithDevice(DeviceName deviceName);
        /// <summary>
        /// Writes go from this document to targetParameterDocument, with completion or a failure
        /// message reported through the two callbacks.
        /// </summary>
        ParameterWriter GetParameterWriter(IParameterDocument targetParameterDocument, Action writeFinished, Action<string> writeFailed);
        ParameterWriteScheduler ParameterWriteScheduler { get; }
        bool SupportsLockIO { get; }
        bool SupportsSaveValues { get; }
        bool IsCompatibleWithSession(ISession session);
        /// <summary>
        /// Follows the same callback shape as SaveValues. SupportsLockIO and
        /// LockIOConfirmationMessage go with it.
        /// </summary>
        void LockIO(Action lockIOCompleted, Action<string> lockIOFailed, Action<string, string, Action> promptToEnableLockIO, Action<string, Action> confirmLockIO, Action<string> lockIODisabled);
        string LockIOConfirmationMessage { get; }
    }
}
