/*
 * Keeps one parameter document per session, built through the injected builder, and tells
 * subscribers when a document becomes usable or stops being usable. Documents stay in the list
 * after their session goes away, with Session set to null, so GetParameterDocument can rebind one
 * to a later compatible session instead of building a new one. Session events drive the signals:
 * Reconnecting reports the document unavailable, a Connected that reports a reconnect makes it
 * available again, and Disposed unbinds it through Disconnect. RemoveCollaborators and
 * RestoreCollaborators move the subscriber delegates out to a NetworkCollaborators object and back
 * again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Obtanix.DataAccess
{
    public class ParameterDocumentCache : IDisposable
    {
        private readonly IParameterDocumentBuilder _parameterDocumentBuilder;
        /// <summary>
        /// Backing delegates for the two events; the custom accessors below skip a handler that is
        /// already subscribed.
        /// </summary>
        private Action<IParameterDocument> _parameterDocumentAvailable;
        private Action<IParameterDocument> _parameterDocumentUnavailable;
        /// <summary>
        /// Holds bound and unbound documents in the order they were added, which decides which
        /// compatible document is reused first and which unbound documents are trimmed first.
        /// </summary>
        private List<IParameterDocument> _parameterDocuments = new List<IParameterDocument>();

        public event Action<IParameterDocument> ParameterDocumentAvailable
        {
            add
            {
                // A handler equal to one already subscribed (same target and method) is ignored
                // entirely, including the replay below, so subscribing twice neither doubles calls
                // nor replays documents twice.
                if (_parameterDocumentAvailable == null ||
                    Array.IndexOf(_parameterDocumentAvailable.GetInvocationList(), value) < 0)
                {
                    _parameterDocumentAvailable += value;

                    // Replays every cached document that still has a session to the new handler
                    // alone, so a late subscriber learns about documents signalled before it
                    // subscribed; the session does not have to be connected for this replay.
                    foreach (var parameterDocument in _parameterDocuments)
                    {
                        // Only call the available action if the session for the document is not null
                        if (parameterDocument != null && parameterDocument.Session != null)
                        {
                            value(parameterDocument);
                        }
                    }
                }
            }
            remove
            {
                _parameterDocumentAvailable -= value;
            }
        }

        public event Action<IParameterDocument> ParameterDocumentUnavailable
        {
            add
            {
                // Unlike the available event, nothing is replayed here; a new handler only hears
                // about losses that happen later.
                if (_parameterDocumentUnavailable == null ||
                    Array.IndexOf(_parameterDocumentUnavailable.GetInvocationList(), value) < 0)
                {
                    _parameterDocumentUnavailable += value;
                }
            }
            remove
            {
                _parameterDocumentUnavailable -= value;
            }
        }

        public ParameterDocumentCache(IParameterDocumentBuilder parameterDocumentBuilder)
        {
            _parameterDocumentBuilder = parameterDocumentBuilder;
        }

        /// <summary>
        /// Detaches from every bound session and drops all subscribers without signalling anything;
        /// the document list itself is kept.
        /// </summary>
        public void Dispose()
        {
            foreach (var parameterDocument in _parameterDocuments)
            {
                if (parameterDocument.Session != null)
                {
                    RemoveSessionListeners(parameterDocument.Session);
                }
            }

            ClearAllDelegates();
        }

        public IParameterDocumentBuilder ParameterDocumentBuilder { get { return _parameterDocumentBuilder; } }

        public void Disconnect(ISession session)
        {
            // Sessions are matched by reference, since == on interface-typed values compares
            // references.
            var parameterDocument = _parameterDocuments.Find(delegate(IParameterDocument doc)
                                                                 {
                                                                     return doc.Session == session;
                                                                 });

            if (parameterDocument != null)
            {
                // Signalled before Session is cleared so handlers still see which session the
                // document belonged to.
                SignalParameterDocumentUnavailable(parameterDocument);
                // Clearing Session marks the document unbound: it can then be handed to a
                // compatible session, and it becomes eligible for trimming once more than 20
                // documents are held.
                parameterDocument.Session = null;
                RemoveSessionListeners(session);
            }
        }

        public IParameterDocument GetParameterDocument(ISession session)
        {
            return _parameterDocuments.Find(delegate(IParameterDocument doc)
                                                {
                                                    return doc.Session == session;
                                                });
        }

        /// <summary>
        /// Resolves a document in three steps: a document already bound to the session gets the new
        /// map and is returned without any signal; otherwise the first document whose
        /// IsCompatibleWithSession accepts the session is rebound; otherwise a new one is built and
        /// added.
        /// </summary>
        public IParameterDocument GetParameterDocument(ISession session, ToolDeviceToSidSpecificationsMap toolDeviceToSpecificationsMap)
        {
            var existingDoc = _parameterDocuments.Find(delegate(IParameterDocument doc)
                                                           {
                                                               return doc.Session == session;
                                                           });

            if (existingDoc != null)
            {
                existingDoc.ToolDeviceToSidSpecificationsMap = toolDeviceToSpecificationsMap;
                return existingDoc;
            }

            var disconnectedDoc = _parameterDocuments.Find(delegate(IParameterDocument doc)
                                                               {
                                                                   return doc.IsCompatibleWithSession(session);
                                                               });

            if (disconnectedDoc != null)
            {
                // Rebinding hooks the session's events so its later reconnects and disposal reach
                // this cache.
                disconnectedDoc.Session = session;
                disconnectedDoc.ToolDeviceToSidSpecificationsMap = toolDeviceToSpecificationsMap;
                AddSessionListeners(session);

                // When the session is not connected yet, no signal is sent now; SessionConnected
                // signals only for Connected events that report a reconnect.
                if (session.IsConnected)
                {
                    SignalParameterDocumentAvailable(disconnectedDoc);
                }
                return disconnectedDoc;
            }

            return CreateNewParameterDocument(session, toolDeviceToSpecificationsMap);
        }

        private IParameterDocument CreateNewParameterDocument(ISession session, ToolDeviceToSidSpecificationsMap toolDeviceToSpecificationsMap)
        {
            var parameterDocument = _parameterDocumentBuilder.CreateParameterDocument(session, toolDeviceToSpecificationsMap);
            _parameterDocuments.Add(parameterDocument);
            AddSessionListeners(session);
            if (session.IsConnected)
            {
                SignalParameterDocumentAvailable(parameterDocument);
            }

            // Trims only documents without a session, oldest first, until 20 remain; bound
            // documents are never removed, so the list can stay above 20. For example, with 22
            // documents where those at positions 0, 5 and 9 are unbound, the ones at 0 and 5 are
            // removed and the scan stops at 20. The ToArray copy lets Remove run during the loop.
            if (_parameterDocuments.Count > 20)
            {
                foreach (var oldParameterDocument in _parameterDocuments.ToArray())
                {
                    if (oldParameterDocument.Session == null)
                    {
                        _parameterDocuments.Remove(oldParameterDocument);
                        if (_parameterDocuments.Count <= 20)
                        {
                            break;
                        }
                    }
                }
            }

            return parameterDocument;
        }

        private void SessionConnected(ISession session, bool isReconnecting)
        {
            // A first connection is not handled here; GetParameterDocument already signalled if
            // the session was connected. Only a reconnect, which SessionReconnecting reported as
            // unavailable, makes the document available again.
            if (isReconnecting)
            {
                var parameterDocument = GetParameterDocument(session);
                if (parameterDocument != null)
                {
                    SignalParameterDocumentAvailable(parameterDocument);
                }
            }
        }

        private void SessionDisposed(ISession session)
        {
            Disconnect(session);
        }

        /// <summary>
        /// The document keeps its session binding while reconnecting, so SessionConnected can find
        /// it again afterwards.
        /// </summary>
        private void SessionReconnecting(ISession session)
        {
            var parameterDocument = GetParameterDocument(session);
            if (parameterDocument != null)
            {
                SignalParameterDocumentUnavailable(parameterDocument);
            }
        }

        private void AddSessionListeners(ISession session)
        {
            session.Reconnecting += SessionReconnecting;
            session.Disposed += SessionDisposed;
            session.Connected += SessionConnected;
        }

        private void RemoveSessionListeners(ISession session)
        {
            session.Reconnecting -= SessionReconnecting;
            session.Disposed -= SessionDisposed;
            session.Connected -= SessionConnected;
        }

        private void SignalParameterDocumentAvailable(IParameterDocument document)
        {
            try
            {
                // One try covers the whole multicast call, so a throwing handler stops the
                // remaining handlers and the exception is only traced, not passed to the caller.
                if (_parameterDocumentAvailable != null)
                {
                    _parameterDocumentAvailable(document);
                }
            }
            catch (Exception exception)
            {
                Trace.WriteLine(exception);
            }
        }

        private void SignalParameterDocumentUnavailable(IParameterDocument document)
        {
            // There is no try here, so an exception from an unavailable handler propagates to the
            // caller, for example out of Disconnect before the session is cleared.
            if (document == null)
            {
                return;
            }

            if (_parameterDocumentUnavailable != null)
            {
                _parameterDocumentUnavailable(document);
            }
        }

        /// <summary>
        /// Tells current subscribers that every cached document, bound or not, is unavailable, then
        /// hands the subscriber delegates to collaborators and clears them here, so this cache
        /// signals nobody until RestoreCollaborators.
        /// </summary>
        public void RemoveCollaborators(NetworkCollaborators collaborators)
        {
            foreach (var parameterDocument in _parameterDocuments)
            {
                SignalParameterDocumentUnavailable(parameterDocument);
            }

            collaborators.ParameterDocumentAvailable += _parameterDocumentAvailable;
            collaborators.ParameterDocumentUnavailable += _parameterDocumentUnavailable;
            ClearAllDelegates();
        }

        public void RestoreCollaborators(NetworkCollaborators collaborators)
        {
            // Re-adding through the event accessors rather than the fields replays bound documents
            // to the restored available handlers.
            ClearAllDelegates();

            if (collaborators.ParameterDocumentAvailable != null)
            {
                ParameterDocumentAvailable += collaborators.ParameterDocumentAvailable;
            }

            if (collaborators.ParameterDocumentUnavailable != null)
            {
                ParameterDocumentUnavailable += collaborators.ParameterDocumentUnavailable;
            }
        }

        private void ClearAllDelegates()
        {
            _parameterDocumentAvailable = null;
            _parameterDocumentUnavailable = null;
        }
    }
}
