/*
 * Routes parameter document availability from the devices of the current network to registered
 * users, each paired with a delegate that supplies its polling group. Device-bound users
 * implementing IDeviceAssociate hear only about documents associated with their DeviceName, while
 * independent users hear about every document and every security level change. An INetworkProvider
 * reports network changes, and the registry then hooks each device's events so that document and
 * security notices flow into ParametersAvailable, ParametersUnavailable and
 * DeviceSecurityLevelChanged. The provider dictionary is shared by both user lists, so each
 * unregister keeps a user's entry while the other list still holds that user.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obtanix.DataAccess
{
    public class ParameterDocumentUserRegistry : IDisposable
    {
        public delegate IParameterPollingGroup PollingGroupProviderDelegate();

        private readonly INetworkProvider _networkProvider;
        private INetwork _network;
        private List<IParameterDocumentUser> _parameterDocumentUsers = new List<IParameterDocumentUser>();
        /// <summary>
        /// One provider per user across both lists; the first delegate registered for a user is the
        /// one kept.
        /// </summary>
        private Dictionary<IParameterDocumentUser, PollingGroupProviderDelegate> _pollingGroupProviders = new Dictionary<IParameterDocumentUser, PollingGroupProviderDelegate>();
        private List<IParameterDocumentUser> _parameterDocumentIndependentListeners = new List<IParameterDocumentUser>();
        /// <summary>
        /// Documents reported available and not yet reported unavailable, in arrival order; index 0
        /// is what a new independent user receives.
        /// </summary>
        private List<IParameterDocument> _parameterDocuments = new List<IParameterDocument>();

        public ParameterDocumentUserRegistry(INetworkProvider networkProvider)
        {
            _networkProvider = networkProvider;
            _networkProvider.NetworkChanged += NetworkChanged;
        }

        /// <summary>
        /// Without a provider no network is ever attached, so documents arrive only through direct
        /// calls to ParametersAvailable and ParametersUnavailable.
        /// </summary>
        public ParameterDocumentUserRegistry()
        {
        }

        public void Dispose()
        {
            if (_networkProvider != null)
            {
                _networkProvider.NetworkChanged -= NetworkChanged;
            }

            // Passing null detaches the current network's device handlers through the same path as
            // a network change.
            if (_network != null)
            {
                NetworkChanged(null);
            }

            // ClearListeners runs before the document list is cleared because it walks the
            // documents to find which device-bound users to notify.
            ClearListeners();
            _parameterDocuments.Clear();
        }

        public INetworkProvider NetworkProvider { get { return _networkProvider; } }

        public bool IsRegistered(IParameterDocumentUser parameterDocumentUser)
        {
            return _parameterDocumentUsers.Contains(parameterDocumentUser) ||
                _parameterDocumentIndependentListeners.Contains(parameterDocumentUser);
        }

        public void RegisterParameterDocumentUser(IParameterDocumentUser parameterDocumentUser, PollingGroupProviderDelegate getPollingGroup)
        {
            // A user that already has a provider entry, from either registration method, is not
            // added to the device-bound list again and keeps its first provider; the notification
            // below still runs and uses the delegate passed in this call.
            if (!_pollingGroupProviders.ContainsKey(parameterDocumentUser))
            {
                _parameterDocumentUsers.Add(parameterDocumentUser);
                _pollingGroupProviders.Add(parameterDocumentUser, getPollingGroup);
            }

            // The user gets the first held document associated with its DeviceName; a user that
            // does not implement IDeviceAssociate matches nothing and is told parameters are
            // unavailable.
            var parameterDocument = _parameterDocuments.FirstOrDefault(doc =>
            {
                var deviceAssociate = parameterDocumentUser as IDeviceAssociate;
                return deviceAssociate != null && doc.IsAssociatedWithDevice(deviceAssociate.DeviceName);
            });

            if (parameterDocument != null)
            {
                parameterDocumentUser.ParametersAvailable(parameterDocument, getPollingGroup());
            }
            else
            {
                parameterDocumentUser.ParametersUnavailable(getPollingGroup());
            }
        }

        public void UnregisterParameterDocumentUser(IParameterDocumentUser parameterDocumentUser)
        {
            _parameterDocumentUsers.Remove(parameterDocumentUser);
            PollingGroupProviderDelegate pollingGroup;
            // Every unregister sends a final unavailable notice when a provider exists, even if no
            // document was ever delivered to the user.
            if (_pollingGroupProviders.TryGetValue(parameterDocumentUser, out pollingGroup))
            {
                parameterDocumentUser.ParametersUnavailable(pollingGroup());
            }

            // Keeps the shared entry while the user is still registered as an independent
            // listener.
            if (!_parameterDocumentIndependentListeners.Contains(parameterDocumentUser))
            {
                _pollingGroupProviders.Remove(parameterDocumentUser);
            }
        }

        public void RegisterIndependentParameterDocumentUser(
            IParameterDocumentUser parameterDocumentUser, PollingGroupProviderDelegate pollingGroup)
        {
            if (!_parameterDocumentIndependentListeners.Contains(parameterDocumentUser))
            {
                _parameterDocumentIndependentListeners.Add(parameterDocumentUser);
            }

            if (!_pollingGroupProviders.ContainsKey(parameterDocumentUser))
            {
                _pollingGroupProviders.Add(parameterDocumentUser, pollingGroup);
            }

            if (ContainsParameterDocuments)
            {
                // Only the oldest held document is delivered at registration; later documents
                // arrive through ParametersAvailable.
                parameterDocumentUser.ParametersAvailable(_parameterDocuments[0], pollingGroup());
            }
            else
            {
                parameterDocumentUser.ParametersUnavailable(pollingGroup());
            }
        }

        public void UnregisterIndependentParameterDocumentUser(IParameterDocumentUser parameterDocumentUser)
        {
            _parameterDocumentIndependentListeners.Remove(parameterDocumentUser);
            PollingGroupProviderDelegate pollingGroup;
            if (_pollingGroupProviders.TryGetValue(parameterDocumentUser, out pollingGroup))
            {
                parameterDocumentUser.ParametersUnavailable(pollingGroup());
            }

            if (!_parameterDocumentUsers.Contains(parameterDocumentUser))
            {
                _pollingGroupProviders.Remove(parameterDocumentUser);
            }
        }

        /// <summary>
        /// A device-bound user associated with several held documents is notified once per matching
        /// document. The ToArray copies let callbacks register or unregister users while these
        /// loops run, and the Contains checks skip users removed in the meantime.
        /// </summary>
        public void ClearListeners()
        {
            foreach (var parameterDocument in _parameterDocuments)
            {
                foreach (var parameterDocumentUser in _parameterDocumentUsers.ToArray())
                {
                    var deviceAssociate = parameterDocumentUser as IDeviceAssociate;
                    if (_parameterDocumentUsers.Contains(parameterDocumentUser) && deviceAssociate != null && parameterDocument.IsAssociatedWithDevice(deviceAssociate.DeviceName))
                    {
                        parameterDocumentUser.ParametersUnavailable(_pollingGroupProviders[parameterDocumentUser]());
                    }
                }
            }

            foreach (var parameterDocumentUser in _parameterDocumentIndependentListeners.ToArray())
            {
                if (_parameterDocumentIndependentListeners.Contains(parameterDocumentUser))
                {
                    parameterDocumentUser.ParametersUnavailable(_pollingGroupProviders[parameterDocumentUser]());
                }
            }

            // The collections are emptied only after the notices, because the notices read each
            // user's provider from the dictionary.
            _parameterDocumentUsers.Clear();
            _pollingGroupProviders.Clear();
            _parameterDocumentIndependentListeners.Clear();
        }

        public bool ContainsParameterDocuments
        {
            get
            {
                return _parameterDocuments.Count > 0;
            }
        }

        public void ParametersAvailable(IParameterDocument parameterDocument)
        {
            // A document reported twice is stored once, but its users are notified again on each
            // report.
            if (!_parameterDocuments.Contains(parameterDocument))
            {
                _parameterDocuments.Add(parameterDocument);
            }

            // The same snapshot-and-recheck pattern as in ClearListeners is used here and in the
            // two methods below.
            foreach (var parameterDocumentUser in _parameterDocumentUsers.ToArray())
            {
                if (_parameterDocumentUsers.Contains(parameterDocumentUser))
                {
                    var deviceAssociate = parameterDocumentUser as IDeviceAssociate;
                    if (deviceAssociate != null && parameterDocument.IsAssociatedWithDevice(deviceAssociate.DeviceName))
                    {
                        parameterDocumentUser.ParametersAvailable(parameterDocument, _pollingGroupProviders[parameterDocumentUser]());
                    }
                }
            }

            foreach (var parameterDocumentUser in _parameterDocumentIndependentListeners.ToArray())
            {
                if (_parameterDocumentIndependentListeners.Contains(parameterDocumentUser))
                {
                    parameterDocumentUser.ParametersAvailable(parameterDocument, _pollingGroupProviders[parameterDocumentUser]());
                }
            }
        }

        public void ParametersUnavailable(IParameterDocument parameterDocument)
        {
            // Removing a document that is not held leaves the list unchanged, and users are still
            // notified.
            _parameterDocuments.Remove(parameterDocument);

            foreach (var parameterDocumentUser in _parameterDocumentUsers.ToArray())
            {
                if (_parameterDocumentUsers.Contains(parameterDocumentUser))
                {
                    var deviceAssociate = parameterDocumentUser as IDeviceAssociate;
                    if (deviceAssociate != null && parameterDocument.IsAssociatedWithDevice(deviceAssociate.DeviceName))
                    {
                        parameterDocumentUser.ParametersUnavailable(_pollingGroupProviders[parameterDocumentUser]());
                    }
                }
            }

            foreach (var parameterDocumentUser in _parameterDocumentIndependentListeners.ToArray())
            {
                if (_parameterDocumentIndependentListeners.Contains(parameterDocumentUser))
                {
                    parameterDocumentUser.ParametersUnavailable(_pollingGroupProviders[parameterDocumentUser]());
                }
            }
        }

        /// <summary>
        /// Device-bound users are matched against the document currently attached to the device;
        /// independent users are notified for every device.
        /// </summary>
        public void DeviceSecurityLevelChanged(Device device)
        {
            foreach (var parameterDocumentUser in _parameterDocumentUsers.ToArray())
            {
                if (_parameterDocumentUsers.Contains(parameterDocumentUser))
                {
                    var deviceAssociate = parameterDocumentUser as IDeviceAssociate;
                    if (deviceAssociate != null && device.ParameterDocument.IsAssociatedWithDevice(deviceAssociate.DeviceName))
                    {
                        parameterDocumentUser.SecurityLevelChanged(_pollingGroupProviders[parameterDocumentUser]());
                    }
                }
            }

            foreach (var parameterDocumentUser in _parameterDocumentIndependentListeners.ToArray())
            {
                if (_parameterDocumentIndependentListeners.Contains(parameterDocumentUser))
                {
                    parameterDocumentUser.SecurityLevelChanged(_pollingGroupProviders[parameterDocumentUser]());
                }
            }
        }

        private void NetworkChanged(INetwork network)
        {
            // The old network's devices are unhooked without any unavailable notice, so their
            // documents stay in _parameterDocuments.
            if (_network != null)
            {
                _network.DeviceCreated -= DeviceCreated;
                foreach (var device in _network.Devices)
                {
                    RemoveDeviceListeners(device);
                }
            }

            _network = network;

            if (_network != null)
            {
                _network.DeviceCreated += DeviceCreated;
                // Devices already on the network are hooked by calling DeviceCreated directly, and
                // a document is pushed only when the device has one and its session is connected;
                // Session is read only when ParameterDocument is non-null.
                foreach (var device in _network.Devices)
                {
                    DeviceCreated(device);
                    if (device.ParameterDocument != null && device.Session.IsConnected)
                    {
                        ParametersAvailable(device.ParameterDocument);
                    }
                }
            }
        }

        /// <summary>
        /// Hooks a device's events; NetworkChanged also calls this for devices already present
        /// when the network is attached, and passes on their documents already available.
        /// </summary>
        private void DeviceCreated(Device device)
        {
            // A disposed device unhooks itself; this handler does not report its document as
            // unavailable.
            device.Disposed += RemoveDeviceListeners;
            // The security handler is attached only for devices that support security, while
            // RemoveDeviceListeners detaches it regardless.
            if (device.SupportsSecurity)
            {
                device.SecurityLevelChanged += DeviceSecurityLevelChanged;
            }
            device.ParameterDocumentUnavailable += ParametersUnavailable;
            device.ParameterDocumentAvailable += ParametersAvailable;
        }

        private void RemoveDeviceListeners(Device device)
        {
            device.Disposed -= RemoveDeviceListeners;
            device.SecurityLevelChanged -= DeviceSecurityLevelChanged;
            device.ParameterDocumentUnavailable -= ParametersUnavailable;
            device.ParameterDocumentAvailable -= ParametersAvailable;
        }
    }
}
