using System;
using System.ComponentModel;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Tests
{
    /// <summary>
    /// Test doubles for a device's session and protocol: values are kept in memory and reads and
    /// writes complete at once. Only what the parameter tests reach does anything.
    /// </summary>
    internal class InTestSession : ISession
    {
        public InTestSession(ISidDocument sidDocument)
        {
            SidDocument = sidDocument;
        }

        public int SecurityLevel { get; set; } = int.MaxValue;
        public ISidDocument SidDocument { get; set; }
        public bool IsConnected => true;
        public bool AuthorizedAt(int level) => level <= SecurityLevel;

        public event Action<ISession> IdentifyingDevice { add { } remove { } }
        public event Action<ISession> SidRequested { add { } remove { } }
        public event SessionConnectedDelegate Connected { add { } remove { } }
        public event Action<ISession> Reconnecting { add { } remove { } }
        public event Action<ISession> Disposed { add { } remove { } }
        public event Action<ISession> Aborted { add { } remove { } }
        public event Action<ISession> DeviceIdentityChanged { add { } remove { } }
        public event SessionCredentialsRequiredDelegate CredentialsRequested { add { } remove { } }
        public event SessionFingerPrintConfirmationRequiredDelegete FingerPrintConfirmationRequested { add { } remove { } }
        public event PropertyChangedEventHandler PropertyChanged { add { } remove { } }
        public Status Status => null;
        public bool IsDisposed => false;
        public string Identifier => "in-test";
        public string DeviceId => "in-test";
        public string DeviceNetworkId => "in-test";
        public bool GetSidFromDevice(ISidDocumentProvider sidProvider, Action<string> failed) => false;
        public ApplicationIdentifier ApplicationId => null;
        public string CommunicationStatistics => string.Empty;
        public IDisposable LockIO(Action lockIOFinished, Action<string> lockIOFailed) => throw new NotSupportedException();
        public void Reset(Action<SessionRequestResult> resetFinished) => throw new NotSupportedException();
        public void GetRunStatus(GetRunStatusResult getRunStatusFinished) => throw new NotSupportedException();
        public bool SupportsSaveValues => false;
        public bool SupportsLockIO => false;
        public bool SupportsSecurityLogIn => false;
        public ISecurity Security => null;
        public void CreateSecurity() { }
        public bool IsLoggedInWithCredentials => false;
        public IDisposable SaveValues(Action saveFinished, Action<string> saveFailed) => throw new NotSupportedException();
        public void Dispose() { }
    }

    /// <summary>A value held in memory, as a device would hold it.</summary>
    internal class InTestValueCache : BasicParameterValueCache
    {
        private TextValue _deviceValue;

        public InTestValueCache(ISession session, ParameterDescriptor descriptor) : base(session, descriptor)
        {
            _deviceValue = descriptor.InitialValue;
        }

        private InTestValueCache(InTestValueCache other) : base(other)
        {
            _deviceValue = other._deviceValue;
        }

        public override IBasicParameterValueCache Clone() => new InTestValueCache(this);
        public override void UpdateValue(int priority) => ReadValueFinished(_deviceValue != null, _deviceValue);

        protected override void BeginWrite(TextValue value, int priority, object writeLock = null)
        {
            _deviceValue = value;
            WriteOperationFinished(true, value);
        }

        protected override void BeginWrite2(TextValue value, int priority, object writeLock = null) => BeginWrite(value, priority, writeLock);
    }

    /// <summary>A structure held in memory; a write completes when the device answers it.</summary>
    internal class InTestStructureCache : StructureParameterValueCache<object>
    {
        private TextValue _deviceValue;
        private (object Operation, TextValue Value)? _pendingWrite;

        public InTestStructureCache(ISession session, StructureParameterDescriptor descriptor) : base(session, descriptor)
        {
            _deviceValue = descriptor.InitialValue;
        }

        public void Answer()
        {
            var (operation, value) = _pendingWrite.Value;
            _pendingWrite = null;
            _deviceValue = value;
            FinishWrite(operation, true, value);
        }

        protected override object BeginRead(int priority)
        {
            FinishRead(null, true, _deviceValue);
            return null;
        }

        protected override object BeginWrite(TextValue value, int priority)
        {
            var operation = new object();
            _pendingWrite = (operation, value);
            return operation;
        }

        protected override void AbortOperation(object operation) => _pendingWrite = null;
        protected override bool IsAborted(object operation) => _pendingWrite?.Operation != operation;
    }

    /// <summary>An array held in memory; reads and writes complete at once.</summary>
    internal class InTestArrayCache : IArrayParameterValueCache
    {
        private readonly ParameterDescriptor _descriptor;
        private TextValue[] _deviceValues;

        public InTestArrayCache(ISession session, ParameterDescriptor descriptor)
        {
            Session = session;
            _descriptor = descriptor;
            _deviceValues = descriptor.InitialValue?.Elements;
        }

        public event Action<IUpdateValue> ValueUpdated;
        public event Action Changed;
        public ISession Session { get; set; }
        public DateTime ValueUpdatedTime { get; set; }
        public TextValue TextValue { get; set; }
        public bool IsValued => TextValue != null;
        public bool IsWriting => false;
        public bool CanWriteAtomically => true;
        public bool HasChanges { get; private set; }
        public bool IsReadRestricted => !Session.AuthorizedAt(_descriptor.ReadSecurityLevel);
        public bool IsWriteRestricted => !Session.AuthorizedAt(_descriptor.WriteSecurityLevel);
        public bool IsMultiParameterArray => false;
        public TextValue GetElementValue(uint index) => TextValue[index];
        public void SubscribeValueUpdatedNoImmediateCallback(Action<IUpdateValue> valueUpdated) => ValueUpdated += valueUpdated;
        public void UpdateValue() => UpdateValue(0);
        public void BeUnvalued() => TextValue = null;
        public void AbortReadRequest() { }
        public void AbortWriteRequest() { }
        public void ClearChanges() => HasChanges = false;

        public void UpdateValue(int priority)
        {
            TextValue = new TextValue(_deviceValues);
            ValueUpdated?.Invoke(this);
        }

        public void WriteValues(uint beginIndex, TextValue[] newValues, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
        {
            newValues.CopyTo(_deviceValues, beginIndex);
            HasChanges = true;
            writeFinished(true);
            Changed?.Invoke();
            UpdateValue(priority);
        }

        public void WriteValues2(uint beginIndex, TextValue[] newValues, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
            => WriteValues(beginIndex, newValues, writeFinished, priority, writeLock);
    }

    internal class InTestParameterBuilder : IParameterBuilder
    {
        public IBasicParameter Parameter(ParameterDescriptor descriptor, ISession session, IParameterDocument paramDocument)
            => new BasicParameter(new InTestValueCache(session, descriptor), descriptor, paramDocument);

        public IArrayParameter ArrayParameter(ParameterDescriptor descriptor, ISession session, IParameterDocument paramDocument)
            => new ArrayParameter(new InTestArrayCache(session, descriptor), descriptor, paramDocument);
        public IEventStatusParameter EventStatusParameter(EventStatusDescriptor descriptor, ISession session) => throw new NotSupportedException();
        public ILogicManagerParameter LogicManagerParameter(LogicManagerDescriptor descriptor, ISession session, IParameterDocument paramDocument) => throw new NotSupportedException();
        public InTestStructureCache StructureCache { get; private set; }

        public StructureParameter StructureParameter(StructureParameterDescriptor descriptor, ISession session, IParameterDocument paramDocument)
            => new StructureParameter(StructureCache = new InTestStructureCache(session, descriptor), descriptor, paramDocument.ParameterWriteScheduler);
        public bool IsCompatibleWithSession(ISession session) => true;
    }
}
