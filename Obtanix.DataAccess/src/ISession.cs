/*
 * Represents one connection to a device. Its events follow the device being identified, the SID
 * being requested, connecting or reconnecting, abort and disposal. Other events ask for
 * credentials or fingerprint confirmation. Reset, run status, lock IO and saving values run
 * asynchronously and report through callbacks. LockIO and SaveValues also return an IDisposable.
 */
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using System;
using System.ComponentModel;
using Obtanix.DataAccess.Security;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// NotSupported and SecurityLockout are kept apart from Failed, so callers can tell why a
    /// request such as Reset did not succeed.
    /// </summary>
    public enum SessionRequestResult
    {
        Succeeded,
        Failed,
        SecurityLockout,
        NotSupported
    }
    /// <summary>
    /// isReconnecting lets one Connected handler separate a first connection from a reconnection.
    /// </summary>
    public delegate void SessionConnectedDelegate(ISession session, bool isReconnecting);
    /// <summary>
    /// The handler gets an Action to call with the credentials it obtains. Fingerprint confirmation
    /// works the same way.
    /// </summary>
    public delegate void SessionCredentialsRequiredDelegate(ISession session, Action<AccountBasedSecurityCredentials> CredentialsSupplied);
    public delegate void SessionFingerPrintConfirmationRequiredDelegete(FingerPrint fingerPrint, Action<FingerPrint> FingerPrintConfirmed);

    public interface ISession: IDisposable, INotifyPropertyChanged
    {
        event Action<ISession> IdentifyingDevice;
        event Action<ISession> SidRequested;
        event SessionConnectedDelegate Connected;
        event Action<ISession> Reconnecting;
        event Action<ISession> Disposed;
        event Action<ISession> Aborted;
        event Action<ISession> DeviceIdentityChanged;
        event SessionCredentialsRequiredDelegate CredentialsRequested;
        event SessionFingerPrintConfirmationRequiredDelegete FingerPrintConfirmationRequested;

        Status Status { get; }
        ISidDocument SidDocument { get; set; }
        bool IsConnected { get; }
        bool IsDisposed { get; }
        string Identifier { get; }
        string DeviceId { get; }
        string DeviceNetworkId { get; }
        /// <summary>
        /// Returns a bool and also takes a failed callback that receives a message.
        /// </summary>
        bool GetSidFromDevice(ISidDocumentProvider sidProvider, Action<string> failed);
        ApplicationIdentifier ApplicationId { get; }
        string CommunicationStatistics { get;}
        IDisposable LockIO(Action lockIOFinished, Action<string> lockIOFailed);
        void Reset(Action<SessionRequestResult> resetFinished);
        void GetRunStatus(GetRunStatusResult getRunStatusFinished);
        bool SupportsSaveValues { get; }
        bool SupportsLockIO { get; }
        bool SupportsSecurityLogIn { get; }
        ISecurity Security { get; }
        void CreateSecurity();
        bool IsLoggedInWithCredentials { get; }
        /// <summary>
        /// Authorization is checked against an int level. ISecurity has a method of the same shape.
        /// </summary>
        bool AuthorizedAt(int level);
        IDisposable SaveValues(Action saveFinished, Action<string> saveFailed);
    }
}
