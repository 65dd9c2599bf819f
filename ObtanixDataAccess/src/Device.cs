using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// A connected device (a session) bound to a device of the tool, or to none while firmware is
    /// loaded: its security and the parameter document opened for it. The network creates it
    /// (INetwork.CreateDevice) and disposes it (DestroyDevice). The document comes from the
    /// network's ParameterDocumentCache, so a device bound again after a reconnect finds its
    /// document, and its values, again.
    /// </summary>
    public class Device : IDisposable
    {
        private readonly ISession _session;
        private readonly DesignedDeviceApplication _designedDevice;
        private readonly ISecurity _security;
        private readonly ParameterDocumentCache _parameterDocumentCache;
        private IParameterDocument _parameterDocument;
        private bool _wasLoggedIn;
        private bool _isDisposed;

        public event Action<IParameterDocument> ParameterDocumentAvailable;
        public event Action<IParameterDocument> ParameterDocumentUnavailable;
        private Action<Device> _securityInitialized;
        public event Action<Device> SecurityLevelChanged;

        /// <summary>
        /// Raised when the security is initialized (again after each reconnect); a listener added
        /// once it is initialized hears of it at once, as the security's own listeners do.
        /// </summary>
        public event Action<Device> SecurityInitialized
        {
            add
            {
                _securityInitialized += value;
                if (_security != null && _security.IsInitialized)
                {
                    value(this);
                }
            }
            remove { _securityInitialized -= value; }
        }

        /// <summary>
        /// Raised when the log-in that the device repeats after its session reconnected fails.
        /// </summary>
        public event Action<Device> SecurityReLogInFailed;

        public event Action<Device> Disposed;

        /// <param name="security">Null when the device has no security.</param>
        public Device(DeviceBinding binding, ISecurity security, ParameterDocumentCache parameterDocumentCache)
        {
            _session = binding.Session;
            _designedDevice = binding.DesignedDevice;
            _security = security;
            _parameterDocumentCache = parameterDocumentCache;
            if (_security != null)
            {
                _security.SecurityLevelChanged += SecurityLevelChangedHandler;
                _security.SecurityInitialized += SecurityInitializedHandler;
                DASecurity daSecurity = _security as DASecurity;
                if (daSecurity != null)
                {
                    // It follows the documents of this device.
                    daSecurity.Device = this;
                }
            }
        }

        public ISession Session => _session;

        public string Identifier => _session.Identifier;

        /// <summary>
        /// Null until OpenParameterDocument; kept after the document becomes unavailable.
        /// </summary>
        public IParameterDocument ParameterDocument => _parameterDocument;

        public ISecurity Security => _security;

        public bool SupportsSecurity => _security != null;

        public bool IsLoggedIn => _security != null && _security.IsLoggedIn;

        public bool IsBound => _designedDevice != null;

        public bool BoundTo(DesignedDeviceApplication designedDevice)
        {
            return _designedDevice == designedDevice;
        }

        /// <summary>
        /// Gets this device's document from the cache. ParameterDocumentAvailable is raised now if
        /// the session is connected, and again whenever it reconnects.
        /// </summary>
        public void OpenParameterDocument()
        {
            _parameterDocumentCache.ParameterDocumentAvailable += CacheParameterDocumentAvailable;
            _parameterDocumentCache.ParameterDocumentUnavailable += CacheParameterDocumentUnavailable;
            _parameterDocument = _parameterDocumentCache.GetParameterDocument(_session, new ToolDeviceToSidSpecificationsMap(_designedDevice));
        }

        /// <summary>
        /// Logs in with the credentials kept for this device and its SID.
        /// </summary>
        public void LogIn(IDictionary<DeviceIdAndSidSpecification, object> credentials, Action<Device> loginSucceeded, Action<Device> loginFailed)
        {
            _security.LogIn(credentials,
                security => loginSucceeded?.Invoke(this),
                (security, exception) =>
                {
                    Trace.WriteLine("Security login failed: " + exception.Message, "Data Access");
                    loginFailed?.Invoke(this);
                });
        }

        /// <summary>
        /// The users of the document are told it is gone before Disposed is raised.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }
            _isDisposed = true;
            _parameterDocumentCache.ParameterDocumentAvailable -= CacheParameterDocumentAvailable;
            _parameterDocumentCache.ParameterDocumentUnavailable -= CacheParameterDocumentUnavailable;
            if (_parameterDocument != null && _parameterDocument.Session == _session && _session.IsConnected)
            {
                ParameterDocumentUnavailable?.Invoke(_parameterDocument);
            }
            if (_security != null)
            {
                _security.SecurityLevelChanged -= SecurityLevelChangedHandler;
                _security.SecurityInitialized -= SecurityInitializedHandler;
            }
            Disposed?.Invoke(this);
        }

        private void CacheParameterDocumentAvailable(IParameterDocument parameterDocument)
        {
            if (parameterDocument.Session != _session)
            {
                return;
            }
            _parameterDocument = parameterDocument;
            ParameterDocumentAvailable?.Invoke(parameterDocument);
        }

        private void CacheParameterDocumentUnavailable(IParameterDocument parameterDocument)
        {
            if (parameterDocument.Session == _session)
            {
                ParameterDocumentUnavailable?.Invoke(parameterDocument);
            }
        }

        private void SecurityLevelChangedHandler(ISecurity security)
        {
            _wasLoggedIn = security.IsLoggedIn;
            SecurityLevelChanged?.Invoke(this);
        }

        /// <summary>
        /// Security initializes again after each reconnect. A device that was logged in before
        /// logs in again with its last credentials before its listeners hear of it.
        /// </summary>
        private void SecurityInitializedHandler(ISecurity security)
        {
            if (_wasLoggedIn && !security.IsLoggedIn && security.ReadyForLogIn)
            {
                security.ReLogin(null, (failedSecurity, exception) =>
                {
                    Trace.WriteLine("Security re-login failed: " + exception.Message, "Data Access");
                    SecurityReLogInFailed?.Invoke(this);
                });
            }
            _securityInitialized?.Invoke(this);
        }
    }
}
