/*
 * Connects the data logs held in a store to whichever online view the tool document currently
 * shows. Before a view switch, every stored log is unhooked and deactivated, and the old view
 * loses its provider reference. After the switch, the new view receives this provider. Activating
 * a log wires it to a parameter registry, routes its file-name checks to the store and listens to
 * its logging state, which is folded into a single state reported through the callback.
 */
using System;
using Obtanix.DataAccess;

namespace Obtanix.ToolKit.Tool.Trending.DataLogging
{
    internal class DataLogProvider : IDisposable
    {
        private readonly ToolDocument _toolDocument;
        private readonly IDataLogStore _dataLogStore;
        private readonly ParameterDocumentUserRegistry _trendLogParameterDocumentUserRegistry;
        private readonly Action<DataLog.LoggingState> _loggingChanged;

        /// <summary>
        /// The provider owns the registry it creates here. Calling the changed handler directly
        /// hands this provider to the view that is already current at construction, if there is
        /// one.
        /// </summary>
        public DataLogProvider(ToolDocument toolDocument, IDataLogStore dataLogStore, INetworkProvider networkProvider, Action<DataLog.LoggingState> loggingChanged)
        {
            _toolDocument = toolDocument;
            _dataLogStore = dataLogStore;
            _trendLogParameterDocumentUserRegistry = new ParameterDocumentUserRegistry(networkProvider);
            _loggingChanged = loggingChanged;

            _toolDocument.CurrentOnlineViewChanging += CurrentOnlineViewChanging;
            _toolDocument.CurrentOnlineViewChanged += CurrentOnlineViewChanged;
            this.CurrentOnlineViewChanged(_toolDocument.CurrentOnlineView);
        }

        /// <summary>
        /// Logs are deactivated while the registry is still live; the registry is then cleared and
        /// disposed, and the document events are released so later view switches no longer reach
        /// this object.
        /// </summary>
        public void Dispose()
        {
            foreach (var dataLog in _dataLogStore.DataLogs)
            {
                dataLog.Deactivate();
            }

            _trendLogParameterDocumentUserRegistry.ClearListeners();
            _trendLogParameterDocumentUserRegistry.Dispose();

            _toolDocument.CurrentOnlineViewChanged -= CurrentOnlineViewChanged;
            _toolDocument.CurrentOnlineViewChanging -= CurrentOnlineViewChanging;
        }

        public void Activate(DataLog dataLog)
        {
            Activate(dataLog, _trendLogParameterDocumentUserRegistry);
        }

        /// <summary>
        /// A log that is not the tool's (the trend window's) takes its parameters through the
        /// registry given; its file name is checked against the tool's logs all the same.
        /// </summary>
        public void Activate(DataLog dataLog, ParameterDocumentUserRegistry registry)
        {
            dataLog.Activate(registry, registry.NetworkProvider);
            // File-name checks always go to this provider's store, even when a different registry
            // is passed in.
            dataLog.IsFileNameChangeAllowed = IsFileNameChangeAllowed;
            dataLog.LoggingStateChanged += this.LoggingStateChanged;
        }

        public void AddAndActivateDataLog(DataLog dataLog)
        {
            _dataLogStore.Add(dataLog);
            this.Activate(dataLog);
        }

        public void RemoveDataLog(DataLog dataLog)
        {
            _dataLogStore.Remove(dataLog);
        }
        
        /// <summary>
        /// The view must be an OnlineView or the cast throws. Neither this handler nor
        /// CurrentOnlineViewChanged reactivates the logs.
        /// </summary>
        private void CurrentOnlineViewChanging(IView view)
        {
            if (view == null)
                return;

            var currentOnlineView = (OnlineView) view;

            foreach (var dataLog in _dataLogStore.DataLogs)
            {
                dataLog.LoggingStateChanged -= LoggingStateChanged;
                dataLog.IsFileNameChangeAllowed = null;
                dataLog.Deactivate();
            }

            currentOnlineView.DataLogProvider = null;
        }

        private void CurrentOnlineViewChanged(IView view)
        {
            if (view == null)
                return;

            var currentOnlineView = (OnlineView) view;

            currentOnlineView.DataLogProvider = this;
        }

        private bool IsFileNameChangeAllowed(DataLog dataLog, string newFileName)
        {
            return _dataLogStore.AllowDataLogFileNameChange(dataLog, newFileName);
        }

        /// <summary>
        /// The argument is ignored, and the state is recomputed from every log in the store. Error
        /// wins at once, otherwise ToFile if any log writes to file, otherwise NotLogging. For
        /// example, [ToFile, NotLogging, Error] reports Error, [NotLogging, ToFile] reports ToFile,
        /// and an empty store reports NotLogging.
        /// </summary>
        private void LoggingStateChanged(DataLog.LoggingState loggingState)
        {
            var anyDataLogTo = DataLog.LoggingState.NotLogging;

            foreach (var dataLog in _dataLogStore.DataLogs)
            {
                switch (dataLog.State)
                {
                    case DataLog.LoggingState.ToFile:
                        anyDataLogTo = DataLog.LoggingState.ToFile;
                        break;
                    case DataLog.LoggingState.Error:
                        NotifyLoggingToFileChanged(DataLog.LoggingState.Error);
                        return;
                }
            }

            NotifyLoggingToFileChanged(anyDataLogTo);
        }

        private void NotifyLoggingToFileChanged(DataLog.LoggingState loggingState)
        {
            // The callback is optional, and without one the computed state goes nowhere.
            if (_loggingChanged != null) _loggingChanged(loggingState);
        }
    }
}
