/*
 * Represents a communication network that connects asynchronously and then owns the sessions and
 * devices found on it. Callers learn of new sessions and devices, status changes, disconnection
 * and disposal through events rather than return values.
 */
using System;
using System.ComponentModel;
using Obtanix.DataAccess.Formatters;

namespace Obtanix.DataAccess
{
    public interface INetwork : IDisposable, INotifyPropertyChanged
    {
        bool CanConnect { get; }
        event Action<ISession> SessionCreated;
        event Action<INetwork> StatusChanged;
        event Action<INetwork> Disposed;
        event Action<INetwork> Disconnected;
        event Action<Device> DeviceCreated;

        /// <summary>
        /// Connect returns nothing. Failure is reported by calling connectFailed with a message.
        /// </summary>
        void Connect(bool interfaceDescriptoinRequired, Action<string> connectFailed);
        void Disconnect();
        void Disconnect(ISession[] sessions);
        /// <summary>
        /// The new modifier redeclares ToString as part of this interface, so it is callable
        /// through an INetwork reference.
        /// </summary>
        new string ToString();
        string CommunicationStatistics { get; }
        void SuspendCommunications();
        void RestoreCommunications();
        INetworkProperties Properties { get; }
        int ReconnectingDeviceCount { get; }
        int ConnectedDeviceCount { get; }
        bool IsSingleDeviceNetwork { get; }
        IParameterPollingGroup CreatePollingGroup();
        IParameterPollingGroupProvider CreatePollingGroupProvider();
        IApplicationProtocolFactory ApplicationProtocolFactory { get; }
        bool OwnsSession(ISession session);
        ISession[] Sessions { get; }
        ISession GetSession(string SessionId);
        /// <summary>
        /// A device is created from a DeviceBinding and can then be found either by that binding or
        /// by its session. DestroyDevice is keyed by session.
        /// </summary>
        Device CreateDevice(DeviceBinding binding);
        Device GetDevice(DeviceBinding binding);
        void DestroyDevice(ISession session);
        Device GetDevice(ISession session);
        Device[] Devices { get; }
        IParameterDocument[] GetParameterDocumentsWithUnsavedChanges();
        string TelemetryName { get; }
    }
}
