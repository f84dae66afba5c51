/*
 * Creates and caches notional parameter objects for the descriptors in a SID document, so their
 * values can be held and changed without a device. Each getter first checks a per-kind dictionary
 * keyed by ParameterName. On a miss it builds the object, either locally or through the injected
 * IParameterBuilder, stores it, and usually registers it with the shared IChangeStatus. The
 * Session setter moves the Connected subscription and pushes the new session into every cached
 * object. GetSettingsForRead and GetSettingsForWrite gather the authorized setting parameters,
 * creating any that are missing, and hand them to the settings delegate. SaveValues and LockIO run
 * device operations and report back through caller callbacks.
 */
namespace Obtanix.DataAccess
{
    #region Namespace Reference

    using Obtanix.DataAccess.Parameters;
    using Obtanix.Sid;
    using Obtanix.Sid.Descriptors;

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;

    #endregion

    /// <summary>
    /// This class uses the specification provided by the SID document to construct notional parameters
    /// that can be manipulated independent of a physical device.
    /// </summary>
    public sealed class ParameterDocument : IParameterDocument, IDisposable
    {
        #region Private Data

        /// <summary>
        /// Passed to the FunctionCommand that LockIOCommand builds on first access.
        /// </summary>
        private const string DefaultLockIOConfirmationMessage =
            "The device will be I/O locked while settings are loaded.  Verify that the device and what it is controlling are in a safe state before proceeding.\n\nFailure to do so may result in personal injury or damage to equipment.";

        /// <summary>
        /// Written only through the Session setter, so the Connected handler always follows the
        /// current session.
        /// </summary>
        private ISession _session;

        // Notional Parameter Dictionaries
        private readonly Dictionary<ParameterName, LookupTableParameter> _lookupTables =
            new Dictionary<ParameterName, LookupTableParameter>();

        /// <summary>
        /// Lookup tables get their index and output arrays through GetArrayParameter, so those
        /// arrays are cached here as well.
        /// </summary>
        private readonly Dictionary<ParameterName, IArrayParameter> _arrayParameters =
            new Dictionary<ParameterName, IArrayParameter>();

        /// <summary>
        /// Global basic parameters, including computed, bit-field and structure-field parameters
        /// built by BasicParameter and GetBitFieldParameter.
        /// </summary>
        private readonly Dictionary<ParameterName, IBasicParameter> _parameters =
            new Dictionary<ParameterName, IBasicParameter>();

        /// <summary>
        /// Kept apart from _parameters, so a function parameter and a global parameter with an
        /// equal name are separate objects.
        /// </summary>
        private readonly Dictionary<ParameterName, IBasicParameter> _functionParameters =
            new Dictionary<ParameterName, IBasicParameter>();

        private readonly Dictionary<ParameterName, IEventStatusParameter> _eventStatusParameters =
            new Dictionary<ParameterName, IEventStatusParameter>();

        private readonly Dictionary<ParameterName, ILogicManagerParameter> _logicMgrParameters =
            new Dictionary<ParameterName, ILogicManagerParameter>();

        private readonly Dictionary<ParameterName, StructureParameter> _structureParameters =
            new Dictionary<ParameterName, StructureParameter>();

        /// <summary>
        /// Read once from the constructor's session and never reassigned; IsCompatibleWithSession
        /// compares later sessions against it.
        /// </summary>
        private readonly ISidDocument _sidDocument;
        /// <summary>
        /// May be null; IsAssociatedWithDevice and ContainsDesignedDeviceApplication then return
        /// false.
        /// </summary>
        private ToolDeviceToSidSpecificationsMap _toolDeviceToSpecificationsMap;
        /// <summary>
        /// Change tracker; every parameter it listens to feeds HasChanged and the Changed event.
        /// </summary>
        private readonly IChangeStatus _changeStatus;
        private readonly IParameterBuilder _parameterBuilder;

        /// <summary>
        /// Turns the dictionaries collected in GetSettings into an IDeviceSettings.
        /// </summary>
        private readonly DeviceSettingsDelegate _deviceSettingsProvider;
        /// <summary>
        /// Created lazily by LockIOCommand and reset by the Session setter, because it captures the
        /// session's LockIO method.
        /// </summary>
        private FunctionCommand _lockIOCommand;

        /// <summary>
        /// Non-null while a save runs; SaveValues uses it to refuse a second concurrent save.
        /// </summary>
        private SaveValuesOperation _saveValuesOperation;

        // Save Values Validation.  It doesn't appear there is a way to know that the save operation failed by querying
        // our IChangeStatus interface, so let's create some event handlers, one for each possible result, and hook
        // them to the operation's callback delegates.
        private Action<string> _saveDisabled;
        /// <summary>
        /// Caller callbacks stored by SaveValues for the SaveValues* wrappers; CancelSave nulls all
        /// three.
        /// </summary>
        private Action<string> _saveFailed;
        private Action _saveFinished;

        /// <summary>
        /// Emptied whenever a session connects and in ClearParameters.
        /// </summary>
        private readonly ParameterWriteScheduler _parameterWriteScheduler = new ParameterWriteScheduler();
        #endregion

        #region Constructor / IDispose Interface

        public ParameterDocument(ToolDeviceToSidSpecificationsMap toolDeviceToSpecificationsMap, ISession session,
            IParameterBuilder parameterBuilder, DeviceSettingsDelegate deviceSettingsProvider,
            IChangeStatus changeStatus)
        {
            // Assigned through the property so the Connected handler is attached; all caches are
            // still empty here, so its loops do nothing.
            Session = session;
            // Dereferences session, so the constructor needs a non-null session.
            _sidDocument = session.SidDocument;
            _toolDeviceToSpecificationsMap = toolDeviceToSpecificationsMap;
            _parameterBuilder = parameterBuilder;
            _deviceSettingsProvider = deviceSettingsProvider;
            _changeStatus = changeStatus;
        }

        /// <summary>
        /// Detaches from the session's Connected event and then disposes and drops every cached
        /// parameter.
        /// </summary>
        public void Dispose()
        {
            if (_session != null)
            {
                _session.Connected -= SessionConnected;
            }
            // The session reference itself is kept; only the parameter caches and the write
            // scheduler are emptied.
            ClearParameters();
        }
        #endregion

        #region Public Interface

        public ToolDeviceToSidSpecificationsMap ToolDeviceToSidSpecificationsMap
        {
            get => _toolDeviceToSpecificationsMap;
            set => _toolDeviceToSpecificationsMap = value;
        }

        public ISidDocument SidDocument => _sidDocument;

        /// <summary>
        /// The setter keeps every cached parameter bound to the same session as the document.
        /// </summary>
        public ISession Session
        {
            get => _session;

            set
            {
                // Unhooks the old session first, so a replaced session no longer clears this
                // document's write scheduler.
                if (_session != null)
                {
                    _session.Connected -= SessionConnected;
                }

                _session = value;

                if (_session != null)
                {
                    _session.Connected += SessionConnected;
                }

                // Set the session for each and every parameter's session as well
                foreach (var parameter in _parameters.Values)
                {
                    parameter.Session = _session;
                }

                foreach (var parameter in _functionParameters.Values)
                {
                    parameter.Session = _session;
                }

                foreach (var parameter in _arrayParameters.Values)
                {
                    parameter.Session = _session;
                }

                foreach (var parameter in _eventStatusParameters.Values)
                {
                    parameter.Session = _session;
                }

                foreach (var parameter in _logicMgrParameters.Values)
                {
                    parameter.Session = _session;
                }

                foreach (var parameter in _structureParameters.Values)
                {
                    parameter.Session = _session;
                }

                // Dropped because the command captured the previous session's LockIO; the next
                // access to LockIOCommand rebuilds it.
                _lockIOCommand = null;
            }
        }

        /// <summary>
        /// True only for an unbound document (Session null) whose SID document equals the session's
        /// and whose builder also accepts the session. A document that has been given Session =
        /// null can be matched again this way; a bound one never matches.
        /// </summary>
        public bool IsCompatibleWithSession(ISession session)
        {
            return Session == null && SidDocument.Equals(session.SidDocument) &&
                   _parameterBuilder.IsCompatibleWithSession(session);
        }

        /// <summary>
        /// Any pending scheduled writes are discarded on every connection, whether it is first or a
        /// reconnect.
        /// </summary>
        private void SessionConnected(ISession session, bool isReconnecting)
        {
            _parameterWriteScheduler.Clear();
        }
        #endregion

        #region Changed

        /// <summary>
        /// Reflects only parameters that were registered through _changeStatus.
        /// </summary>
        public bool HasChanged => _changeStatus.HasChanges;

        public void ClearChanged()
        {
            _changeStatus.Reset();
        }
        #endregion

        /// <summary>
        /// Compares by the map's Name; with no map the document belongs to no device.
        /// </summary>
        public bool IsAssociatedWithDevice(DeviceName deviceName)
        {
            return _toolDeviceToSpecificationsMap != null && _toolDeviceToSpecificationsMap.Name.Equals(deviceName);
        }

        public NonVolatileProtocolType GetNonVolatileProtocolType()
        {
            return _sidDocument.NonVolatileProtocol;
        }

        /// <summary>
        /// Uses the map type's == operator against the supplied map; a null current map always
        /// gives false.
        /// </summary>
        public bool ContainsDesignedDeviceApplication(ToolDeviceToSidSpecificationsMap designedDeviceApplication)
        {
            return _toolDeviceToSpecificationsMap != null && _toolDeviceToSpecificationsMap == designedDeviceApplication;
        }

        /// <summary>
        /// Read-only descriptors are never tracked, so changes to them never set HasChanged.
        /// </summary>
        private void AssignChangedStatus(ParameterDescriptor desc, IParameter parameter)
        {
            if (desc.IsReadOnly)
            {
                return;
            }

            _changeStatus.ListenForChanges(parameter);
        }

        /// <summary>
        /// Subscribers attach directly to the IChangeStatus; the document raises nothing itself.
        /// </summary>
        public event ChangeStatusEventHandler Changed
        {
            add => _changeStatus.StatusChanged += value;

            remove => _changeStatus.StatusChanged -= value;
        }

        #region Lock I/O

        /// <summary>
        /// Reads Session.LockIO on first access, so a session must be set by then.
        /// </summary>
        private FunctionCommand LockIOCommand
        {
            get
            {
                if (_lockIOCommand == null)
                {
                    _lockIOCommand = new FunctionCommand(SidDocument.LockIOCommand, Session.LockIO, this, DefaultLockIOConfirmationMessage);
                }

                return _lockIOCommand;
            }
        }

        /// <summary>
        /// Because of ||, Session is consulted only when the SID document defines no lock-I/O
        /// function.
        /// </summary>
        public bool SupportsLockIO => _sidDocument.LockIOCommand?.Function != null || Session.SupportsLockIO;

        public bool SupportsSaveValues =>
            _sidDocument.SaveValuesCommand?.Function != null || Session.SupportsSaveValues;

        /// <summary>
        /// Reading this builds the lock command if it does not exist yet.
        /// </summary>
        public string LockIOConfirmationMessage => LockIOCommand.ConfirmationMessage;

        /// <summary>
        /// FunctionCommand.Invoke takes the callbacks in a different order from this method's
        /// parameters: prompt, confirm, disabled, completed, failed. The first argument is null.
        /// </summary>
        public void LockIO(Action lockIOCompleted, Action<string> lockIOFailed, Action<string, string, Action> promptToEnableLockIO, Action<string, Action> confirmLockIO, Action<string> lockIODisabled)
        {
            LockIOCommand.Invoke(null, promptToEnableLockIO, confirmLockIO, lockIODisabled, lockIOCompleted,
                lockIOFailed);
        }
        #endregion

        #region Save Values

        /// <summary>
        /// Stores the caller's callbacks and gives the operation this class's wrappers instead.
        /// Each wrapper forwards to the caller and then tears the operation down, and that teardown
        /// is what allows the next SaveValues to run.
        /// </summary>
        public void SaveValues(Action saveFinished, Action<string> saveFailed, Action<string, string, Action> promptToEnableSave, Action<string, Action> confirmSave, Action<string> saveDisabled)
        {
            // While an earlier operation exists, the new request fails right away through
            // saveFailed and the earlier operation is left untouched.
            if (_saveValuesOperation != null)
            {
                // Not sure how this could happen, but just in case...
                saveFailed("A save values operation is already in progress. A new save cannot be started until the previous operation has completed.");
                return;
            }

            _saveFinished = saveFinished;
            _saveFailed = saveFailed;
            _saveDisabled = saveDisabled;
            _saveValuesOperation = new SaveValuesOperation(this);
            _saveValuesOperation.Start(SaveValuesSucceeded, SaveValuesFailed, promptToEnableSave, confirmSave,
                SaveValuesDisabled, _changeStatus);
        }

        /// <summary>
        /// Callbacks run before teardown, so the caller sees the result while _saveValuesOperation
        /// is still set.
        /// </summary>
        private void SaveValuesSucceeded()
        {
            _saveFinished?.Invoke();

            DisposeSaveValues();
        }

        /// <summary>
        /// Same order as SaveValuesSucceeded: notify the caller, then release the operation.
        /// </summary>
        private void SaveValuesFailed(string failureMessage)
        {
            _saveFailed?.Invoke(failureMessage);

            DisposeSaveValues();
        }

        /// <summary>
        /// A save disabled on the device ends the operation in the same way as a failure.
        /// </summary>
        private void SaveValuesDisabled(string disabledMessage)
        {
            _saveDisabled?.Invoke(disabledMessage);

            DisposeSaveValues();
        }

        /// <summary>
        /// After the operation has been disposed and nulled, CancelSave finds no operation and only
        /// clears the stored callbacks.
        /// </summary>
        private void DisposeSaveValues()
        {
            _saveValuesOperation.Dispose();
            _saveValuesOperation = null;
            CancelSave();
        }

        /// <summary>
        /// Disposes the operation only when it reports CanCancel. The callbacks are cleared either
        /// way, so a save that cannot be cancelled keeps running, but its outcome reaches none of
        /// the caller's callbacks.
        /// </summary>
        public void CancelSave()
        {
            if (_saveValuesOperation != null && _saveValuesOperation.CanCancel)
            {
                _saveValuesOperation.Dispose();
                _saveValuesOperation = null;
            }
            // Ignore all the other event handlers:
            _saveFinished = null;
            _saveFailed = null;
            _saveDisabled = null;
        }
        #endregion

        #region Get Settings
        /// <summary>
        /// Read access depends only on the parameter's IsReadRestricted flag.
        /// </summary>
        private bool IsReadAuthorized(IParameter parameter)
        {
            return !parameter.IsReadRestricted;
        }

        /// <summary>
        /// Write access depends only on the parameter's IsWriteRestricted flag.
        /// </summary>
        private bool IsWriteAuthorized(IParameter parameter)
        {
            return !parameter.IsWriteRestricted;
        }

        /// <summary>
        /// Walks every parameter descriptor and keeps only settings. Calling Parameter creates and
        /// caches any setting not yet requested, so collecting settings also fills _parameters.
        /// </summary>
        private void GetParameterSettings(IDictionary parameters, ParameterAuthorizedDelegate isAuthorized)
        {
            foreach (ParameterDescriptor paramDesc in _sidDocument.ParameterDescriptors.Values)
            {
                if (paramDesc.IsSetting)
                {
                    IBasicParameter param = Parameter(paramDesc.Name);
                    if (param != null && isAuthorized(param))
                    {
                        parameters.Add(paramDesc.Name, param);
                    }
                }
            }
        }

        /// <summary>
        /// A table counts as a setting when its output array or any one of its index arrays is a
        /// setting.
        /// </summary>
        private bool IsSetting(LookupTableParameter lookupTableParameter)
        {
            if (lookupTableParameter.OutputArray.Descriptor.IsSetting)
            {
                return true;
            }

            foreach (IArrayParameter indexTable in lookupTableParameter.IndexArrays)
            {
                if (indexTable.Descriptor.IsSetting)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Every array in the table must pass, so a single inaccessible index array excludes the
        /// whole table.
        /// </summary>
        private bool IsAccessable(LookupTableParameter lookupTableParameter, ParameterAuthorizedDelegate isAuthorized)
        {
            if (!IsAccessable(lookupTableParameter.OutputArray, isAuthorized))
            {
                return false;
            }

            foreach (IArrayParameter indexTable in lookupTableParameter.IndexArrays)
            {
                if (!IsAccessable(indexTable, isAuthorized))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Non-setting arrays are always judged by read restriction, even on the write path. In
        /// write mode, a non-setting index array that is write-restricted but not read-restricted
        /// still passes.
        /// </summary>
        private bool IsAccessable(IArrayParameter array, ParameterAuthorizedDelegate isAuthorized)
        {
            if (!array.Descriptor.IsSetting)
            {
                return !array.IsReadRestricted;
            }

            return isAuthorized(array);
        }

        // Returns the array descriptors whose parameters are referenced by lookup tables
        private List<ParameterDescriptor> GetLookupTableSettings(IDictionary lookupTables,
            ParameterAuthorizedDelegate isAuthorized)
        {
            // Collects every array descriptor of each included table, setting or not, so
            // GetArrayParameterSettings can skip them. These arrays then appear only inside their
            // table.
            var lookupTableArrays = new List<ParameterDescriptor>();

            foreach (LookupTableDescriptor lookupTableDesc in _sidDocument.LookupTableDescriptors.Values)
            {
                LookupTableParameter lookupTable = GetTableParameter(lookupTableDesc.Name);

                // The table's arrays are created through GetTableParameter even when the table is
                // then rejected.
                if (lookupTable != null && IsSetting(lookupTable) && IsAccessable(lookupTable, isAuthorized))
                {
                    lookupTables.Add(lookupTableDesc.Name, lookupTable);
                    lookupTableArrays.AddRange(lookupTableDesc.LookupTableArrayDescriptors);
                }
            }
            return lookupTableArrays;
        }

        /// <summary>
        /// Arrays of tables that were rejected are not in lookupTableArrays, so a setting array
        /// from such a table can still be collected here on its own.
        /// </summary>
        private void GetArrayParameterSettings(IDictionary arrayParameters,
            List<ParameterDescriptor> lookupTableArrays, ParameterAuthorizedDelegate isAuthorized)
        {
            foreach (ParameterDescriptor arrayDescriptor in _sidDocument.ArrayDescriptors.Values)
            {
                // List.Contains compares descriptors by Equals in a linear scan.
                if (!arrayDescriptor.IsSetting || lookupTableArrays.Contains(arrayDescriptor))
                {
                    continue;
                }

                IArrayParameter param = GetArrayParameter(arrayDescriptor.Name);
                if (param != null && isAuthorized(param))
                {
                    arrayParameters.Add(arrayDescriptor.Name, param);
                }
            }
        }

        /// <summary>
        /// Logic managers have no IsSetting check; each one that exists and is authorized is
        /// collected.
        /// </summary>
        private void GetLogicManagerSettings(IDictionary logicManagerParameters,
            ParameterAuthorizedDelegate isAuthorized)
        {
            foreach (LogicManagerDescriptor logicMgrDescriptor in _sidDocument.LogicManagerDescriptors.Values)
            {
                ILogicManagerParameter logicMgrParameter = GetLogicManagerParameter(logicMgrDescriptor.Name);
                if (logicMgrParameter != null && isAuthorized(logicMgrParameter))
                {
                    logicManagerParameters.Add(logicMgrDescriptor.Name, logicMgrParameter);
                }
            }
        }

        /// <summary>
        /// Structures, like logic managers, are filtered only by the authorization delegate.
        /// </summary>
        private void GetStructureSettings(IDictionary structures, ParameterAuthorizedDelegate isAuthorized)
        {
            foreach (StructureParameterDescriptor structureDescriptor in _sidDocument.StructureParameterDescriptors
                .Values)
            {
                StructureParameter structureParameter = GetStructureParameter(structureDescriptor.Name);
                if (structureParameter != null && isAuthorized(structureParameter))
                {
                    structures.Add(structureDescriptor.Name, structureParameter);
                }
            }
        }

        /// <summary>
        /// Filters by IsReadRestricted.
        /// </summary>
        public IDeviceSettings GetSettingsForRead()
        {
            return GetSettings(true);
        }

        /// <summary>
        /// Filters by IsWriteRestricted; non-setting arrays inside lookup tables are still judged
        /// by read restriction.
        /// </summary>
        public IDeviceSettings GetSettingsForWrite()
        {
            return GetSettings(false);
        }

        /// <summary>
        /// One authorization delegate is picked and used for every kind of parameter.
        /// </summary>
        private IDeviceSettings GetSettings(bool isForRead)
        {
            var parameters = new Dictionary<ParameterName, IBasicParameter>();
            var arrayParameters = new Dictionary<ParameterName, IArrayParameter>();
            var lookupTables = new Dictionary<ParameterName, LookupTableParameter>();
            var logicManagerParameters = new Dictionary<ParameterName, ILogicManagerParameter>();
            var structures = new Dictionary<ParameterName, StructureParameter>();
            ParameterAuthorizedDelegate isAuthorized;

            if (isForRead)
            {
                isAuthorized = IsReadAuthorized;
            }
            else
            {
                isAuthorized = IsWriteAuthorized;
            }

            GetParameterSettings(parameters, isAuthorized);
            // Must run before GetArrayParameterSettings, because its result tells that step which
            // arrays to skip.
            List<ParameterDescriptor> lookupTableArrayDescriptors = GetLookupTableSettings(lookupTables, isAuthorized);
            GetArrayParameterSettings(arrayParameters, lookupTableArrayDescriptors, isAuthorized);
            GetLogicManagerSettings(logicManagerParameters, isAuthorized);
            GetStructureSettings(structures, isAuthorized);

            // The current session is passed as it stands and may be null.
            return _deviceSettingsProvider(this, parameters, arrayParameters, lookupTables, logicManagerParameters,
                structures, _sidDocument, _session);
        }
        #endregion

        #region Get Parameters

        /// <summary>
        /// A name with no descriptor gives null; otherwise the cached or newly built parameter is
        /// returned from _parameters.
        /// </summary>
        public IBasicParameter Parameter(ParameterName paramName)
        {
            var pd = (ParameterDescriptor)_sidDocument.ParameterDescriptors[paramName];

            return pd == null ? null : BasicParameter(pd, _parameters);
        }

        /// <summary>
        /// Does not check pd for null; BasicParameter reads pd.Name first.
        /// </summary>
        public IBasicParameter Parameter(ParameterDescriptor pd)
        {
            return BasicParameter(pd, _parameters);
        }

        /// <summary>
        /// Tries an exact key lookup first. If that gives null, the first entry in enumeration
        /// order whose key has an equal DisplayName is returned. If neither matches, the result is
        /// null.
        /// </summary>
        public IFunctionDescriptor FunctionDescriptor(ParameterName functionName)
        {
            var functionDescriptor = (IFunctionDescriptor)_sidDocument.FunctionDescriptors[functionName];

            if (functionDescriptor == null)
            {
                // In 4.0 we decided not to use NameList 1 to store function names, but we are leaving NameList 1 in the files so as to
                // facilitate backward compatibility.  We want to allow the tool to use the names in NameList 1 as long as they are in the
                // correct order (which is all that this code does).
                foreach (DictionaryEntry functionEntry in _sidDocument.FunctionDescriptors)
                {
                    var pn = functionEntry.Key as ParameterName;
                    if (functionName.DisplayName.Equals(pn.DisplayName))
                    {
                        return (IFunctionDescriptor)functionEntry.Value;
                    }
                }
            }

            return functionDescriptor;
        }

        /// <summary>
        /// Returns the function's parameter, even if it's hidden from the UI.
        /// This doesn't return a handle to something else's parameter - it defines the parameter locally rather than globally.
        /// The index of the parameter should be unique within the function block (except for a potential invoke parameter index of 0).
        /// </summary>
        /// <param name="functionName"></param>
        /// <param name="paramName"></param>
        /// <returns></returns>
        public IBasicParameter FunctionParameter(ParameterName functionName, ParameterName paramName)
        {
            // A null function descriptor makes the other overload return null.
            return FunctionParameter(FunctionDescriptor(functionName), paramName);
        }

        /// <summary>
        /// Returns the function's parameter, even if it's hidden from the UI.
        /// This doesn't return a handle to something else's parameter - it defines the parameter locally rather than globally.
        /// The index of the parameter should be unique within the function block (except for a potential invoke parameter index of 0).
        /// </summary>
        /// <param name="functionDescriptor"></param>
        /// <param name="paramName"></param>
        /// <returns></returns>
        public IBasicParameter FunctionParameter(IFunctionDescriptor functionDescriptor, ParameterName paramName)
        {
            if (functionDescriptor == null)
            {
                return null;
            }

            ParameterDescriptor pd = null;
            if (functionDescriptor.InvokeParameterDescriptor.Name.Equals(paramName))
            {
                pd = functionDescriptor.InvokeParameterDescriptor;
            }
            else if (functionDescriptor is FunctionDescriptor _)
            {
                foreach (ParameterDescriptor parameterDescriptor in ((FunctionDescriptor)functionDescriptor)
                    .ParameterDescriptors)
                {
                    if (parameterDescriptor.Name.Equals(paramName))
                    {
                        pd = parameterDescriptor;
                    }
                }
            }

            return pd == null ? null : BasicParameter(pd, _functionParameters);
        }

        /// <summary>
        /// Returns the cached entry if present. Otherwise it builds the parameter in this order:
        /// computed, bit field, structure field, and for anything else the builder. A new non-null
        /// parameter is cached and registered for changes unless read-only.
        /// </summary>
        private IBasicParameter BasicParameter(ParameterDescriptor pd, IDictionary parameterList)
        {
            IBasicParameter parameter = null;

            try
            {
                if (parameterList.Contains(pd.Name))
                {
                    parameter = (IBasicParameter)parameterList[pd.Name];
                }
                else
                {
                    if (pd.IsComputed)
                    {
                        parameter = new ComputedParameter(pd, this);
                    }
                    else if (pd.IsBitField)
                    {
                        // The base vector always comes from the global _parameters through
                        // Parameter, even when the bit field itself is built for
                        // _functionParameters.
                        var pVec = (INumericParameter)Parameter(pd.BitFieldBaseParameterName);
                        parameter = new BitFieldParameter(pd, pVec);
                    }
                    else if (pd is StructureFieldParameterDescriptor)
                    {
                        var structField = (StructureFieldParameterDescriptor)pd;
                        // The owning structure is fetched or created first so the field can wrap
                        // it.
                        StructureParameter structureParameter = GetStructureParameter(structField.BaseParameterName);
                        parameter = new StructureFieldParameter(structField, structureParameter, this);
                    }
                    else
                    {
                        parameter = _parameterBuilder.Parameter(pd, _session, this);
                    }

                    // A builder that returns null leaves nothing cached, so the next call tries to
                    // build again.
                    if (parameter != null)
                    {
                        parameterList.Add(pd.Name, parameter);
                        AssignChangedStatus(pd, parameter);
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions are traced and swallowed; the method then returns whatever had been
                // assigned to parameter, usually null.
                Trace.WriteLine("Error creating parameter " + pd.Name + ":\n" + e);
            }

            return parameter;
        }

        /// <summary>
        /// The caller supplies the base vector's descriptor directly instead of having it looked up
        /// by name. A cached entry under bitDescriptor.Name that is not a BitFieldParameter fails
        /// the cast, is traced, and gives null.
        /// </summary>
        public BitFieldParameter GetBitFieldParameter(ParameterDescriptor bitDescriptor,
            ParameterDescriptor bitVectorDescriptor)
        {
            BitFieldParameter parameter = null;

            try
            {
                if (_parameters.ContainsKey(bitDescriptor.Name))
                {
                    parameter = (BitFieldParameter)_parameters[bitDescriptor.Name];
                }
                else
                {
                    var bitVector = (INumericParameter)BasicParameter(bitVectorDescriptor, _parameters);

                    parameter = new BitFieldParameter(bitDescriptor, bitVector);

                    if (parameter != null)
                    {
                        // Stored under the new parameter's Name, not bitDescriptor.Name as in the
                        // lookup above.
                        _parameters.Add(parameter.Name, parameter);
                        AssignChangedStatus(bitDescriptor, parameter);
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error creating parameter " + bitDescriptor.Name + ": \n" + e);
            }

            return parameter;
        }

        /// <summary>
        /// Returns null for an unknown name. Otherwise it returns the cached array or builds one
        /// through the builder, caches it, and registers it for changes unless read-only.
        /// </summary>
        public IArrayParameter GetArrayParameter(ParameterName arrayName)
        {
            var arrayDescriptor = (ParameterDescriptor)_sidDocument.ArrayDescriptors[arrayName];
            if (arrayDescriptor == null)
            {
                return null;
            }

            IArrayParameter param = null;

            try
            {
                if (_arrayParameters.ContainsKey(arrayDescriptor.Name))
                {
                    param = _arrayParameters[arrayDescriptor.Name];
                }
                else
                {
                    param = _parameterBuilder.ArrayParameter(arrayDescriptor, _session, this);

                    _arrayParameters.Add(arrayDescriptor.Name, param);
                    AssignChangedStatus(arrayDescriptor, param);
                }
            }
            catch (Exception e)
            {
                // Only the exception message is traced here, while BasicParameter traces the whole
                // exception.
                Trace.WriteLine("Error creating array parameter " + arrayDescriptor.Name + ": " + e.Message);
            }

            return param;
        }

        /// <summary>
        /// The table object itself is never registered with _changeStatus; changes are tracked
        /// through its arrays, which GetArrayParameter registers.
        /// </summary>
        public LookupTableParameter GetTableParameter(ParameterName tableName)
        {
            var tableDescriptor = (LookupTableDescriptor)_sidDocument.LookupTableDescriptors[tableName];
            if (tableDescriptor == null)
            {
                return null;
            }

            LookupTableParameter param = null;

            try
            {
                if (_lookupTables.ContainsKey(tableDescriptor.Name))
                {
                    param = _lookupTables[tableDescriptor.Name];
                }
                else
                {
                    // Create array parameters for indices and result arrays
                    var indexArrays = new IArrayParameter[tableDescriptor.IndexArrayDescriptors.Length];
                    // An index array whose name has no descriptor is stored as null in the table.
                    for (var i = 0; i < indexArrays.Length; i++)
                    {
                        indexArrays[i] = GetArrayParameter(tableDescriptor.IndexArrayDescriptors[i].Name);
                    }

                    param = new LookupTableParameter(tableDescriptor,
                        GetArrayParameter(tableDescriptor.OutputArrayDescriptor.Name), indexArrays);

                    _lookupTables.Add(tableDescriptor.Name, param);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error creating lookup table parameter " + tableDescriptor.Name + ": " + e.Message);
            }

            return param;
        }

        /// <summary>
        /// Event status parameters receive no document reference and are never registered for
        /// changes.
        /// </summary>
        public IEventStatusParameter GetEventStatusParameter(ParameterName eventStatusName)
        {
            var eventDescriptor = (EventStatusDescriptor)_sidDocument.EventStatusDescriptors[eventStatusName];
            if (eventDescriptor == null)
            {
                return null;
            }

            IEventStatusParameter param = null;

            try
            {
                if (_eventStatusParameters.ContainsKey(eventDescriptor.Name))
                {
                    param = _eventStatusParameters[eventDescriptor.Name];
                }
                else
                {
                    param = _parameterBuilder.EventStatusParameter(eventDescriptor, _session);

                    _eventStatusParameters.Add(eventDescriptor.Name, param);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error creating event status parameter " + eventDescriptor.Name + ": " + e.Message);
            }

            return param;
        }

        /// <summary>
        /// The cache is checked before the descriptor, so a cached manager is returned without
        /// touching the SID document.
        /// </summary>
        public ILogicManagerParameter GetLogicManagerParameter(ParameterName logicManagerName)
        {
            if (_logicMgrParameters.ContainsKey(logicManagerName))
            {
                return _logicMgrParameters[logicManagerName];
            }

            var logicManagerDescriptor = (LogicManagerDescriptor)_sidDocument.LogicManagerDescriptors[logicManagerName];
            if (logicManagerDescriptor == null)
            {
                return null;
            }

            try
            {
                ILogicManagerParameter param =
                    _parameterBuilder.LogicManagerParameter(logicManagerDescriptor, _session, this);

                _logicMgrParameters.Add(logicManagerName, param);
                // Registered without the read-only check used by AssignChangedStatus.
                _changeStatus.ListenForChanges(param);
                return param;
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error creating logic manager parameter " + logicManagerDescriptor.Name + ": " +
                                e.Message);
                // A failed build leaves nothing cached, so the next call tries again.
                return null;
            }
        }

        public StructureParameter GetStructureParameter(ParameterName parameterName)
        {
            if (_structureParameters.ContainsKey(parameterName))
            {
                return _structureParameters[parameterName];
            }

            // ContainsKey guards the indexer below, so an unknown name gives null instead of going
            // to the indexer.
            if (!_sidDocument.StructureParameterDescriptors.ContainsKey(parameterName))
            {
                return null;
            }

            StructureParameterDescriptor structureParameterDescriptor =
                _sidDocument.StructureParameterDescriptors[parameterName];
            if (structureParameterDescriptor == null)
            {
                return null;
            }

            try
            {
                StructureParameter param =
                    _parameterBuilder.StructureParameter(structureParameterDescriptor, _session, this);

                _structureParameters.Add(parameterName, param);
                // Like logic managers, structures are always registered, whether read-only or not.
                _changeStatus.ListenForChanges(param);
                return param;
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error creating structure parameter " + structureParameterDescriptor.Name + ": " +
                                e.Message);
                return null;
            }
        }
        #endregion

        /// <summary>
        /// Only objects already created and cached are included, in this order: basic, array,
        /// structure, logic manager, each filtered by IsWriteable. Function parameters, lookup
        /// tables and event status parameters are left out, although a table's arrays arrive
        /// through the array cache.
        /// </summary>
        public ParameterWriter GetParameterWriter(IParameterDocument targetParameterDocument, Action writeFinished, Action<string> writeFailed)
        {
            List<IParameter> parameters = _parameters.Values.Where(parameter => parameter.IsWriteable)
                .Cast<IParameter>().ToList();

            IEnumerable<IParameter> arrays = _arrayParameters.Values.Where(array => array.IsWriteable)
                .Cast<IParameter>();
            parameters.AddRange(arrays);

            IEnumerable<IParameter> structs =
                _structureParameters.Values.Where(structure => structure.IsWriteable).Cast<IParameter>();
            parameters.AddRange(structs);

            IEnumerable<IParameter> managers =
                _logicMgrParameters.Values.Where(manager => manager.IsWriteable).Cast<IParameter>();
            parameters.AddRange(managers);

            return new ParameterWriter(parameters, targetParameterDocument, writeFinished, writeFailed);
        }

        /// <summary>
        /// Shared with callers; the same instance is cleared on connection and on dispose.
        /// </summary>
        public ParameterWriteScheduler ParameterWriteScheduler => _parameterWriteScheduler;

        /// <summary>
        /// Array parameters are always disposed. Function and basic parameters are disposed only
        /// when they implement IDisposable. Lookup tables, event status, logic manager and
        /// structure entries are only removed from their caches.
        /// </summary>
        private void ClearParameters()
        {
            foreach (var arrayParameter in _arrayParameters.Values)
            {
                arrayParameter.Dispose();
            }

            _arrayParameters.Clear();
            _lookupTables.Clear();
            _eventStatusParameters.Clear();
            _logicMgrParameters.Clear();
            _structureParameters.Clear();

            foreach (var parameter in _functionParameters.Values)
            {
                if (parameter is IDisposable)
                {
                    ((IDisposable)parameter).Dispose();
                }
            }

            _functionParameters.Clear();

            // The scheduler is cleared before the basic parameters it may refer to are disposed.
            _parameterWriteScheduler.Clear();

            foreach (var parameter in _parameters.Values)
            {
                if (parameter is IDisposable)
                {
                    ((IDisposable)parameter).Dispose();
                }
            }

            _parameters.Clear();
        }

        #region Delegates

        /// <summary>
        /// Defines the delegate to get the IDeviceSettings for the target by converting all the IParameter objects to an encapsulated
        /// value object that can then be streamed to a JSON, XML, binary, etc. file.
        /// </summary>
        /// <param name="parameterDocument">the IParameterDocument that is asking to have its IParameter objects converted</param>
        /// <param name="parameters">the parameters collection with name/value pairs</param>
        /// <param name="arrayParameters">the arrayParameters collection with name/value pairs</param>
        /// <param name="lookupTableParameters">the lookupTableParameters collection with name/value pairs</param>
        /// <param name="sidDocument">the SID document used to convert the parameters into name/value pairs that can be streamed</param>
        /// <param name="session">the IO interface to the target device from which the settings were requested</param>
        public delegate IDeviceSettings DeviceSettingsDelegate(IParameterDocument parameterDocument,
            IDictionary parameters, IDictionary arrayParameters, IDictionary lookupTableParameters,
            IDictionary logicManagerParameters, IDictionary structureParameters, ISidDocument sidDocument,
            ISession session);

        /// <summary>
        /// Defines the delegate to allow configuration settings based on the the target's authorization to write
        /// a given parameter.  For example, perhaps we don't want to let read-only users restore configuration settings.
        /// </summary>
        /// <param name="parameter">the parameter in question</param>
        /// <returns>true if the target can write the given parameter</returns>
        private delegate bool ParameterAuthorizedDelegate(IParameter parameter);

        /// <summary>
        /// Defines the delegate so that if a protocol has a specific save values operation, it can be used.
        /// If one is not provided, the SaveValuesOperation provided by the ParameterDocument will be used instead.
        /// This isn't important right now, but might be at some point in the future.
        /// </summary>
        /// <param name="paramDocument">the parameters document containing all the parameters which will be written to the device</param>
        /// <param name="groupIds">the group IDs of the parameters to be written to the device</param>
        /// <param name="saveFinishedDelegate">the delegate to call when the save operation has finished.</param>
        /// <param name="saveFailedDelegate">the delegate to call if the save operations fails.</param>
        /// <param name="synchronizeObject">the object to invoke before executing either the saveFinishedDelegate or the saveFailedDelegate</param>
        public delegate IDisposable SaveValuesOperationDelegate(IParameterDocument paramDocument, uint[] groupIds,
            Action saveFinishedDelegate, Action<string> saveFailedDelegate, ISession session, SynchronizationContext synchronizeObject);

        #endregion
    }
}
