/*
 * Connects to a device without user interaction by wrapping the toolkit wizard's device builder
 * and answering each of its requests from values given to the constructor. The constructor
 * subscribes the handlers and calls Build. The wizard then asks in turn for device selection, a
 * SID document, credentials and a security login. Each handler either replies with a Continue call
 * or reports through the failed callback. Successful completion goes straight from the wizard to
 * the finished delegate passed in. The security login is started on the synchronizing object's
 * thread. Dispose detaches the handlers and disposes the wizard.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;
using Obtanix.Sid;

namespace Obtanix.Automation
{
    internal class DeviceBuilder : IDisposable
    {
        private ToolKit.Wizard.DeviceBuilder _deviceBuilder;
        private Action<Exception> _failed;
        private Action<ISession> _sessionSelected;
        private readonly string _deviceId;
        private readonly ISidDocumentProvider _sidDoucmentProvider;
        private readonly object _securityCredentials;
        private readonly ISynchronizeInvoke _synchronizingObject;
        private readonly INetwork _network;

        /// <summary>
        /// The finished delegate and serviceProvider go directly to the wizard. The wizard's own
        /// failures come back through DeviceBuilderFailed, which wraps the reason in an exception.
        /// </summary>
        internal DeviceBuilder(INetwork network, string deviceId, ISidDocumentProvider sidDoucmentProvider, object securityCredentials,
                                  ToolKit.Wizard.DeviceBuilder.DeviceBuilderFinishedDelegate finished, Action<Exception> failed, Action<ISession> sessionSelected,
                                  ISynchronizeInvoke synchronizingObject, IServiceProvider serviceProvider)
        {
            _deviceId = deviceId;
            _sidDoucmentProvider = sidDoucmentProvider;
            _securityCredentials = securityCredentials;
            _sessionSelected = sessionSelected;
            _failed = failed;
            _synchronizingObject = synchronizingObject;
            _network = network;

            // The second argument is true only when a SID document provider was given.
            _deviceBuilder = new ToolKit.Wizard.DeviceBuilder(network, _sidDoucmentProvider != null, finished,
                DeviceBuilderFailed, serviceProvider, _synchronizingObject);

            // The handlers are subscribed before Build, so requests raised while building reach
            // them.
            _deviceBuilder.CredentialsRequested += CredentialsRequested;
            _deviceBuilder.RequestForSidDocument += RequestForSidDocument;
            _deviceBuilder.RequestToSelectDevice += RequestToSelectDevice;
            _deviceBuilder.RequestForSecurityLogin += RequestForSecurityLogin;

            Trace("StartingBuilder");

            _deviceBuilder.Build();
        }

        /// <summary>
        /// Dispose clears the wizard reference, so PreviouslyUsedDeviceNetworkId must not be used
        /// afterwards.
        /// </summary>
        public void Dispose()
        {
            if (_deviceBuilder != null)
            {
                _deviceBuilder.CredentialsRequested -= CredentialsRequested;
                _deviceBuilder.RequestForSidDocument -= RequestForSidDocument;
                _deviceBuilder.RequestToSelectDevice -= RequestToSelectDevice;
                _deviceBuilder.RequestForSecurityLogin -= RequestForSecurityLogin;
                _deviceBuilder.Dispose();
                _deviceBuilder = null;
            }

            _sessionSelected = null;
        }

        public string PreviouslyUsedDeviceNetworkId
        {
            get { return _deviceBuilder.PreviouslyUsedDeviceNetworkId; }
            set { _deviceBuilder.PreviouslyUsedDeviceNetworkId = value; }
        }

        private void DeviceBuilderFailed(string reason)
        {
            _failed(new Exception("Failed to connect: " + reason));
        }

        /// <summary>
        /// The stored credentials object is cast when requested. An object of another type throws
        /// InvalidCastException here, and null is passed on as null.
        /// </summary>
        private void CredentialsRequested(ISession session, Action<AccountBasedSecurityCredentials> CredentialsSupplied)
        {
            CredentialsSupplied((AccountBasedSecurityCredentials) _securityCredentials);
        }

        private void RequestForSidDocument(ISession session)
        {
            try
            {
                // A null or empty _deviceId accepts any session. Otherwise the session identifier
                // must equal it exactly. On a multi-device network a non-matching session is
                // skipped and the wizard is not continued for it. On a single-device network the
                // mismatch is reported as a failure.
                if (!string.IsNullOrEmpty(_deviceId) && !_deviceId.Equals(session.Identifier))
                {
                    Trace("Detected and skipped device - " + session.DeviceNetworkId);

                    // If this is a single-device network, and the device specified is not present its a problem
                    if (_network.IsSingleDeviceNetwork)
                        _failed(new Exception(string.Format("DeviceID's do not match: {0}, {1}", _deviceId, session.Identifier)));

                    return;
                }

                // The SID is looked up by the session's application id. A FormatException thrown
                // here is reported through the failed callback instead of propagating.
                var sidDocument = _sidDoucmentProvider.GetSidDocument(session.ApplicationId);

                if (sidDocument == null)
                {
                    _failed(new Exception("Failed to find SID: " + session.ApplicationId));
                }
                else
                {
                    Trace("Connected to device - " + session.DeviceNetworkId);

                    _deviceBuilder.ContinueWithSidDocument(sidDocument);
                }
            }
            catch (FormatException ex)
            {
                _failed(new Exception("Failed to open interface to device (SID).", ex));
            }
        }

        private void RequestToSelectDevice(INetwork network)
        {
            // Without a device id, the first entry in the network's session list is taken. With
            // one, the session is looked up by that id, and a null result fails below.
            var session = string.IsNullOrEmpty(_deviceId) ? network.Sessions[0] : network.GetSession(_deviceId);

            if (session == null)
            {
                _failed(new ArgumentException("Failed to find device: " + _deviceId));
                return;
            }

            // The owner is told which session was chosen before the wizard continues.
            _sessionSelected(session);
            // A session opened to load an application has no SID, so no designed application.
            _deviceBuilder.ContinueWithDevice(new DeviceBinding(session, session.SidDocument == null ? null : new DesignedDeviceApplication(new DeviceName("toolDeviceName"), session.SidDocument)));
        }

        private void RequestForSecurityLogin(Device device)
        {
            // Credentials that fail the device's own validity check skip the login. The wizard
            // continues with the device's security as it is.
            if (device.Security.IsValidCredentials(_securityCredentials) == false)
            {
                Trace("Skipping security login due to invalid security argument values.");
                _deviceBuilder.ContinueWithSecurity(device.Security);
                return;
            }

            Trace("Security login required; logging in");

            // Switch to the UI thread to perform login
            _synchronizingObject.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        // Login takes a dictionary keyed by device identifier plus SID
                        // specification. Here it holds a single entry for this device.
                        var securityLogInCredentials = new Dictionary<DeviceIdAndSidSpecification, object>();
                        var deviceIdAndSidSpecification = new DeviceIdAndSidSpecification(device.Identifier, device.Session.SidDocument.Specification);

                        securityLogInCredentials.Add(deviceIdAndSidSpecification, _securityCredentials);

                        // The result arrives through LogInSucceeded or LogInFailed. Only success
                        // continues the wizard.
                        device.Security.LogIn(securityLogInCredentials, LogInSucceeded, LogInFailed);
                    }
                    catch (Exception ex)
                    {
                        _failed(new Exception("Security login failed", ex));
                    }
                }), null);
        }

        /// <summary>
        /// A failed login reports the failure and does not continue the wizard.
        /// </summary>
        private void LogInFailed(ISecurity security, Exception exception)
        {
            _failed(new Exception("Security login failed", exception));
        }

        private void LogInSucceeded(ISecurity security)
        {
            Trace("Security login succeeded");
            _deviceBuilder.ContinueWithSecurity(security);
        }

        private void Trace(string msg)
        {
            System.Diagnostics.Trace.WriteLine(msg, GetType().FullName);
        }
    }
}
