/*
 * Drives a device function call as a small state machine over parameters of an IParameterDocument,
 * in four variants that follow one pattern. Each constructor queues the object on the document's
 * ParameterWriteScheduler with InitializeParameters as the start callback. That method looks up
 * the needed parameters, keeps the lock object it is handed for every later WriteValue, subscribes
 * to the invoke parameter's ValueUpdated and adds it to a private polling group. Polled updates
 * then advance the state: the invoke value must first show ready (or, in some variants, an error
 * value) before arguments and the invoke value are written, and a later update reporting ready or
 * error ends the call. Every ending calls WriteFinished on the scheduler, fires the caller's
 * finished or failed callback, and disposes the object, which detaches the handlers and disposes
 * the polling group.
 */
using System;
using System.Globalization;

using Obtanix.Sid.Descriptors;
using Obtanix.Sid;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// This is an object used internally by the ControlApp object to invoke an SID Version 2.3 function.
    /// This object preforms the necessary handshaking to complete the function.  
    /// It is disposed of by the ControlApp or any outside user.
    /// </summary>

    public class FunctionWrite : IDisposable
    {
        /// <summary>
        /// States of FunctionWrite, advanced by InvokeValueUpdated and the write callbacks; in
        /// Finished, Failed and Disposed, InvokeValueUpdated ignores every further update.
        /// </summary>
        private enum State
        {
            WaitingForInitialInvokeValue,
            /// <summary>
            /// Covers the whole run of argument writes; invoke updates arriving in this state have
            /// no case in the switch and are ignored.
            /// </summary>
            WaitingForParametersWriteAcknowledge,
            /// <summary>
            /// Set just before the invoke write; updates arriving before its acknowledgement are
            /// also ignored.
            /// </summary>
            WaitingForInvokeValueWriteAcknowledge,
            /// <summary>
            /// Set only after the invoke write is acknowledged; from here a ready value completes
            /// the call and a negative value fails it.
            /// </summary>
            WaitingForInvokeValueUpdate,
            Finished,
            Failed,
            Disposed
        }

        /// <summary>
        /// Caller callbacks, cleared by Dispose.
        /// </summary>
        private Action _writeFinished;
        private Action<string> _writeFailed;

        private FunctionDescriptor _functionDescriptor;
        /// <summary>
        /// Parameter handles in the order of the descriptor's ParameterDescriptors; a slot can stay
        /// null when no values were supplied.
        /// </summary>
        private IBasicParameter[] _parameters;
        private IBasicParameter _invokeParameter;
        private IParameterDocument _paramDocument;
        /// <summary>
        /// Owned by this object: created in the constructor, disposed in Dispose, and used to poll
        /// the invoke parameter.
        /// </summary>
        private IParameterPollingGroup _pollingGroup;
        /// <summary>
        /// Index of the next argument to write; it is incremented before each WriteValue, so inside
        /// ParameterWritten the parameter just written sits at index minus one.
        /// </summary>
        private int _writeParameterIndex = 0;
        private State _state = State.WaitingForInitialInvokeValue;
        /// <summary>
        /// Argument values matched to _parameters by position; null means no arguments are written
        /// and the function is invoked directly.
        /// </summary>
        private TextValue[] _parametersValues;
        /// <summary>
        /// Lock object handed in by the scheduler to InitializeParameters and passed with every
        /// WriteValue.
        /// </summary>
        private object _writeLock;

        /// <summary>
        /// Stores the descriptor, values and callbacks and only queues the work; nothing is looked
        /// up or written here, the scheduler is given InitializeParameters to start it.
        /// </summary>
        public FunctionWrite(FunctionDescriptor functionDescriptor, TextValue[] parametersValues, Action writeFinished, Action<string> writeFailed, IParameterDocument paramDocument, object writeLock = null)
        {
            _functionDescriptor = functionDescriptor;
            _writeFinished = writeFinished;
            _writeFailed = writeFailed;
            _paramDocument = paramDocument;
            _pollingGroup = new ParameterPollingGroup();
            // A null array leaves the field null, which WriteNextParameter reads as "no
            // arguments".
            if (parametersValues != null) _parametersValues = parametersValues;


            _paramDocument.ParameterWriteScheduler.ScheduleWrite(this, InitializeParameters, writeLock);
        }

        /// <summary>
        /// Sets the Disposed state first so a late polled update is dropped, then detaches from the
        /// invoke parameter and the polling group and clears the document and callbacks. The
        /// scheduler is not told here, so the finish and fail paths call WriteFinished before
        /// disposing.
        /// </summary>
        public void Dispose()
        {
            _state = State.Disposed;
            if (_invokeParameter != null)
            {
                _invokeParameter.ValueUpdated -= InvokeValueUpdated;

                // Removes the invoke parameter from the group before the group itself is disposed
                // below.
                _invokeParameter.RemoveFromPollingGroup(_pollingGroup, this);
                _invokeParameter = null;
            }

            if (_pollingGroup != null)
            {
                _pollingGroup.Dispose();
            }

            _paramDocument = null;
            _writeFailed = null;
            _writeFinished = null;
        }

        /// <summary>
        /// Asks the invoke parameter and every argument parameter to abort a pending write; it
        /// changes no state and calls neither callback.
        /// </summary>
        public void Abort()
        {
            if (_invokeParameter != null)
            {
                _invokeParameter.AbortWriteRequest();
            }

            if (_parameters != null)
            {
                foreach (var parameter in _parameters)
                {
                    parameter.AbortWriteRequest();
                }
            }
        }

        /// <summary>
        /// Order matters: the state becomes Failed first so InvokeValueUpdated ignores anything
        /// that follows, the scheduler is released, the caller is told, and Dispose runs last
        /// because it clears _paramDocument and the callback used just before it.
        /// </summary>
        private void SignalFailed(string error)
        {
            this._state = State.Failed;
            _paramDocument.ParameterWriteScheduler.WriteFinished(this);
            _writeFailed(error);

            Dispose();
        }

        /// <summary>
        /// Resolves each argument and then the invoke parameter through FunctionParameter, stopping
        /// with a failure at the first missing one; only when every check passes does it subscribe
        /// to invoke updates and start polling, so the first polled value drives
        /// InvokeValueUpdated.
        /// </summary>
        private void InitializeParameters(object writeLock)
        {
            _writeLock = writeLock;
            _parameters = new IBasicParameter[_functionDescriptor.ParameterDescriptors.Count];
            int i = 0;
            foreach (ParameterDescriptor paramDesc in _functionDescriptor.ParameterDescriptors)
            {
                _parameters[i] = _paramDocument.FunctionParameter(_functionDescriptor, paramDesc.Name);
                // A missing argument fails the call only when values were supplied; otherwise its
                // slot stays null, and WriteNextParameter writes no argument when
                // _parametersValues is null.
                if (_parameters[i] == null && _parametersValues != null)
                {
                    SignalFailed("Function Parameter: " + paramDesc.Name.DisplayName + " is not available in this control application.");
                    return;
                }

                i++;
            }

            _invokeParameter = _paramDocument.FunctionParameter(_functionDescriptor, _functionDescriptor.InvokeParameterDescriptor.Name);

            if (_invokeParameter == null)
            {
                SignalFailed("Function Parameter: " + _functionDescriptor.InvokeParameterDescriptor.Name.DisplayName + " is not available in this control application.");
                return;
            }

            // Checked before subscribing, so a restricted invoke fails with no write and no
            // polling.
            if (_invokeParameter.IsWriteRestricted)
            {
                SignalFailed("The current security level does not allow this function to be invoked.");
                return;
            }

            _invokeParameter.ValueUpdated += InvokeValueUpdated;
            _invokeParameter.AddToPollingGroup(_pollingGroup, this);
        }

        /// <summary>
        /// Writes one argument per call and is re-entered from ParameterWritten, so arguments go
        /// out strictly one after another. With three arguments the index goes 0, 1, 2, and the
        /// fourth call sees 3 &gt;= 3 and invokes the function.
        /// </summary>
        private void WriteNextParameter()
        {
            if (_parametersValues == null || _writeParameterIndex >= _parameters.Length)
            {
                InvokeFunction();
                return;
            }

            var nextParam = _parameters[_writeParameterIndex];
            // _parametersValues needs at least as many entries as _parameters; values are matched
            // by position.
            TextValue next = _parametersValues[_writeParameterIndex];

            // Incremented before the write so the acknowledgement can re-enter this method and
            // move to the next index.
            _writeParameterIndex++;
            nextParam.WriteValue(next, ParameterWritten, _writeLock);
        }

        /// <summary>
        /// The state changes before the write so updates that arrive before the acknowledgement
        /// fall through the switch.
        /// </summary>
        private void InvokeFunction()
        {
            _state = State.WaitingForInvokeValueWriteAcknowledge;
            // The descriptor's InvokeValue is sent as its ToString text.
            _invokeParameter.WriteValue(new TextValue(_functionDescriptor.InvokeValue.ToString()), InvokeParameterWritten, _writeLock);
        }

        /// <summary>
        /// Handler for polled invoke updates; it reads the current value as an integer in the
        /// invariant culture and acts on it according to the state.
        /// </summary>
        private void InvokeValueUpdated(IUpdateValue parameter)
        {
            // Drops updates arriving after the call has ended or the object was disposed.
            if (_state == State.Finished || _state == State.Failed || _state == State.Disposed) return;

            // An unvalued invoke parameter fails the call in any active state.
            if (!_invokeParameter.IsValued)
            {
                SignalFailed(String.Format("The {0} function was not valued.", _functionDescriptor.Name.DisplayName));
                return;
            }

            int value = 0;

            try
            {
                value = int.Parse(_invokeParameter.ValueAsString("g", CultureInfo.InvariantCulture));
            }
            catch (FormatException)
            {
                // Text that is not an integer, such as "abc", fails the call.
                SignalFailed("Function: " + _functionDescriptor.Name.DisplayName + "'s value is unsupported.");
                if (_invokeParameter != null)
                {
                    _invokeParameter.ValueUpdated -= InvokeValueUpdated;
                }
                _invokeParameter = null;

                return;
            }


            switch (_state)
            {
                // Before anything is written the device must show the ready value or a negative
                // error value; any other value means a function is already running, and this call
                // fails without writing.
                case State.WaitingForInitialInvokeValue:
                    if (value == FunctionDescriptor.ReadyValue || value < 0)
                    {
                        _state = State.WaitingForParametersWriteAcknowledge;
                        WriteNextParameter();
                    }
                    else
                    {
                        SignalFailed(DateTime.Now.ToString() + " : The device is currently performing a " + _functionDescriptor.Name.DisplayName + " function: " + value + ".");
                    }
                    break;
                case State.WaitingForInvokeValueUpdate:
                    // The state is set to Finished before the scheduler and callback run, so an
                    // update raised meanwhile is ignored, and Dispose runs last.
                    if (value == FunctionDescriptor.ReadyValue)
                    {
                        _state = State.Finished;
                        _paramDocument.ParameterWriteScheduler.WriteFinished(this);
                        if (_writeFinished != null)
                        {
                            _writeFinished();
                        }

                        Dispose();
                    }
                    else if (value < 0)				// For some reason, in SID 3.0 error values must be logical negative. 
                    {
                        // Uses the descriptor's text for this error value when one is registered:
                        // with -3 mapped in ErrorMessages that text is reported, otherwise "The
                        // function call X failed with an error value of -3".
                        string failText = string.Format("The function call {0} failed with an error value of {1}", _functionDescriptor.Name.DisplayName, value);

                        if (_functionDescriptor.ErrorMessages.ContainsKey(value))
                        {
                            failText = _functionDescriptor.ErrorMessages[value];
                        }

                        SignalFailed(failText);
                    }

                    // A value that is neither ready nor negative leaves the state unchanged and
                    // the call waits for the next update.
                    break;
            }
        }

        /// <summary>
        /// Acknowledgement of one argument write; success goes on to the next argument, failure
        /// names the argument at index minus one, e.g. a failed first write reports _parameters[0]
        /// because the index is already 1.
        /// </summary>
        private void ParameterWritten(bool succeeded)
        {
            if (succeeded == false)
            {
                SignalFailed("Function: " + _functionDescriptor.Name.DisplayName + ": Parameter: " + _parameters[_writeParameterIndex - 1].Name.DisplayName + " write failed.");
                return;
            }
            WriteNextParameter();
        }

        /// <summary>
        /// Only after the invoke write is acknowledged does the state accept a completion value, so
        /// a ready value polled before that is not taken as the end of the call.
        /// </summary>
        private void InvokeParameterWritten(bool succeeded)
        {
            if (succeeded == false)
            {
                SignalFailed("Function: " + _functionDescriptor.Name.DisplayName + ": write failed.");
                return;
            }
            _state = State.WaitingForInvokeValueUpdate;
        }
    }

    /// <summary>
    /// This is an object used internally by the ControlApp object to invoke an SID Version 2.0 "Type One" function.
    /// This object preforms the necessary handshaking to complete the function.  
    /// It is disposed of by the ControlApp or any outside user.
    /// </summary>

    public class LegacyFunction1Write : IDisposable
    {
        /// <summary>
        /// States of the Type One handshake, which adds a result parameter: the result is set to
        /// in-progress, the arguments and invoke value are written, the invoke value must return to
        /// ready, and the result then reports ready or error.
        /// </summary>
        private enum FunctionWriteState
        {
            WaitingForInitialInvokeValue,
            /// <summary>
            /// Entered when invoke reads ready; the in-progress write to the result is under way,
            /// and the first result update after its acknowledgement starts the argument writes.
            /// </summary>
            WaitingForResultValueWriteAcknowledge,
            WaitingForParametersWriteAcknowledge,
            WaitingForInvokeValueWriteAcknowledge,
            /// <summary>
            /// Set when the invoke write is acknowledged; the next invoke update equal to
            /// InvokeReadyValue hands over to watching the result.
            /// </summary>
            WaitingForInvokeValueReset,
            /// <summary>
            /// The only state in which a result update can finish or fail the call.
            /// </summary>
            WaitingForResultValueUpdate,
            /// <summary>
            /// Set by OnError; no update case handles it.
            /// </summary>
            FunctionError
        }

        public delegate void WriteFailedDelegate(string failure);

        private Action _writeFinishedAction;
        private Action<string> _writeFailedDelegate;

        private const int READY_VALUE = 0;

        private LegacyFunction1Descriptor _functionDescriptor;
        private IBasicParameter[] _parameters;
        private IBasicParameter _invokeParameter;
        /// <summary>
        /// Carries the outcome of the call; its handler is attached only after the in-progress
        /// value has been written to it.
        /// </summary>
        private IBasicParameter _resultParameter;
        private IParameterDocument _paramDocument;
        private IParameterPollingGroup _pollingGroup;
        /// <summary>
        /// Same position scheme as FunctionWrite: incremented before each write, so the current
        /// argument is at index minus one in ParameterWritten.
        /// </summary>
        private int _writeParameterIndex = 0;
        private FunctionWriteState _state = FunctionWriteState.WaitingForInitialInvokeValue;
        /// <summary>
        /// Values matched by position to the order in which ParameterDescriptors.Values enumerates.
        /// </summary>
        private TextValue[] _parametersValues;
        private object _writeLock;

        /// <summary>
        /// Stores the descriptor, values and callbacks and only queues InitializeParameters on the
        /// scheduler.
        /// </summary>
        public LegacyFunction1Write(LegacyFunction1Descriptor functionDescriptor, TextValue[] parametersValues, Action writeFinishedAction, Action<string> writeFailedDelegate, IParameterDocument paramDocument, object writeLock = null)
        {
            _functionDescriptor = functionDescriptor;
            _writeFinishedAction = writeFinishedAction;
            _writeFailedDelegate = writeFailedDelegate;
            _paramDocument = paramDocument;
            _pollingGroup = new ParameterPollingGroup();
            if (parametersValues != null) _parametersValues = parametersValues;

            _paramDocument.ParameterWriteScheduler.ScheduleWrite(this, InitializeParameters, writeLock);
        }

        /// <summary>
        /// Detaches both handlers and disposes the polling group; there is no Disposed state, so
        /// the update handlers rely on the nulled parameter fields to ignore late updates.
        /// </summary>
        public void Dispose()
        {
            if (_invokeParameter != null)
            {
                _invokeParameter.ValueUpdated -= InvokeValueUpdated;

                _invokeParameter = null;
            }

            if (_resultParameter != null)
            {
                _resultParameter.ValueUpdated -= ResultValueUpdated;

                _resultParameter = null;
            }

            if (_pollingGroup != null)
            {
                _pollingGroup.Dispose();
            }

            _paramDocument = null;
            _writeFailedDelegate = null;
            _writeFinishedAction = null;
            _functionDescriptor = null;
        }

        /// <summary>
        /// Same order as SignalFailed in FunctionWrite: state, scheduler, caller, then Dispose,
        /// which clears the fields used before it.
        /// </summary>
        private void OnError(string error)
        {
            this._state = FunctionWriteState.FunctionError;
            _paramDocument.ParameterWriteScheduler.WriteFinished(this);
            _writeFailedDelegate(error);

            Dispose();
        }

        /// <summary>
        /// Every argument, the invoke and the result parameter must exist whether or not values
        /// were given; the first missing one fails the call. Only the invoke parameter is
        /// subscribed and polled here, the result follows later in ResultParameterWritten.
        /// </summary>
        private void InitializeParameters(object writeLock)
        {
            _writeLock = writeLock;
            _parameters = new IBasicParameter[_functionDescriptor.ParameterDescriptors.Count];
            int i = 0;
            // Iterates the Values of a keyed collection, so _parameters follows its enumeration
            // order.
            foreach (ParameterDescriptor paramDesc in _functionDescriptor.ParameterDescriptors.Values)
            {
                _parameters[i] = _paramDocument.Parameter(paramDesc);
                if (_parameters[i] == null)
                {
                    OnError("Function Parameter: " + paramDesc.Name.DisplayName + " is not available in this control application.");
                    return;
                }
                i++;
            }

            _invokeParameter = _paramDocument.Parameter(_functionDescriptor.InvokeParameterDescriptor);

            if (_invokeParameter == null)
            {
                OnError("Invoke Parameter: " + _functionDescriptor.InvokeParameterDescriptor.Name.DisplayName + " is not available in this control application.");
                return;
            }

            _resultParameter = _paramDocument.Parameter(_functionDescriptor.ResultParameterDescriptor);

            if (_resultParameter == null)
            {
                OnError("Result Parameter: " + _functionDescriptor.ResultParameterDescriptor.Name.DisplayName + " is not available in this control application.");
                return;
            }

            _invokeParameter.ValueUpdated += InvokeValueUpdated;
            _invokeParameter.AddToPollingGroup(_pollingGroup, this);
        }

        /// <summary>
        /// Writes one argument per call, re-entered from ParameterWritten; once the index reaches
        /// the count, including a count of zero, the invoke value is written.
        /// </summary>
        private void WriteNextParameter()
        {
            if (_writeParameterIndex >= _parameters.Length)
            {
                InvokeFunction();
            }
            else
            {
                var nextParam = _parameters[_writeParameterIndex];
                TextValue next = _parametersValues[_writeParameterIndex];

                _writeParameterIndex++;
                nextParam.WriteValue(next, ParameterWritten, _writeLock);
            }
        }

        private void InvokeFunction()
        {
            _state = FunctionWriteState.WaitingForInvokeValueWriteAcknowledge;
            // Writes the constant LegacyFunction1Descriptor.InvokeValue, not a value from the
            // descriptor instance.
            _invokeParameter.WriteValue(new TextValue(LegacyFunction1Descriptor.InvokeValue), InvokeParameterWritten, _writeLock);
        }

        /// <summary>
        /// Handler for result updates, attached only in ResultParameterWritten; it returns early
        /// once OnError or Dispose has cleared the parameter fields.
        /// </summary>
        private void ResultValueUpdated(IUpdateValue parameter)
        {
            if (_invokeParameter == null || _resultParameter == null)
            {
                return;
            }

            int value = 0;

            try
            {
                value = int.Parse(_resultParameter.ValueAsString("g", CultureInfo.InvariantCulture));
            }
            catch (FormatException)
            {
                OnError("LegacyFunction1: " + _functionDescriptor.Name.DisplayName + "'s result value is unsupported.");
                _invokeParameter = null;
                if (_resultParameter != null)
                {
                    _resultParameter.ValueUpdated -= ResultValueUpdated;
                }
                _resultParameter = null;
                return;
            }

            switch (_state)
            {
                // Any integer value in the first result update after the in-progress write moves
                // on to writing the arguments; the value itself is not compared.
                case FunctionWriteState.WaitingForResultValueWriteAcknowledge:
                    _state = FunctionWriteState.WaitingForParametersWriteAcknowledge;
                    WriteNextParameter();
                    break;
                // Values other than ready or ErrorValue leave the state as is, so the call keeps
                // waiting.
                case FunctionWriteState.WaitingForResultValueUpdate:
                    if (value == LegacyFunction1Descriptor.ReadyValue)
                    {
                        _paramDocument.ParameterWriteScheduler.WriteFinished(this);
                        _writeFinishedAction();

                        Dispose();
                    }
                    else if (value == LegacyFunction1Descriptor.ErrorValue)
                    {
                        OnError("The function call " + _functionDescriptor.Name.DisplayName + " failed with an error value of " + value);
                    }
                    break;
            }
        }

        /// <summary>
        /// Handler for invoke updates: at the start it checks the invoke reads ready, and after the
        /// invoke write it waits for the value to return to ready.
        /// </summary>
        private void InvokeValueUpdated(IUpdateValue parameter)
        {
            if (_invokeParameter == null || _resultParameter == null)
            {
                return;
            }

            int value = 0;

            try
            {
                value = int.Parse(_invokeParameter.ValueAsString("g", CultureInfo.InvariantCulture));
            }
            catch (FormatException)
            {
                OnError("LegacyFunction1: " + _functionDescriptor.Name.DisplayName + "'s invoke value is unsupported.");
                if (_invokeParameter != null)
                {
                    _invokeParameter.ValueUpdated -= InvokeValueUpdated;
                }
                _invokeParameter = null;
                _resultParameter = null;
                return;
            }

            switch (_state)
            {
                case FunctionWriteState.WaitingForInitialInvokeValue:
                    // Any value other than InvokeReadyValue means a function is running, and the
                    // call fails without writing.
                    if (value == LegacyFunction1Descriptor.InvokeReadyValue)
                    {
                        _state = FunctionWriteState.WaitingForResultValueWriteAcknowledge;
                        // Marks the result as in progress before any argument is written;
                        // ResultParameterWritten then attaches the result handler.
                        _resultParameter.WriteValue(new TextValue(LegacyFunction1Descriptor.InProgressValue.ToString()), ResultParameterWritten, _writeLock);
                    }
                    else
                    {
                        OnError(DateTime.Now.ToString() + " : The device is currently performing a " + _functionDescriptor.Name.DisplayName + " function: " + value + ".");
                        if (_invokeParameter != null)
                        {
                            _invokeParameter.ValueUpdated -= InvokeValueUpdated;
                        }
                    }
                    break;
                case FunctionWriteState.WaitingForInvokeValueReset:
                    // Once the invoke value is back at ready, only the result parameter decides
                    // the outcome, so the invoke handler is detached.
                    if (value == LegacyFunction1Descriptor.InvokeReadyValue)
                    {
                        _state = FunctionWriteState.WaitingForResultValueUpdate;
                        _invokeParameter.ValueUpdated -= InvokeValueUpdated;
                    }
                    break;
                default:
                    break;
            }

            return;
        }

        /// <summary>
        /// Acknowledgement of one argument write; failure names the argument at index minus one,
        /// success writes the next one.
        /// </summary>
        private void ParameterWritten(bool succeeded)
        {
            if (succeeded == false)
            {
                OnError("Function: " + _functionDescriptor.Name.DisplayName + ": Parameter: " + _parameters[_writeParameterIndex - 1].Name.DisplayName + " write failed.");
                return;
            }
            WriteNextParameter();
        }

        /// <summary>
        /// On success waits for the invoke value to return to ready rather than for a result.
        /// </summary>
        private void InvokeParameterWritten(bool succeeded)
        {
            if (succeeded == false)
            {
                OnError("Function: " + _functionDescriptor.Name.DisplayName + ": write failed.");
                return;
            }
            _state = FunctionWriteState.WaitingForInvokeValueReset;
        }

        /// <summary>
        /// After the in-progress write succeeds, attaches the result handler and adds the result
        /// parameter to the polling group, so its next update starts the argument writes.
        /// </summary>
        private void ResultParameterWritten(bool succeeded)
        {
            if (succeeded == false)
            {
                OnError("Function: " + _functionDescriptor.Name.DisplayName + ": write failed.");
                return;
            }
            _resultParameter.ValueUpdated += ResultValueUpdated;
            _resultParameter.AddToPollingGroup(_pollingGroup, this);
        }
    }

    /// <summary>
    /// This is an object used internally by the ControlApp object to invoke an SID Version 2.0 "Type Two" function.
    /// This object preforms the necessary handshaking to complete the function.  
    /// It is disposed of by the ControlApp or any outside user.
    /// </summary>

    public class LegacyFunction2Write : IDisposable
    {
        /// <summary>
        /// States of the Type Two handshake, which uses only the invoke parameter and writes a
        /// caller-chosen value to it.
        /// </summary>
        private enum FunctionWriteState
        {
            WaitingForInitialInvokeValue,
            WaitingForInvokeValueWriteAcknowledge,
            WaitingForInvokeValueUpdate,
            FunctionError
        }

        public delegate void WriteFailedDelegate(string failure);

        private Action _writeFinishedAction;
        private Action<string> _writeFailedDelegate;

        private LegacyFunction2Descriptor _functionDescriptor;
        /// <summary>
        /// Value written to the invoke parameter; supplied by the caller, unlike FunctionWrite,
        /// which writes the descriptor's InvokeValue.
        /// </summary>
        private TextValue _invokeValue;
        private IBasicParameter _invokeParameter;
        private IParameterDocument _paramDocument;
        private IParameterPollingGroup _pollingGroup;
        private FunctionWriteState _state = FunctionWriteState.WaitingForInitialInvokeValue;
        private object _writeLock;

        /// <summary>
        /// Stores the invoke value and callbacks and only queues InitializeParameters on the
        /// scheduler.
        /// </summary>
        public LegacyFunction2Write(LegacyFunction2Descriptor functionDescriptor, TextValue invokeValue, Action writeFinishedAction, Action<string> writeFailedDelegate, IParameterDocument paramDocument, object writeLock = null)
        {
            _functionDescriptor = functionDescriptor;
            _invokeValue = invokeValue;
            _writeFinishedAction = writeFinishedAction;
            _writeFailedDelegate = writeFailedDelegate;
            _paramDocument = paramDocument;
            _pollingGroup = new ParameterPollingGroup();

            _paramDocument.ParameterWriteScheduler.ScheduleWrite(this, InitializeParameters, writeLock);
        }

        /// <summary>
        /// Detaches the invoke handler and disposes the polling group; the handler then sees a null
        /// _invokeParameter for any late update.
        /// </summary>
        public void Dispose()
        {
            if (_invokeParameter != null)
            {
                _invokeParameter.ValueUpdated -= InvokeValueUpdated;

                _invokeParameter = null;
            }

            if (_pollingGroup != null)
            {
                _pollingGroup.Dispose();
            }

            _paramDocument = null;
            _writeFailedDelegate = null;
            _writeFinishedAction = null;
            _functionDescriptor = null;
        }

        private void OnError(string error)
        {
            this._state = FunctionWriteState.FunctionError;
            _paramDocument.ParameterWriteScheduler.WriteFinished(this);
            _writeFailedDelegate(error);

            Dispose();
        }

        /// <summary>
        /// Only the invoke parameter is needed; once found it is subscribed and polled, and its
        /// first update drives InvokeValueUpdated.
        /// </summary>
        private void InitializeParameters(object writeLock)
        {
            _writeLock = writeLock;

            _invokeParameter = _paramDocument.Parameter(_functionDescriptor.InvokeParameterDescriptor);

            if (_invokeParameter == null)
            {
                OnError("Function Parameter: " + _functionDescriptor.InvokeParameterDescriptor.Name.DisplayName + " is not available in this control application.");
                return;
            }

            _invokeParameter.ValueUpdated += InvokeValueUpdated;
            _invokeParameter.AddToPollingGroup(_pollingGroup, this);
        }

        /// <summary>
        /// The state changes before the write so updates arriving before the acknowledgement match
        /// no case.
        /// </summary>
        private void InvokeFunction()
        {
            _state = FunctionWriteState.WaitingForInvokeValueWriteAcknowledge;
            _invokeParameter.WriteValue(_invokeValue, InvokeParameterWritten, _writeLock);
        }

        /// <summary>
        /// Reads the invoke value as an integer in the invariant culture; text that is not an
        /// integer fails the call.
        /// </summary>
        private void InvokeValueUpdated(IUpdateValue parameter)
        {
            if (_invokeParameter == null)
            {
                return;
            }

            int value = 0;
            try
            {
                value = int.Parse(_invokeParameter.ValueAsString("g", CultureInfo.InvariantCulture));
            }
            catch (FormatException)
            {
                OnError("Function: " + _functionDescriptor.Name.DisplayName + "'s value is unsupported.");
                if (_invokeParameter != null)
                {
                    _invokeParameter.ValueUpdated -= InvokeValueUpdated;
                }
                _invokeParameter = null;
                return;
            }

            switch (_state)
            {
                case FunctionWriteState.WaitingForInitialInvokeValue:
                    // Ready and ErrorValue both let the call start, so an earlier failed call does
                    // not block a new one; InvokeFunction then moves the state to waiting for the
                    // write acknowledgement.
                    if (value == LegacyFunction2Descriptor.ReadyValue || value == LegacyFunction2Descriptor.ErrorValue)
                    {
                        _state = FunctionWriteState.WaitingForInvokeValueUpdate;
                        InvokeFunction();
                    }
                    else
                    {
                        OnError(DateTime.Now.ToString() + " : The device is currently performing a " + _functionDescriptor.Name.DisplayName + " function: " + value + ".");
                    }
                    break;
                case FunctionWriteState.WaitingForInvokeValueUpdate:
                    // After the acknowledgement, ready finishes the call and ErrorValue fails it;
                    // any other value keeps it waiting.
                    if (value == LegacyFunction2Descriptor.ReadyValue)
                    {
                        _paramDocument.ParameterWriteScheduler.WriteFinished(this);
                        _writeFinishedAction();

                        Dispose();
                    }
                    else if (value == LegacyFunction2Descriptor.ErrorValue)
                    {
                        OnError("The function call " + _functionDescriptor.Name.DisplayName + " failed with an error value of " + value);
                    }
                    break;
            }
        }

        /// <summary>
        /// Only an acknowledged invoke write lets a later ready value count as completion.
        /// </summary>
        private void InvokeParameterWritten(bool succeeded)
        {
            if (succeeded == false)
            {
                OnError("Function: " + _functionDescriptor.Name.DisplayName + ": write failed.");
                return;
            }
            _state = FunctionWriteState.WaitingForInvokeValueUpdate;
        }
    }

    /// <summary>
    /// This is an object used internally by the ControlApp object to invoke an SID Version 2.0 "Type Three" function.
    /// This object preforms the necessary handshaking to complete the function.  
    /// It is disposed of by the ControlApp or any outside user.
    /// </summary>

    public class LegacyFunction3Write : IDisposable
    {
        public delegate void WriteFailedDelegate(string failure);

        /// <summary>
        /// States of the Type Three handshake, the same sequence as Type Two over the invoke
        /// parameter alone.
        /// </summary>
        private enum FunctionWriteState
        {
            WaitingForInitialInvokeValue,
            WaitingForInvokeValueWriteAcknowledge,
            WaitingForInvokeValueUpdate,
            FunctionError
        }

        private Action _writeFinishedAction;
        private Action<string> _writeFailedDelegate;

        private LegacyFunction3Descriptor _functionDescriptor;
        private TextValue _invokeValue;
        private IBasicParameter _invokeParameter;
        private IParameterDocument _paramDocument;
        /// <summary>
        /// Readonly: assigned once in the constructor and disposed in Dispose.
        /// </summary>
        private readonly IParameterPollingGroup _pollingGroup;
        private FunctionWriteState _state = FunctionWriteState.WaitingForInitialInvokeValue;
        private object _writeLock;

        public LegacyFunction3Write(LegacyFunction3Descriptor functionDescriptor, TextValue invokeValue, Action writeFinishedAction, Action<string> writeFailedDelegate, IParameterDocument paramDocument, object writeLock = null)
        {
            _functionDescriptor = functionDescriptor;
            _invokeValue = invokeValue;
            _writeFinishedAction = writeFinishedAction;
            _writeFailedDelegate = writeFailedDelegate;
            _paramDocument = paramDocument;
            _pollingGroup = new ParameterPollingGroup();

            // Only queues InitializeParameters on the scheduler; nothing is written here.
            _paramDocument.ParameterWriteScheduler.ScheduleWrite(this, InitializeParameters, writeLock);
        }

        /// <summary>
        /// Detaches the invoke handler and disposes the polling group; a late update then meets a
        /// null _invokeParameter and returns.
        /// </summary>
        public void Dispose()
        {
            if (_invokeParameter != null)
            {
                _invokeParameter.ValueUpdated -= InvokeValueUpdated;

                _invokeParameter = null;
            }

            if (_pollingGroup != null)
            {
                _pollingGroup.Dispose();
            }

            _paramDocument = null;
            _writeFailedDelegate = null;
            _writeFinishedAction = null;
            _functionDescriptor = null;
        }

        private void OnError(string error)
        {
            this._state = FunctionWriteState.FunctionError;
            _paramDocument.ParameterWriteScheduler.WriteFinished(this);
            _writeFailedDelegate(error);

            Dispose();
        }

        /// <summary>
        /// Finds and subscribes the invoke parameter and starts polling it, or fails when it is
        /// missing.
        /// </summary>
        private void InitializeParameters(object writeLock)
        {
            _writeLock = writeLock;

            _invokeParameter = _paramDocument.Parameter(_functionDescriptor.InvokeParameterDescriptor);

            if (_invokeParameter == null)
            {
                OnError("Function Parameter: " + _functionDescriptor.InvokeParameterDescriptor.Name.DisplayName + " is not available in this control application.");
                return;
            }

            _invokeParameter.ValueUpdated += InvokeValueUpdated;
            _invokeParameter.AddToPollingGroup(_pollingGroup, this);
        }

        private void InvokeFunction()
        {
            _state = FunctionWriteState.WaitingForInvokeValueWriteAcknowledge;
            _invokeParameter.WriteValue(_invokeValue, InvokeParameterWritten, _writeLock);
        }

        /// <summary>
        /// Works like the Type Two handler but parses an unsigned value and compares it with
        /// LegacyFunction3Descriptor's ReadyValue and ErrorValue.
        /// </summary>
        private void InvokeValueUpdated(IUpdateValue parameter)
        {
            if (_invokeParameter == null)
            {
                return;
            }

            uint value = 0x00;
            try
            {
                // uint.Parse rejects a negative or too large value with OverflowException, which
                // fails the call like text that is no number.
                value = uint.Parse(_invokeParameter.ValueAsString("g", CultureInfo.InvariantCulture));
            }
            catch (Exception e) when (e is FormatException || e is OverflowException)
            {
                OnError("Function: " + _functionDescriptor.Name.DisplayName + "'s value is unsupported.");
                if (_invokeParameter != null)
                {
                    _invokeParameter.ValueUpdated -= InvokeValueUpdated;
                }
                _invokeParameter = null;
                return;
            }

            switch (_state)
            {
                case FunctionWriteState.WaitingForInitialInvokeValue:
                    // Ready or ErrorValue lets the call start; any other value means a function is
                    // running and the call fails without writing.
                    if (value == LegacyFunction3Descriptor.ReadyValue || value == LegacyFunction3Descriptor.ErrorValue)
                    {
                        _state = FunctionWriteState.WaitingForInvokeValueUpdate;
                        InvokeFunction();
                    }
                    else
                    {
                        OnError(DateTime.Now.ToString() + " : The device is currently performing a " + _functionDescriptor.Name.DisplayName + " function: " + value + ".");
                    }
                    break;
                case FunctionWriteState.WaitingForInvokeValueUpdate:
                    // After the acknowledgement, ready finishes the call and ErrorValue fails it;
                    // other values keep it waiting.
                    if (value == LegacyFunction3Descriptor.ReadyValue)
                    {
                        _paramDocument.ParameterWriteScheduler.WriteFinished(this);
                        _writeFinishedAction();

                        Dispose();
                    }
                    else if (value == LegacyFunction3Descriptor.ErrorValue)
                    {
                        OnError("The function call " + _functionDescriptor.Name.DisplayName + " failed with an error value of " + value);
                    }
                    break;
            }
        }

        /// <summary>
        /// On success the state accepts a completion value from the next updates.
        /// </summary>
        private void InvokeParameterWritten(bool succeeded)
        {
            if (succeeded == false)
            {
                OnError("Function: " + _functionDescriptor.Name.DisplayName + ": write failed.");
                return;
            }
            _state = FunctionWriteState.WaitingForInvokeValueUpdate;
        }
    }
}
