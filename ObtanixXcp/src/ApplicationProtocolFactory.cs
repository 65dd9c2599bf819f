/*
 * Creates a session on a CAN channel for each device identifier held in the XCP protocol
 * properties, skipping identifiers the caller already has a session for. BuildSessions stores the
 * channel, properties and failure callback in fields. Each new session goes to sessionCreated,
 * while a construction error is queued through the synchronizing object to ConnectRequestFailed.
 * That handler forwards the error only if Dispose and AbortBuildingSessions have not run since,
 * because those clear the callback first.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using Obtanix.Can;
using Obtanix.DataAccess;

namespace Obtanix.Xcp
{
    public class ApplicationProtocolFactory : ICanApplicationProtocolFactory, IApplicationProtocolFactory, IDisposable
    {
        //======================================================================
        // Class private variables
        //======================================================================
        private ICanChannel _canChannel;
        private readonly ISynchronizeInvoke _synchronizingObject;
        private Action<Exception> _connectFailed;
        private readonly TimeSpan _getSlaveIdWaitTime = TimeSpan.FromSeconds(2);
        /// <summary>
        /// Set only by Dispose; failures queued before disposal but run afterwards are then
        /// ignored.
        /// </summary>
        private bool _isDisposed;
        private XcpProtocolProperties _protocolProperties;
        private ParameterBuilder _parameterBuilder = new ParameterBuilder();

        private enum BuildSessionsStatus
        {
            Initialized = 0,
            WaitingForIdentities,
            WaitingForConfirmation,
            /// <summary>
            /// the building has completed
            /// </summary>
            Finished,
        }

        //======================================================================
        // Construction
        //======================================================================

        public ApplicationProtocolFactory(ISynchronizeInvoke synchronizingObject)
        {
            _synchronizingObject = synchronizingObject;
        }

        public void Dispose()
        {
            // The flag is set before aborting, so any failure callback still queued on the
            // synchronizing object returns without reporting.
            _isDisposed = true;

            AbortBuildingSessions();
        }

        public void BuildSessions(ICanChannel channel, IProtocolProperties protocolProperties, bool interfaceDescriptionRequired, Action<Exception> connectFailed, Action<ISession> sessionCreated, ContainsSessionDelegate containsSession)
        {
            _canChannel = channel;
            // The cast throws if the properties are not XCP properties; IsCompatible reports
            // exactly this condition beforehand.
            _protocolProperties = (XcpProtocolProperties)protocolProperties;
            _connectFailed = connectFailed;
            foreach (var identifier in _protocolProperties.LastConnectedDeviceIdentifiers)
            {
                // The identifier is compared in its string form, so calling BuildSessions again
                // adds sessions only for devices not yet present.
                if (containsSession(Session.GetIdentiferAsString(identifier))) continue;

                try
                {
                    // create a session for this identifier
                    ISession session = new Session(identifier, _canChannel, _synchronizingObject, interfaceDescriptionRequired);
                    sessionCreated(session);
                }
                catch (Exception e)
                {
                    // ToString gives the protocol properties text, which is already set at this
                    // point.
                    Debug.WriteLine("Unable to connect to: " + ToString() + "\n");
                    // The error is reported asynchronously on the synchronizing object's thread,
                    // and the loop goes on to the next identifier instead of stopping.
                    _synchronizingObject.BeginInvoke(new Action<Exception>(ConnectRequestFailed), new object[] { e });
                }
            }
        }

        public void AbortBuildingSessions()
        {
            _canChannel = null;
            _connectFailed = null;
        }

        public IParameterBuilder ParameterBuilder
        {
            get { return _parameterBuilder; }
        }

        public bool IsCompatible(IProtocolProperties protocolProperties)
        {
            return protocolProperties is XcpProtocolProperties;
        }

        public ISecurity CreateSecurity(ISession session)
        {
            return null;
        }

        public void ConfigureMessageFilter(ICanChannel canChannel)
        {
        }

        public IDisposable CreateSaveValuesOperation(IParameterDocument paramDocument, uint[] groupIds, SaveFinishedDelegate saveFinishedDelegate, SaveFailedDelegate saveFailedDelegate, ISession session, ISynchronizeInvoke synchronizeObject)
        {
            // Completion is signalled synchronously before returning, and null is returned, so
            // callers must accept a null operation handle.
            saveFinishedDelegate();
            return null;
        }

        public IUpdateGroup CreateUpdateGroup(ISession session, int priority, Action<IUpdateGroup> updated)
        {
            return new UpdateGroup(priority, updated);
        }

        //======================================================================
        // Private accessor methods
        //======================================================================

        private bool IsConnected
        {
            // True from BuildSessions until AbortBuildingSessions or Dispose clears the channel.
            get { return _canChannel != null; }
        }

        //======================================================================
        // Private methods
        //======================================================================

        private void ConnectRequestFailed(Exception e)
        {
            // A null callback means building was aborted after this failure was queued, so the
            // error is dropped.
            if (_isDisposed || _connectFailed == null) return;

            _connectFailed(e);
        }

        public override string ToString()
        {
            // Before the first BuildSessions call there are no properties, so the default type
            // name is used.
            if (_protocolProperties == null)
                return base.ToString();

            return _protocolProperties.ToString();
        }

    }
}
