/*
 * Drives an application load from a file through FirmwareUpdateProcedure, answers each of its
 * requests without user input, and reports progress and completion through the dispatcher. The
 * constructor checks the file, stores its collaborators, subscribes to the session's SidRequested
 * and Aborted events and starts the load at once. Each procedure event either continues the
 * procedure with a fixed answer (no settings preserve, the given network and session, product id
 * acknowledged, provider credentials, a NullSidDocument) or aborts. Handlers update one shared
 * Progress object, and each signal posts a copy of it. Success and failure both end with a last
 * progress, the finished callback and Dispose; failure sets Exception first.
 */
using System;
using System.ComponentModel;
using System.IO;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.ToolKit.Wizard;

namespace Obtanix.Automation
{
    /// <summary>
    /// Allows asynchronous application load to Device.
    /// </summary>
    internal class LoadApplicationAsync : IDisposable
    {
        private readonly ISynchronizeInvoke _dispatcher;
        private readonly string _filePath;
        private readonly ISecurityPasswordProvider _securityPasswordProvider;
        private readonly INetwork _network;
        private readonly ISession _session;
        private readonly Action<Progress> _progressUpdated;
        private readonly Action _finished;
        private FirmwareUpdateProcedure _firmwareUpdateProcedure;
        private Progress _currentProgress;

        /// <summary>
        /// Initializes a new instance of the <see cref="LoadApplicationAsync"/> class.
        /// </summary>
        /// <exception cref="ArgumentException">Invalid file path.</exception>
        /// <param name="network">Network object</param>
        /// <param name="session">Session object</param>
        /// <param name="filePath">file path of the zip package</param>
        /// <param name="securityPasswordProvider">Security password provider</param>
        /// <param name="dispatcher">Object on which to invoke progressUpdated and finished actions</param>
        /// <param name="progressUpdated">Delegate for progress event</param>
        /// <param name="finished">Delegate for completion event</param>
        internal LoadApplicationAsync(INetwork network, ISession session, string filePath, ISecurityPasswordProvider securityPasswordProvider, ISynchronizeInvoke dispatcher, Action<Progress> progressUpdated, Action finished)
        {
            // The check comes before any field is stored or event subscribed, so a bad path throws
            // with nothing attached to the session.
            if (!File.Exists(filePath))
            {
                throw new ArgumentException("Invalid file path");
            }

            _network = network;
            _session = session;
            _filePath = filePath;
            _securityPasswordProvider = securityPasswordProvider;
            _dispatcher = dispatcher;
            _progressUpdated = progressUpdated;
            _finished = finished;

            // SidRequested is served by the same handler as the procedure's RequestForSidDocument;
            // Aborted only leads to unsubscribing both events.
            _session.SidRequested += SessionSidRequested;
            _session.Aborted += SessionDisconnected;

            // The load starts inside the constructor, so every field must already be assigned
            // here, and the "Initializing..." progress is queued before the constructor returns.
            StartLoad();
        }

        /// <summary>
        /// Called when the object is disposed.
        /// </summary>
        public void Dispose()
        {
            // The null check and reset let Dispose run more than once, since LoadFinished and
            // Abort both call it and the owner may call it again; later calls do nothing.
            if (_firmwareUpdateProcedure != null)
            {
                _firmwareUpdateProcedure.Dispose();
                _firmwareUpdateProcedure = null;
            }
        }

        /// <summary>
        /// Gets or sets an exception (or null if none).
        /// </summary>
        public Exception Exception { get; set; }

        private void ConnectFailed(Exception exception)
        {
            Abort(exception);
        }

        private void StartLoad()
        {
            // A fresh Progress per load; every handler below edits this one instance, and Count
            // and TotalCount start at their defaults.
            _currentProgress = new Progress { Message = "Initializing..." };
            SignalProgress();

            // All handlers are attached before Start, so an event raised from within Start already
            // reaches them; the dispatcher is handed on to the procedure as well.
            _firmwareUpdateProcedure = new FirmwareUpdateProcedure(LoadFinished, LoadFailed, LoadCancelled, IsResettingAfterSettingLoad, _dispatcher);
            _firmwareUpdateProcedure.FirmwareFileInvalid += InvalidApplicationFile;
            _firmwareUpdateProcedure.RequestForSettingsPreserve += PromptForPreserve;
            _firmwareUpdateProcedure.RequestForNetworkAndSession += GetNetworkAndSession;
            _firmwareUpdateProcedure.ProductIdMismatch += ProductIdMismatch;
            _firmwareUpdateProcedure.RequestForProgrammingLoginCredentials += RequestForProgrammingLoginCredentials;
            _firmwareUpdateProcedure.ProgrammingLoginFailed += ProgrammingLoginFailed;
            _firmwareUpdateProcedure.RequestForSidDocument += SessionSidRequested;
            _firmwareUpdateProcedure.GettingProductInformation += GettingProductInformation;
            _firmwareUpdateProcedure.FirmwareLoadingStarted += FirmwareLoadingStarted;
            _firmwareUpdateProcedure.FirmwareLoadingStateChange += FirmwareLoadingStateChange;
            _firmwareUpdateProcedure.FirmwareWrite += FirmwareWrite;

            _firmwareUpdateProcedure.Start(_filePath);
        }

        private void LoadFinished()
        {
            Trace("Finished loading application");

            _currentProgress.Message = "Application loaded successfully.";
            SignalProgress();
            SignalFinished();

            // The progress and finished calls are already queued through BeginInvoke, and the
            // progress is a copy, so disposing the procedure here does not change what the
            // listener receives.
            Dispose();
        }

        private void LoadFailed(string failureDescription)
        {
            // The failure text is appended to a fixed prefix, so "timeout" becomes "Failed to load
            // application: timeout".
            Abort(new Exception("Failed to load application: " + failureDescription));
        }

        private void LoadCancelled()
        {
            Abort(new Exception("Failed to load application: Load was cancelled"));
        }

        private bool IsResettingAfterSettingLoad()
        {
            // Passed to the procedure as a query callback and answers false each time it is asked.
            return false;
        }

        private void InvalidApplicationFile()
        {
            Abort(new Exception("Invalid application file"));
        }

        private void PromptForPreserve()
        {
            Trace("PromptForPreserve");

            // Settings preservation is declined each time, and the load continues immediately.
            _firmwareUpdateProcedure.ContinueLoadWithoutSettingsPreserve();
        }

        private void GetNetworkAndSession()
        {
            Trace("GetNetworkAndSession");

            // The network and session given to the constructor are the only ones ever offered.
            _firmwareUpdateProcedure.ContinueLoadWithNetworkAndSession(_network, _session);
        }

        private void ProductIdMismatch()
        {
            Trace("ProductIdMismatch");

            // A product id mismatch is acknowledged automatically instead of stopping the load.
            _firmwareUpdateProcedure.ContinueLoadAfterProductIdAcknowledge();
        }

        private void RequestForProgrammingLoginCredentials(byte[] seed, ISession session)
        {
            Trace("RequestForProgrammingLoginCredentials");

            // Without a provider the request cannot be answered, so the load aborts; the return
            // keeps the provider from being used.
            if (_securityPasswordProvider == null)
            {
                Abort(new Exception("Programming login required and no security password provider assigned"));
                return;
            }

            _currentProgress.Message = "Logging in to the device.";
            SignalProgress();
            // The provider turns the device's seed into credentials, which are handed straight
            // back to the procedure.
            _firmwareUpdateProcedure.ContinueLoadWithSecurityLogin(_securityPasswordProvider.GetLogInCredentials(seed));
        }

        private void ProgrammingLoginFailed(byte[] seed, ISession session)
        {
            Trace("ProgrammingLoginFailed");

            // No retry: a failed programming login ends the load.
            Abort(new Exception("Programming login failed"));
        }

        private void SessionSidRequested(ISession session)
        {
            Trace("SessionSidRequested - " + session.ApplicationId);

            // The session subscription precedes StartLoad and outlives Dispose, so a request can
            // arrive while no procedure exists; it is then ignored.
            if (_firmwareUpdateProcedure == null)
            {
                return;
            }

            // The procedure is always given a NullSidDocument built from the session's application
            // id.
            _firmwareUpdateProcedure.ContinueLoadWithSidDocument(new NullSidDocument(session.ApplicationId));
        }

        private void GettingProductInformation(int totalBytes)
        {
            _currentProgress.Message = "Getting product information.";
            // TotalCount is set once here; FirmwareWrite later replaces Count, so a listener sees,
            // say, Count 512 against TotalCount 2048.
            _currentProgress.TotalCount = totalBytes;
            SignalProgress();
        }

        private void FirmwareLoadingStarted()
        {
            _currentProgress.Message = "Loading application...";
            SignalProgress();
        }

        private void FirmwareLoadingStateChange(string state)
        {
            // The procedure's state text is shown as given; Count and TotalCount keep their last
            // values.
            _currentProgress.Message = state;
            SignalProgress();
        }

        private void FirmwareWrite(int byteCount)
        {
            _currentProgress.Message = "Loading application...";
            // Count is replaced with the latest byteCount, not added to it.
            _currentProgress.Count = byteCount;
            SignalProgress();
        }

        /// <summary>
        /// Events raised when the session is disconnected-
        /// will be called on behalf of the parameter and table managers.
        /// </summary>
        /// <param name="session">The disconnected session.</param>
        private void SessionDisconnected(ISession session)
        {
            // Unsubscribing is posted to the dispatcher rather than done inside the Aborted
            // handler, and uses the session that raised the event.
            _dispatcher.BeginInvoke((Action)(() => StopListeningTo(session)), null);
        }

        private void StopListeningTo(ISession session)
        {
            // Removes both subscriptions made in the constructor; this is the only place they are
            // removed.
            session.SidRequested -= SessionSidRequested;
            session.Aborted -= SessionDisconnected;
        }

        private void Abort(Exception exception)
        {
            Trace(exception.Message);

            // Exception is set before the finished callback is queued, so the callback sees it
            // non-null on every failure path and null after success.
            Exception = exception;

            // The failure message becomes the final progress message the listener receives.
            _currentProgress.Message = exception.Message;
            SignalProgress();
            SignalFinished();

            Dispose();
        }

        private void SignalProgress()
        {
            // Without a listener nothing is queued, though _currentProgress is still updated by
            // the handlers.
            if (_progressUpdated != null)
            {
                // The listener gets the progress as it is now, not as it is when the call runs.
                var progress = new Progress { Message = _currentProgress.Message, Count = _currentProgress.Count, TotalCount = _currentProgress.TotalCount };
                // BeginInvoke returns without waiting; the listener runs later on the dispatcher's
                // thread with the copy made above.
                _dispatcher.BeginInvoke(_progressUpdated, new object[] { progress });
            }
        }

        private void SignalFinished()
        {
            if (_finished != null)
            {
                // The finished Action takes no arguments, so null is passed as the argument array.
                _dispatcher.BeginInvoke(_finished, null);
            }
        }

        private void Trace(string msg)
        {
            // Messages are traced under this type's full name as the category.
            System.Diagnostics.Trace.WriteLine(msg, GetType().FullName);
        }
    }
}
