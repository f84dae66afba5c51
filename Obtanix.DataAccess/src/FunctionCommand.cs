/*
 * Runs one device function for a caller in stages, with the outcome reported through callbacks. If
 * the function has a permissive parameter, that value is read first; when it is false, the caller
 * is offered the enabler function or told the command is disabled. Without a permissive,
 * confirmation is asked when the descriptor requires it. The write is then started according to
 * the descriptor's type, or the native command is used when no function is named. While the
 * command waits, a session reconnect fails it, and Dispose removes the handlers and disposes the
 * operation.
 */
using System;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    public class FunctionCommand : IDisposable
    {
        private readonly IFunctionDescriptor _function;
        private readonly IParameterDocument _parameterDocument;
        private readonly IBasicParameter _permissiveParameter;
        private readonly Func<Action, Action<string>, IDisposable> _nativeCommand;
        private readonly FunctionCommandDescriptor _commandDescriptor;

        private TextValue[] _parameterValues;
        private IDisposable _operation;
        private bool _ended;

        private Action _complete;
        private Action<string> _failed;

        /// <summary>
        /// Parameters: disabled message, enabler confirmation message, and an action that starts
        /// the enabler.
        /// </summary>
        private Action<string, string, Action> _promptToEnable;
        private Action<string, Action> _confirm; //User has to confirm action is permissible from the UI - message, confirmCallback
        private Action<string> _disabled;

        public FunctionCommand(FunctionCommandDescriptor commandDescriptor, 
            Func<Action, Action<string>, IDisposable> nativeCommand, 
            IParameterDocument parameterDocument,
            string defaultConfirmationMessage)
        {
            ConfirmationMessage = defaultConfirmationMessage;
            _nativeCommand = nativeCommand;
            _parameterDocument = parameterDocument;
            _commandDescriptor = commandDescriptor;

            // With no function named, _function stays null and InvokeInternal uses the native
            // command.
            if (_commandDescriptor != null && _commandDescriptor.Function != null)
                _function = parameterDocument.FunctionDescriptor(_commandDescriptor.Function);

            if (FunctionDescriptor != null)
            {
                // The descriptor's confirmation message takes the place of the default when it has
                // one.
                ConfirmationMessage = FunctionDescriptor.ConfirmationMessage ?? defaultConfirmationMessage;
                if (FunctionDescriptor.PermissiveDescriptor != null)
                    _permissiveParameter = parameterDocument.Parameter(FunctionDescriptor.PermissiveDescriptor.PermissiveParameter);
            }
        }

        public void Dispose()
        {
            // A command still waiting for its permissive or the session leaves their events too.
            UnsubscribeEvents();
        }

        public string ConfirmationMessage { get; }

        /// <summary>
        /// A finished operation is kept until this command is disposed, as disposing a lock ends it.
        /// </summary>
        public bool Invoking => _operation != null && !_ended;

        public void Invoke(TextValue[] parameterValues, Action<string, string, Action> promptToEnable, 
            Action<string, Action> confirm, Action<string> disabled, Action complete, Action<string> failed)
        {
            if (complete == null || failed == null) throw new NullReferenceException();

            _parameterDocument.Session.Reconnecting += SessionReconnecting;
            _parameterValues = parameterValues;
            _complete = complete;
            _failed = failed;
            _promptToEnable = promptToEnable;
            _confirm = confirm;
            // Without a disabled callback, a disabled command is reported through failed.
            _disabled = disabled ?? _failed;

            TryGetPermissiveValue();
        }

        private bool SupportsEnabler => FunctionDescriptor?.PermissiveDescriptor?.EnablerFunction != null;

        private FunctionDescriptor EnablerDescriptor => (FunctionDescriptor)_parameterDocument.FunctionDescriptor(FunctionDescriptor?.PermissiveDescriptor?.EnablerFunction);

        private FunctionDescriptor FunctionDescriptor => _function as FunctionDescriptor;

        private void PermissiveParameterUpdated(IUpdateValue updateValue)
        {
            // The value is read before the handler removes itself, so only the first update after
            // the request decides the outcome.
            var isDisabled = !_permissiveParameter.TextValue.AsBoolean();

            _permissiveParameter.ValueUpdated -= PermissiveParameterUpdated;

            if (isDisabled)
            {
                // The enabler is offered only when the descriptor names one and the caller gave a
                // prompt callback; otherwise the command ends as disabled.
                if (SupportsEnabler && _promptToEnable != null)
                {
                    SignalPromptToEnable();
                    return;
                }
                SignalDisabled(FunctionDescriptor.PermissiveDescriptor.DisabledMessage);
                return;
            }

            InvokeInternal();
        }

        private void InvokeInternal()
        {
            // The operation is chosen by the descriptor's runtime type; the legacy 2 and 3 writes
            // take only the first parameter value (null when none were given). A descriptor of any
            // other type starts nothing.
            _ended = false;
            if (_function == null)
                _operation = _nativeCommand(SignalCommandCompleted, SignalFailed);
            else if (_function is FunctionDescriptor)
                _operation = new FunctionWrite((FunctionDescriptor)_function, _parameterValues, SignalCommandCompleted, SignalFailed, _parameterDocument);
            else if (_function is LegacyFunction1Descriptor)
                _operation = new LegacyFunction1Write((LegacyFunction1Descriptor)_function, _parameterValues, SignalCommandCompleted, SignalFailed, _parameterDocument);
            else if (_function is LegacyFunction2Descriptor)
                _operation = new LegacyFunction2Write((LegacyFunction2Descriptor)_function, _parameterValues?[0], SignalCommandCompleted, SignalFailed, _parameterDocument);
            else if (_function is LegacyFunction3Descriptor)
                _operation = new LegacyFunction3Write((LegacyFunction3Descriptor)_function, _parameterValues?[0], SignalCommandCompleted, SignalFailed, _parameterDocument);
        }

        /// <summary>
        /// Called by the caller's prompt once the user accepts. The reconnect handler removed by
        /// SignalPromptToEnable is added again, and after the enabler succeeds
        /// TryGetPermissiveValue reads the permissive again.
        /// </summary>
        private void InvokeEnabler()
        {
            _parameterDocument.Session.Reconnecting += SessionReconnecting;

            if (!_parameterDocument.Session.IsConnected)
            {
                SignalFailed("Connection must estabilished before enabler is invoked.");
                return;
            }

            _operation = new FunctionWrite(EnablerDescriptor, null, TryGetPermissiveValue, SignalFailed, _parameterDocument);
        }

        private void TryGetPermissiveValue()
        {
            if (_permissiveParameter == null)
            {
                // Confirmation is asked only when there is no permissive parameter; the reconnect
                // handler is removed while the user decides, and added again once confirmed.
                if (_confirm != null && FunctionDescriptor != null && FunctionDescriptor.RequiresConfirmation)
                {
                    _parameterDocument.Session.Reconnecting -= SessionReconnecting;
                    _confirm(ConfirmationMessage, () =>
                    {
                        _parameterDocument.Session.Reconnecting += SessionReconnecting;
                        InvokeInternal();
                    });
                }
                else
                {
                    InvokeInternal();
                }
                return;
            }

            // A permissive the user may not read fails the command without a read.
            if (_permissiveParameter.IsReadRestricted)
            {
                SignalFailed("The security level is insufficient to execute this command.");
                return;
            }

            // The permissive's answer arrives in PermissiveParameterUpdated; subscribing without
            // an immediate callback keeps an old value from deciding.
            _permissiveParameter.SubscribeValueUpdatedNoImmediateCallback(PermissiveParameterUpdated);
            _permissiveParameter.UpdateValue();
        }

        private void SessionReconnecting(ISession obj)
        {
            SignalFailed("Connection lost during saving values");
        }

        private void SignalFailed(string errorMessage)
        {
            UnsubscribeEvents();

            _failed(errorMessage);
        }

        private void SignalDisabled(string errorMessage)
        {
            UnsubscribeEvents();

            _disabled(errorMessage);
        }

        /// <summary>
        /// Shared by failure, disable and Dispose: both handlers are removed, any operation is
        /// disposed and the command is marked ended.
        /// </summary>
        private void UnsubscribeEvents()
        {
            if (_permissiveParameter != null)
                _permissiveParameter.ValueUpdated -= PermissiveParameterUpdated;

            if (_parameterDocument.Session != null)
                _parameterDocument.Session.Reconnecting -= SessionReconnecting;

            _operation?.Dispose();
            _ended = true;
        }

        private void SignalPromptToEnable()
        {
            _parameterDocument.Session.Reconnecting -= SessionReconnecting;

            _promptToEnable(FunctionDescriptor.PermissiveDescriptor.DisabledMessage, EnablerDescriptor.ConfirmationMessage, InvokeEnabler);
        }

        private void SignalCommandCompleted()
        {
            // Completion removes only the reconnect handler and leaves the operation for Dispose.
            _parameterDocument.Session.Reconnecting -= SessionReconnecting;
            _ended = true;
            _complete();
        }
    }
}
