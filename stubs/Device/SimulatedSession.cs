// Stand-in for a session with a device (see SimulatedDevice.cs): connecting, reading the SID it
// holds, security through the program's DASecurity, run status, Save Values and Lock I/O.
using System;
using System.ComponentModel;
using Obtanix.DataAccess.Security;
using Obtanix.Sid;

namespace Obtanix.DataAccess.Simulation
{
    public class SimulatedSession : ISession
    {
        public SimulatedSession(SimulatedDevice device)
        {
            Device = device;
            SidDocument = device.SidDocument;
        }

        public SimulatedDevice Device { get; }

        public event Action<ISession> IdentifyingDevice { add { } remove { } }
        public event Action<ISession> SidRequested { add { } remove { } }
        public event SessionConnectedDelegate Connected;
        public event Action<ISession> Reconnecting { add { } remove { } }
        public event Action<ISession> Disposed;
        public event Action<ISession> Aborted { add { } remove { } }
        public event Action<ISession> DeviceIdentityChanged { add { } remove { } }
        public event SessionCredentialsRequiredDelegate CredentialsRequested { add { } remove { } }
        public event SessionFingerPrintConfirmationRequiredDelegete FingerPrintConfirmationRequested { add { } remove { } }
        public event PropertyChangedEventHandler PropertyChanged { add { } remove { } }

        public Status Status => null;
        public ISidDocument SidDocument { get; set; }
        public bool IsConnected { get; private set; }
        public bool IsDisposed { get; private set; }
        public string Identifier => Device.DeviceId;
        public string DeviceId => Device.DeviceId;
        public string DeviceNetworkId => Device.DeviceId;
        public ApplicationIdentifier ApplicationId => null;
        public string CommunicationStatistics => string.Empty;
        public bool SupportsSaveValues => true;
        public bool SupportsLockIO => true;
        public bool SupportsSecurityLogIn => SidDocument.SecurityDescriptor != null;
        public ISecurity Security { get; private set; }
        public bool IsLoggedInWithCredentials => Security?.IsLoggedInWithCredentials ?? false;

        public void Connect()
        {
            IsConnected = true;
            Connected?.Invoke(this, false);
        }

        /// <summary>The SID was handed over with the device.</summary>
        public bool GetSidFromDevice(ISidDocumentProvider sidProvider, Action<string> failed)
        {
            return SidDocument != null;
        }

        public void CreateSecurity()
        {
            Security = SupportsSecurityLogIn ? new DASecurity(this) : null;
        }

        /// <summary>A device without security allows every level.</summary>
        public bool AuthorizedAt(int level)
        {
            return Security == null || Security.AuthorizedAt(level);
        }

        public IDisposable SaveValues(Action saveFinished, Action<string> saveFailed)
        {
            Device.SaveValues();
            saveFinished();
            return null;
        }

        public IDisposable LockIO(Action lockIOFinished, Action<string> lockIOFailed)
        {
            Device.IsIOLocked = true;
            lockIOFinished();
            return new Release(() => Device.IsIOLocked = false);
        }

        /// <summary>The device controls its outputs unless they are locked.</summary>
        public void GetRunStatus(GetRunStatusResult getRunStatusFinished)
        {
            getRunStatusFinished(SessionRequestResult.Succeeded, !Device.IsIOLocked);
        }

        public void Reset(Action<SessionRequestResult> resetFinished)
        {
            resetFinished(SessionRequestResult.NotSupported);
        }

        public void Dispose()
        {
            IsConnected = false;
            IsDisposed = true;
            Disposed?.Invoke(this);
        }

        private class Release : IDisposable
        {
            private Action _release;

            public Release(Action release)
            {
                _release = release;
            }

            public void Dispose()
            {
                _release?.Invoke();
                _release = null;
            }
        }
    }
}
