/*
 * Saves the device's parameter document to nonvolatile memory on the dispatcher thread and reports
 * the outcome through one callback. The constructor only queues the work, so it returns before the
 * save begins. While the save runs the class listens for the session's Reconnecting event and
 * cancels the save if it fires. Success and failure both end in SaveFinished, which calls
 * saveCompleted and unsubscribes; on failure Exception is set first, so the callback can tell the
 * two apart.
 */
using System;
using System.ComponentModel;
using Obtanix.DataAccess;

namespace Obtanix.Automation
{
    /// <summary>
    /// Allows asynchronous save to nonvolatile memory.
    /// </summary>
    internal class SaveToNonVolatileAsync : IDisposable
    {
        private readonly Action _saveCompleted;
        private readonly ISynchronizeInvoke _dispatcher;
        private readonly Device _device;

        internal SaveToNonVolatileAsync(Device device, ISynchronizeInvoke dispatcher, Action saveCompleted)
        {
            _device = device;
            _dispatcher = dispatcher;
            _saveCompleted = saveCompleted;

            StartSave();
        }

        /// <summary>
        /// Called when the object is disposed.
        /// </summary>
        public void Dispose()
        {
            // The session can be null here, so the unsubscribe is skipped in that case.
            if (_device.ParameterDocument.Session != null)
            {
                _device.ParameterDocument.Session.Reconnecting -= Reconnecting;
            }
        }

        /// <summary>
        /// Gets or sets an exception (or null if none).
        /// </summary>
        public Exception Exception { get; set; }

        private void StartSave()
        {
            _dispatcher.BeginInvoke((Action)(() =>
                {
                    try
                    {
                        // Subscribing before Save starts means a reconnect during the save is
                        // caught.
                        _device.ParameterDocument.Session.Reconnecting += Reconnecting;

                        Trace("Starting to save to nonvolatile memory.");
                        _device.ParameterDocument.Save(SaveFinished, SaveFailed, _dispatcher);
                    }
                    catch (Exception e)
                    {
                        // A failure while subscribing or starting the save keeps the original
                        // exception as the inner exception.
                        Abort(new Exception("Failed to save to nonvolatile memory", e));
                    }
                }), null);
        }

        private void SignalSaveCompleted()
        {
            if (_saveCompleted != null)
            {
                // The callback is invoked directly on the calling thread, not posted through the
                // dispatcher.
                _saveCompleted();
            }
        }

        private void SaveFinished()
        {
            Trace("Finished saving to nonvolatile memory.");

            SignalSaveCompleted();

            Dispose();
        }

        private void SaveFailed(string failureDescription)
        {
            Abort(new Exception("Failed to save to nonvolatile memory: " + failureDescription));
        }

        private void Reconnecting(ISession session)
        {
            // The save in progress is cancelled before the failure is reported.
            _device.ParameterDocument.CancelSave();
            Abort(new InvalidOperationException("Connection to device is lost."));
        }

        private void Abort(Exception exception)
        {
            Trace(exception.Message);

            Exception = exception;

            // Failure reuses the success path, so the same callback runs and the same unsubscribe
            // happens; only Exception differs.
            SaveFinished();
        }

        private void Trace(string msg)
        {
            System.Diagnostics.Trace.WriteLine(msg, GetType().FullName);
        }
    }
}
