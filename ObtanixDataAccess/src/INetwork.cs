/*
 * Contract for a communication network that connects to devices and holds their sessions. Connect
 * reports failure through a string callback. New sessions and devices are announced through
 * SessionCreated and DeviceCreated, while StatusChanged, Disconnected and Disposed signal
 * lifecycle changes. Devices are created, found or destroyed by DeviceBinding or by session. The
 * network also supplies polling groups, a polling-group provider and an
 * IApplicationProtocolFactory, and lists the parameter documents that still have unsaved changes.
 */
using System;
using System.ComponentModel;
using Obtanix.Sid.Descriptors;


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

        void Connect(bool interfaceDescriptoinRequired, Action<string> connectFailed);
        void Disconnect();
        /// <summary>
        /// Unlike the parameterless overload, this one receives the specific sessions to
        /// disconnect.
        /// </summary>
        void Disconnect(ISession[] sessions);
        string ToString();
        string CommunicationStatistics{ get;}

        void SuspendCommunications();
        void RestoreCommunications();

        INetworkProperties Properties { get; }
        int ReconnectingDeviceCount { get; }
        int ConnectedDeviceCount { get; }

        bool IsSingleDeviceNetwork { get; }

        /// <summary>
        /// Whether an application (firmware) can be loaded into devices on this network.
        /// </summary>
        bool SupportsApplicationLoading { get; }
        IParameterPollingGroup CreatePollingGroup();
        IParameterPollingGroupProvider CreatePollingGroupProvider();
        IApplicationProtocolFactory ApplicationProtocolFactory { get; }

        bool OwnsSession(ISession session);
        ISession[] Sessions { get; }
        ISession GetSession(String SessionId);
        Device CreateDevice(DeviceBinding binding);
        Device GetDevice(DeviceBinding binding);
        void DestroyDevice(ISession session);
        Device GetDevice(ISession session);
        Device[] Devices { get; }
        IParameterDocument[] GetParameterDocumentsWithUnsavedChanges();
        
        
   }
}
