/*
 * Records device parameter values over time, either into an in-memory circular buffer or into a
 * pair of data and recovery files, and exports the recorded samples as an HTML table. A DataLog
 * owns a collection of ParameterValueLog objects. Each one is pointed at the current DataLogBuffer
 * and registered with a ParameterDocumentUserRegistry, so that its values are polled through one
 * shared polling group created from the current network. Activate must run before anything is
 * recorded: it builds the buffer and, on the first switch away from the null-object buffer, hooks
 * network changes and registers the log and its parameter logs. Deactivate undoes this and puts
 * back the null-object buffer and polling group. Sessions reported through ParametersAvailable
 * drive the connection status, while SampleRate, FileName and LoggingEnabled reconfigure or
 * rebuild the buffer and raise the change events.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool.Trending.DataLogging
{
    /// <summary>
    /// Only the name, sample rate, file name and parameter logs survive serialization. The buffer,
    /// sessions, registry and network links do not, so a deserialized instance stays inactive until
    /// Activate is called.
    /// </summary>
    [Serializable]
    public class DataLog : Node, ISerializable, IParameterDocumentUser, IParameterDocumentUserRegistryUser
    {
        /// <summary>
        /// The FileName setter consults this for every non-empty name after the .wlog suffix has
        /// been added. Returning false makes the setter throw ArgumentException and leaves the
        /// current file in place.
        /// </summary>
        public delegate bool AllowFileNameChangeDelegate(DataLog dataLog, string newFileName);

        /// <summary>
        /// State checks these in a fixed order. Error comes first, then NotLogging, then ToFile,
        /// with InMemory as the fallback when no file name is set.
        /// </summary>
        public enum LoggingState
        {
            InMemory,
            ToFile,
            NotLogging,
            Error,
        }

        /// <summary>
        /// A value in milliseconds between samples, since MinimumTimeSpan multiplies the sample
        /// rate by a sample count and reads the result as milliseconds.
        /// </summary>
        public const int DefaultSampleRate = 100;
        
        /// <summary>
        /// Must be assigned before FileName is set to a non-empty value, because the setter invokes
        /// it with no null check.
        /// </summary>
        private AllowFileNameChangeDelegate _isFileNameChangeAllowed = null;
        private ParameterDocumentUserRegistry _parameterDocumentUserRegistry = null;
        private INetworkProvider _networkProvider = null;
        /// <summary>
        /// Readonly, so every buffer swap rebinds the same set of parameter logs. The collection
        /// receives this DataLog when it is constructed.
        /// </summary>
        private readonly ParameterValueLogCollection _parameterValueLogs;
        private INetwork _network = null;
        /// <summary>
        /// Holds NullDataLogBuffer.Singleton whenever the log is inactive. Active, LoggingEnabled
        /// and CreateDataLogBuffer test for that instance by reference, so it must be reset to that
        /// exact object rather than to null.
        /// </summary>
        private DataLogBuffer _dataLogBuffer = null;
        /// <summary>
        /// Starts as the null-object group and is replaced lazily by GetPollingGroup once a network
        /// exists. Deactivate disposes it and puts the null object back.
        /// </summary>
        private IParameterPollingGroup _pollingGroup = NullParameterPollingGroup.Singleton;
        /// <summary>
        /// Sessions seen through ParametersAvailable that have not yet been disposed. A non-empty
        /// list is what ConnectedToDevice reports.
        /// </summary>
        private List<ISession> _activeSessions = new List<ISession>();
        private Action<bool> _connectionStatusChanged = null;
        private Action<LoggingState> _loggingStateChanged = null;
        private string _name = null;
        private string _fileName = null;        // The name of the wlog file
        private int _sampleRate = DefaultSampleRate;
        /// <summary>
        /// Export-only cache holding at most one pending sample per parameter name while
        /// WritePlotData assembles rows. The final flush in WritePlotData empties it.
        /// </summary>
        private Dictionary<ToolParameterName, ParameterValueSample> _exportRowSamples = new Dictionary<ToolParameterName, ParameterValueSample>();
        /// <summary>
        /// The table that WriteRow appends to. WritePlotData sets it at the start of each export.
        /// </summary>
        private HtmlTable _exportTable = null;
            
        /// <summary>
        /// Starts inactive, with the null-object buffer and the default sample rate. Activate is
        /// needed before any sample is recorded.
        /// </summary>
        public DataLog()
            : base()
        {
            _parameterValueLogs = new ParameterValueLogCollection(this);
            _dataLogBuffer = NullDataLogBuffer.Singleton;
        }

        /// <summary>
        /// Deactivates first, so that event subscriptions, registry entries, the polling group and
        /// the buffer are released before the base node is disposed.
        /// </summary>
        public override void Dispose()
        {
            Deactivate();
            base.Dispose();
        }

        /// <summary>
        /// Restores the persisted settings and parameter logs but not the buffer, which starts as
        /// the null object. Field initializers still supply fresh session, polling group and export
        /// state.
        /// </summary>
        public DataLog(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            _name = info.GetString(@"_name");
            _sampleRate = info.GetInt32(@"_sampleRate");
            _fileName = info.GetString(@"_fileName");
            _parameterValueLogs = (ParameterValueLogCollection)info.GetValue(@"_parameterValueLogs", typeof(ParameterValueLogCollection));
            _dataLogBuffer = NullDataLogBuffer.Singleton;
        }

        /// <summary>
        /// Writes the same four keys that the deserializing constructor reads back. A key renamed
        /// here has to be renamed there as well.
        /// </summary>
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            info.AddValue(@"_name", _name);
            info.AddValue(@"_sampleRate", _sampleRate);
            info.AddValue(@"_fileName", _fileName);
            info.AddValue(@"_parameterValueLogs", _parameterValueLogs);
        }

        public AllowFileNameChangeDelegate IsFileNameChangeAllowed
        {
            set { _isFileNameChangeAllowed = value; }
        }

        /// <summary>
        /// Elapsed time from the buffer's original start to its last update. Reading LastUpdateTime
        /// can first tell the buffer that every session is reconnecting.
        /// </summary>
        public TimeSpan CurrentTimeSpan
        {
            get { return LastUpdateTime - OriginalStartTime; }
        }

        /// <summary>
        /// A call made while already active is ignored. The registry and provider are stored before
        /// the buffer is built, because CreateDataLogBuffer uses both when it registers for the
        /// first time.
        /// </summary>
        public void Activate(ParameterDocumentUserRegistry parameterDocumentUserRegistry, INetworkProvider networkProvider)
        {
            if (Active)
                return;

            _parameterDocumentUserRegistry = parameterDocumentUserRegistry;
            _networkProvider = networkProvider;
            try
            {
                CreateDataLogBuffer();
            }
            catch (Exception e)
            {
                // A failure while building the buffer is not rethrown here. It is traced and
                // reported through LoggingStateChanged, and State then reads the failure flag of
                // whichever buffer remains current.
                DataCacheStorageFailure(e);
            }
        }    

        /// <summary>
        /// Each step is guarded, so the method can run on a log that was never activated, and again
        /// from Dispose after an earlier Deactivate.
        /// </summary>
        public void Deactivate()
        {
            if (_parameterDocumentUserRegistry != null)
            {
                // Parameter logs are detached from the polling group before that group is disposed
                // below.
                foreach (ParameterValueLog parameterValueLog in _parameterValueLogs)
                    parameterValueLog.Deactivate(_pollingGroup, _parameterDocumentUserRegistry);

                Unregister(_parameterDocumentUserRegistry);
                // Clearing the registry makes Active false, so Add stops registering new parameter
                // logs.
                _parameterDocumentUserRegistry = null;
            }

            if (_pollingGroup != null)
                _pollingGroup.Dispose();
            _pollingGroup = NullParameterPollingGroup.Singleton;

            if (_networkProvider != null)
            {
                _networkProvider.NetworkChanged -= NetworkChanged;
                _networkProvider = null;
            }

            if (_network != null)
            {
                // Only the subscription is removed; the network reference itself stays in place.
                _network.DeviceCreated -= NetworkDeviceCreated;
            }

            foreach (ISession session in _activeSessions)
            {
                session.Reconnecting -= SessionReconnecting;
                session.Disposed -= SessionDisposed;
            }
            _activeSessions.Clear();

            if (_dataLogBuffer != null)
            {
                _dataLogBuffer.Dispose();
                // Restoring the null object rather than null means the next Activate takes the
                // first-time branch in CreateDataLogBuffer and registers everything again.
                _dataLogBuffer = NullDataLogBuffer.Singleton;
            }
        }

        /// <summary>
        /// Adding a handler that is already in the invocation list does nothing. Otherwise the
        /// whole delegate is invoked at once with the current status, so every existing subscriber
        /// is called again along with the new one.
        /// </summary>
        public event Action<bool> ConnectionStatusChanged
        {
            add
            {
                if (_connectionStatusChanged == null || Array.IndexOf(_connectionStatusChanged.GetInvocationList(), value) < 0)
                {
                    _connectionStatusChanged += value;
                    _connectionStatusChanged(ConnectedToDevice);
                }
            }
            remove
            {
                _connectionStatusChanged -= value;
            }
        }

        /// <summary>
        /// Follows the same rule as ConnectionStatusChanged: duplicates are ignored, and each real
        /// addition invokes all subscribers with the current State.
        /// </summary>
        public event Action<LoggingState> LoggingStateChanged
        {
            add
            {
                if (_loggingStateChanged == null || Array.IndexOf(_loggingStateChanged.GetInvocationList(), value) < 0)
                {
                    _loggingStateChanged += value;
                    _loggingStateChanged(State);
                }
            }
            remove
            {
                _loggingStateChanged -= value;
            }
        }

        public int SampleRate
        {
            get { return _sampleRate; }
            // The buffer capacity is recomputed before the new rate is stored, so the minimum time
            // span, still derived from the old rate, is kept. At 100 ms with a capacity of 600
            // samples the span is 60000 ms; changing to 200 ms gives Ceiling(60000 / 200) = 300
            // samples. For file-backed buffers SetBufferCapacity does nothing, so the span scales
            // with the rate instead.
            set
            {
                if (_sampleRate == value)
                    return;

                SetBufferCapacity(value, MinimumTimeSpan);
                _sampleRate = value;
                NotifyChanged(); // Notify listeners now that MinimumTimeSpan has a value

                // The polling group follows the new rate, and the change is logged in the buffer
                // with the current time.
                _pollingGroup.UpdateRate = value;
                LogEvent(new DataLogBuffer.EventInstance(DataLogBuffer.Event.SampleRateChanged, DateTime.Now));
            }
        }

        public bool LoggingEnabled
        {
            // Reads back the polling group's flag, so it reflects whatever the null-object group
            // reports while no real group exists.
            get { return _pollingGroup.Enabled; }
            set
            {
                // With no real buffer, polling stays off whatever value is given. The buffer is
                // started or stopped only when its started state differs from the requested value.
                _pollingGroup.Enabled = ReferenceEquals(_dataLogBuffer, NullDataLogBuffer.Singleton) ? false : value;
                if (!ReferenceEquals(_dataLogBuffer, NullDataLogBuffer.Singleton))
                {
                    if (value && !_dataLogBuffer.IsDataLogStarted)
                    {
                        _dataLogBuffer.Start();
                    }
                    else if (!value && _dataLogBuffer.IsDataLogStarted)
                    {
                        _dataLogBuffer.Stop();
                    }
                }
                // Listeners are notified even when nothing actually changed.
                NotifyLoggingStateChanged();
            }
        }

        public LoggingState State
        {
            get
            {
                if (_dataLogBuffer.HasStorageFailure)
                    return LoggingState.Error;
                else if (!LoggingEnabled)
                    return LoggingState.NotLogging;
                else if (!string.IsNullOrEmpty(_fileName))
                    return LoggingState.ToFile;

                return LoggingState.InMemory;
            }
        }

        public bool ConnectedToDevice
        {
            get { return _activeSessions.Count > 0; }
        }

        public bool ExportAllowed
        {
            // Export needs a buffer without a storage failure that holds at least one sample.
            get { return State != LoggingState.Error && _dataLogBuffer.HasData; }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                NotifyChanged();
            }
        }

        public string FileName
        {
            get { return _fileName; }
            // The .wlog suffix is appended unless the value is empty or already ends with it, so
            // "run1" becomes "run1.wlog". An empty value switches back to an in-memory buffer
            // without consulting the delegate.
            set
            {
                // The comparison uses the value as given, before any suffix is added.
                if (value.Equals(_fileName))
                    return;

                string fileName = string.IsNullOrEmpty(value) || value.EndsWith(@".wlog") ? value : value + @".wlog";
                if (!string.IsNullOrEmpty(fileName) && !_isFileNameChangeAllowed(this, fileName))
                    throw new ArgumentException(@"Another DataLog is already using this file.");

                // The previous name is restored if building the new buffer fails, so FileName and
                // the buffer stay consistent when the exception is rethrown to the caller.
                string oldFileName = _fileName;

                _fileName = fileName;
                try
                {
                    CreateDataLogBuffer();
                }
                catch (Exception e)
                {
                    System.Diagnostics.Trace.WriteLine(@"Error in datalog cache: " + e.Message);
                    _fileName = oldFileName;
                    throw e;
                }
                // Listeners hear about both the new name and the new logging state only after the
                // buffer was built successfully.
                NotifyChanged();
                NotifyLoggingStateChanged();
            }
        }

        public DateTime LastUpdateTime
        {
            get
            {
                // When sessions are known but none is connected, the buffer is told they are
                // reconnecting before its last update time is read. A call to this getter can
                // therefore change buffer state.
                if (_activeSessions.Count > 0)
                {
                    if (!_activeSessions.Exists(delegate(ISession session) { return session.IsConnected; }))
                        _dataLogBuffer.SessionsReconnecting();
                }
                return _dataLogBuffer.LastUpdateTime;
            }
        }

        public bool HasData
        {
            get { return _dataLogBuffer.HasData; }
        }

        public DateTime OriginalStartTime
        {
            get { return _dataLogBuffer.OriginalStartTime; }
        }

        public TimeSpan MinimumTimeSpan
        {
            // Derived from the buffer's sample count: 100 ms times a minimum capacity of 600 gives
            // 60 seconds.
            get { return TimeSpan.FromMilliseconds(_sampleRate * _dataLogBuffer.MinimumCapacity); }
            // Setting this converts the span into a sample count at the current rate. It has no
            // effect on file-backed buffers.
            set { SetBufferCapacity(_sampleRate, value); }
        }

        /// <summary>
        /// Rounds up so the buffer covers at least the requested span, and clamps at int.MaxValue
        /// before casting. For example, 1000 ms at 300 ms per sample gives Ceiling(3.33) = 4
        /// samples.
        /// </summary>
        private void SetBufferCapacity(int sampleRate, TimeSpan timeSpan)
        {
            // The minimum capacity only applies to in-memory buffers. For file-backed buffers the minimum capacity is
            // always the entire datalog.
            if (string.IsNullOrEmpty(_fileName))
                _dataLogBuffer.MinimumCapacity = (int)Math.Min(Math.Ceiling(timeSpan.TotalMilliseconds / sampleRate), int.MaxValue);
        }

        public void IterateSamples(ToolParameterName toolParameterName, DateTime startTime, TimeSpan duration, Action<ParameterValueSample> method)
        {
            // Both iterate methods forward to whichever buffer is current, including the null
            // object while inactive.
            _dataLogBuffer.IterateSamples(toolParameterName, startTime, duration, method);
        }

        public void IterateEvents(DateTime startTime, TimeSpan duration, Action<DataLogBuffer.EventInstance> method)
        {
            _dataLogBuffer.IterateEvents(startTime, duration, method);
        }        

        public ParameterValueLog AddParameterValueLog(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor, LocalizedEnumeration enumeration)
        {
            // Labels the log with the application's default identifier for the parameter, and
            // takes units from the descriptor when one is supplied. A null descriptor gives null
            // units.
            LocalizedString identifier = ApplicationProperties.Singleton.DefaultParameterIdentifier(toolParameterName);
            return AddParameterValueLog(toolParameterName, identifier, parameterDescriptor == null ? null : new LocalizedString(parameterDescriptor.Units), parameterDescriptor, enumeration);
        }

        public ParameterValueLog AddParameterValueLog(ToolParameterName toolParameterName, LocalizedString label, LocalizedString units, ParameterDescriptor paramDescriptor, LocalizedEnumeration enumeration)
        {
            // An existing log with the same parameter name is reused, and the label, units,
            // descriptor and enumeration passed here are then ignored. Add is still called, which
            // rebinds and registers that log again while active.
            ParameterValueLog parameterValueLog = _parameterValueLogs.GetLogWithName(toolParameterName);
            if (parameterValueLog == null)
            {
                parameterValueLog = new ParameterValueLog(toolParameterName, label, units, paramDescriptor, enumeration);
            }

            Add(parameterValueLog);
            return parameterValueLog;
        }

        /// <summary>
        /// The collection never receives duplicates. While active, however, the log is pointed at
        /// the current buffer and registered on each call, with GetPollingGroup supplied so the
        /// shared group is created on demand.
        /// </summary>
        public void Add(ParameterValueLog parameterValueLog)
        {
            if (!_parameterValueLogs.Contains(parameterValueLog))
                _parameterValueLogs.Add(parameterValueLog);

            if (Active)
            {
                parameterValueLog.SetDataLogBuffer(_dataLogBuffer);
                parameterValueLog.Register(_parameterDocumentUserRegistry, GetPollingGroup);
            }
        }

        /// <summary>
        /// Detaches the log from the polling group and registry before dropping it from the
        /// collection. This runs even while inactive, when the registry field is null.
        /// </summary>
        public void Remove(ParameterValueLog parameterValueLog)
        {
            parameterValueLog.Deactivate(_pollingGroup, _parameterDocumentUserRegistry);
            _parameterValueLogs.Remove(parameterValueLog);
        }

        /// <summary>
        /// Creates the shared group only while the current one is null or the null object. It
        /// copies the enabled flag and the current sample rate onto the new group. Without a
        /// network the null object is returned again.
        /// </summary>
        public IParameterPollingGroup GetPollingGroup()
        {
            bool getEnabledState = _pollingGroup != null && _pollingGroup.Enabled;
            if (_pollingGroup == null || ReferenceEquals(_pollingGroup, NullParameterPollingGroup.Singleton))
            {
                _pollingGroup = _network != null ? _network.CreatePollingGroup() : NullParameterPollingGroup.Singleton;
                _pollingGroup.Enabled = getEnabledState;
                _pollingGroup.UpdateRate = SampleRate;
            }
            return _pollingGroup;
        }

        private bool Active
        {
            // Activity requires both a real buffer and a registry.
            get { return !ReferenceEquals(_dataLogBuffer, NullDataLogBuffer.Singleton) && _parameterDocumentUserRegistry != null; }
        }

        private string FilePath
        {
            // Joins the configured directory and the file name with a double forward slash.
            get { return ApplicationProperties.Singleton.DataLogFileDirectory + @"//" + _fileName; }
        }

        /// <summary>
        /// Replaces the current buffer with one that matches _fileName, rebinds every parameter log
        /// to it, and disposes the old buffer. While inactive the failure flag lives on the
        /// null-object buffer, so it is cleared before a new attempt and set again if opening the
        /// file fails.
        /// </summary>
        private void CreateDataLogBuffer()
        {
            DataLogBuffer oldDataLogBuffer = _dataLogBuffer;
            if (ReferenceEquals(_dataLogBuffer, NullDataLogBuffer.Singleton))
                _dataLogBuffer.HasStorageFailure = false;

            if (!string.IsNullOrEmpty(_fileName))
            {
                try
                {
                    _dataLogBuffer = GetDataLogFile();
                }
                catch (Exception e)
                {
                    // On a file error the old buffer stays current and is not disposed. The
                    // exception goes back to Activate or to the FileName setter.
                    _dataLogBuffer = oldDataLogBuffer;
                    if (ReferenceEquals(_dataLogBuffer, NullDataLogBuffer.Singleton))
                        _dataLogBuffer.HasStorageFailure = true;
                    throw e;
                }
            }
            else
            {
                // In-memory buffers inherit the old buffer's minimum capacity, so the configured
                // time span carries over when switching away from a file.
                _dataLogBuffer = new CircularDataLogBuffer(DataCacheStorageFailure);
                _dataLogBuffer.MinimumCapacity = oldDataLogBuffer.MinimumCapacity;
            }

            foreach (ParameterValueLog parameterValueLog in _parameterValueLogs)
                parameterValueLog.SetDataLogBuffer(_dataLogBuffer);

            // Only the first buffer after activation subscribes to network changes and registers
            // the log and its parameter logs. Later swaps only rebind.
            if (ReferenceEquals(oldDataLogBuffer, NullDataLogBuffer.Singleton))
            {
                _networkProvider.NetworkChanged += NetworkChanged;
                Register(_parameterDocumentUserRegistry, null);

                foreach (ParameterValueLog parameterValueLog in _parameterValueLogs)
                    parameterValueLog.Register(_parameterDocumentUserRegistry, GetPollingGroup);
            }
            // Disposed last, after every log has moved to the new buffer.
            oldDataLogBuffer.Dispose();
        }

        private FileBackedDataLogBuffer GetDataLogFile()
        {
            // An existing file is reopened and its data kept; otherwise a new data file and a new
            // recovery file are created.
            if (File.Exists(FilePath))
            {
                return OpenDataLogFile(FilePath);
            }
            else
            {
                return CreateDataLogFile(FilePath);
            }
        }

        private FileBackedDataLogBuffer CreateDataLogFile(string fileName)
        {
            const FormattedStream.FormatTypes DataLogFormatType = FormattedStream.FormatTypes.DataLog;
            const FormattedStream.FormatTypes FormatTypesDataLogRecovery = FormattedStream.FormatTypes.DataLogRecovery;

            // Both streams are created at format version 1 and handed to FileBackedDataLogBuffer,
            // which reports later storage errors through DataCacheStorageFailure.
            FormattedStream dataLogFormattedStream = CreateFormattedStream(fileName, DataLogFormatType, 1);
            FormattedStream recoveryFormattedStream = CreateFormattedStream(GetRecoveryFileName(fileName), FormatTypesDataLogRecovery, 1);
            return FileBackedDataLogBuffer.Create(dataLogFormattedStream, recoveryFormattedStream, DataCacheStorageFailure);
        }

        private static string GetRecoveryFileName(string fileName)
        {
            // The recovery file sits next to the data file, so run1.wlog is paired with
            // run1.wlog.recovery.
            return fileName + @".recovery";
        }

        private FormattedStream CreateFormattedStream(string fileName, FormattedStream.FormatTypes formatTypes, UInt16 formatVersion)
        {
            FormattedStream formattedStream = null;
            FileStream fileStream = null;
            try
            {
                // FileMode.Create truncates any existing file, and FileShare.None keeps other
                // handles out while the stream is open.
                fileStream = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
                formattedStream = new FormattedStream(fileStream, formatTypes, formatVersion);
            }
            catch (Exception)
            {
                // On failure, whichever object holds the handle is closed, and errors from closing
                // are swallowed so that the original exception is the one rethrown.
                if (formattedStream != null)
                {
                    try
                    {
                        formattedStream.Close();
                        formattedStream = null; // Prevent us from disposing fileStream.
                    }
                    catch (Exception)
                    {
                    }
                }
                else if (fileStream != null)
                {
                    try
                    {
                        fileStream.Close();
                        fileStream = null;
                    }
                    catch (Exception)
                    {
                    }
                }
                throw;
            }
            return formattedStream;
        }

        private FileBackedDataLogBuffer OpenDataLogFile(string fileName)
        {
            FormattedStream dataLogFormattedStream = null;
            // Opens the existing data file exclusively and checks its header type, then opens or
            // creates the matching recovery file before building the buffer.
            Stream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            try
            {
                dataLogFormattedStream = new FormattedStream(fileStream);
                try
                {
                    // Check that we have the right type of file.
                    if (dataLogFormattedStream.FormatType != FormattedStream.FormatTypes.DataLog)
                        throw new FormatException(@"Unsupported file type.");
                }
                catch (Exception e)
                {
                    // Closing the formatted stream here, and the raw file stream in the outer
                    // handler, releases the handle when the header is not a data log or cannot be
                    // read.
                    dataLogFormattedStream.Close();
                    Trace.WriteLine(string.Format(@"Error reading data log file {0}: {1}", _fileName, e.Message), @"DataLog");
                    throw;
                }
            }
            catch
            {
                fileStream.Close();
                throw;
            }

            string recoveryFileName = GetRecoveryFileName(fileName);
            FormattedStream recoveryFormattedStream = null;
            if (File.Exists(recoveryFileName))
            {
                recoveryFormattedStream = OpenRecoveryFormattedStream(recoveryFileName);
            }
            else
            {
                recoveryFormattedStream = CreateFormattedStream(recoveryFileName, FormattedStream.FormatTypes.DataLogRecovery, 1);
            }

            try
            {
                return FileBackedDataLogBuffer.Open(dataLogFormattedStream, recoveryFormattedStream, DataCacheStorageFailure);
            }
            catch (PartialDataLogFileException)
            {
                // Ok, the app must have died in the middle of writing to this file. Let's recover as much as possible.
                FileBackedDataLogBuffer.RecoverPartialFile(dataLogFormattedStream, recoveryFormattedStream);
                // After recovery, both streams are closed and the method calls itself to open the
                // repaired file from the start, so it passes through the same type checks again.
                dataLogFormattedStream.Close();
                recoveryFormattedStream.Close();
                return OpenDataLogFile(fileName);
            }
        }

        private FormattedStream OpenRecoveryFormattedStream(string recoveryFileName)
        {
            FormattedStream recoveryFormattedStream = null;
            // Mirrors the data file checks but expects the recovery format type. It is reached
            // only when the recovery file already exists.
            Stream fileStream = new FileStream(recoveryFileName, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            try
            {
                recoveryFormattedStream = new FormattedStream(fileStream);
                try
                {
                    // Check that we have the right type of file.
                    if (recoveryFormattedStream.FormatType != FormattedStream.FormatTypes.DataLogRecovery)
                        throw new FormatException(@"Unsupported file type.");
                }
                catch (Exception e)
                {
                    recoveryFormattedStream.Close();
                    Trace.WriteLine(string.Format(@"Error reading data log recovery file {0}: {1}", recoveryFileName, e.Message), @"DataLog");
                    throw;
                }
            }
            catch
            {
                fileStream.Close();
                throw;
            }
            return recoveryFormattedStream;
        }

        /// <summary>
        /// Storage error callback for both buffer kinds and for Activate. It only traces the
        /// message and raises LoggingStateChanged, leaving State to report Error from the buffer's
        /// own flag.
        /// </summary>
        private void DataCacheStorageFailure(Exception e)
        {
            System.Diagnostics.Trace.WriteLine(@"Error in datalog cache: " + e.Message);
            NotifyLoggingStateChanged();
        }

        private void NetworkChanged(INetwork network)
        {
            // Moves the DeviceCreated subscription from the previous network to the new one; a
            // null network leaves no subscription at all.
            if (_network != null)
            {
                _network.DeviceCreated -= NetworkDeviceCreated;
            }
            _network = network;
            if (_network != null)
            {
                _network.DeviceCreated += NetworkDeviceCreated;
            }
        }

        private void NetworkDeviceCreated(Device device)
        {
            // The first device created on the network triggers creation of the shared polling
            // group. The handler then unsubscribes, so later devices do nothing here.
            GetPollingGroup();
            _network.DeviceCreated -= NetworkDeviceCreated;
        }

        #region IParameterDocumentUser Members

        public void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroup pollingGroup)
        {
            // A session not seen before is added and raises ConnectionStatusChanged. A session
            // already in the list counts as a reconnection and only logs a Reconnected event. The
            // Disposed and Reconnecting handlers are attached on every call.
            ISession session = paramDocument.Session;
            session.Disposed += SessionDisposed;
            session.Reconnecting += SessionReconnecting;
            if (!_activeSessions.Contains(session))
            {
                _activeSessions.Add(session);
                NotifyConnectedToDeviceChanged();
            }
            else
            {
                LogEvent(new DataLogBuffer.EventInstance(DataLogBuffer.Event.Reconnected, DateTime.Now));
            }
        }

        /// <summary>
        /// Connection loss is tracked through each session's Disposed event rather than here.
        /// </summary>
        public void ParametersUnavailable(IParameterPollingGroup pollingGroup)
        {
        }

        public void SecurityLevelChanged(IParameterPollingGroup pollingGroup)
        {
            // Listeners receive the current connection status again, and the change is logged in
            // the buffer.
            NotifyConnectedToDeviceChanged();
            LogEvent(new DataLogBuffer.EventInstance(DataLogBuffer.Event.SecurityLevelChaged, DateTime.Now));
        }

        public void Register(ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
        {
            // The passed provider is ignored; the log always registers itself as an independent
            // user with its own GetPollingGroup.
            registry.RegisterIndependentParameterDocumentUser(this, GetPollingGroup);            
        }

        public void Unregister(ParameterDocumentUserRegistry registry)
        {
            registry.UnregisterIndependentParameterDocumentUser(this);
        }

        #endregion

        private void NotifyConnectedToDeviceChanged()
        {
            if (_connectionStatusChanged != null)
                _connectionStatusChanged(ConnectedToDevice);
        }

        private void NotifyLoggingStateChanged()
        {
            if (_loggingStateChanged != null)
                _loggingStateChanged(State);
        }

        private void SessionDisposed(ISession session)
        {
            // When the last session goes, logging is disabled. That stops a started buffer and
            // raises LoggingStateChanged before ConnectionStatusChanged fires.
            session.Reconnecting -= SessionReconnecting;
            _activeSessions.Remove(session);

            if (!ConnectedToDevice)
            {
                // Since file-backed data logs can remain, we should report the datalog as not running.
                LoggingEnabled = false;
            }
            NotifyConnectedToDeviceChanged();
        }

        private void SessionReconnecting(ISession session)
        {
            LogEvent(new DataLogBuffer.EventInstance(DataLogBuffer.Event.SampleRateChanged, DateTime.Now));
        }

        private void LogEvent(DataLogBuffer.EventInstance eventInstance)
        {
            // Goes to whichever buffer is current, so events raised while inactive reach the
            // null-object buffer.
            _dataLogBuffer.LogEvent(eventInstance);
        }

        public void WriteHTMLPlotData(Stream stream, DateTime startTime, TimeSpan duration)
        {
            // Writes a complete HTML document: a small table with the start time, then one table
            // with a label row, a units row and the sample rows. Closing the writer in the finally
            // block also closes the caller's stream, on error as well as on success.
            HtmlTextWriter writer = null;

            try
            {
                writer = new HtmlTextWriter(new StreamWriter(stream, Encoding.UTF8), "\t");

                writer.WriteLine(@"<!DOCTYPE HTML PUBLIC ""-//W3C//DTD HTML 4.0 Transitional//EN"">");
                writer.RenderBeginTag(HtmlTextWriterTag.Html);
                writer.RenderBeginTag(HtmlTextWriterTag.Head);
                writer.RenderBeginTag(HtmlTextWriterTag.Title);
                writer.RenderEndTag(); // Title
                writer.RenderEndTag(); // Head
                writer.RenderBeginTag(HtmlTextWriterTag.Body);

                HtmlTable table = new HtmlTable();
                table.Border = 1; // Border="1"
                table.CellSpacing = 0;  // CellSpacing="0"
                table.CellPadding = 1;  // CellPadding="1"

                // The title table renders to the writer immediately. The header, units and data
                // rows are only added to the main table, which renders after them.
                WriteTitle(writer, startTime);
                WriteHeader(writer, table);
                WriteUnits(writer, table);
                WritePlotData(writer, table, startTime, duration);

                table.RenderControl(writer);

                writer.RenderEndTag(); // Body
                writer.RenderEndTag(); // Html

                writer.Flush();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(@"Error trying to create HTML Plot Data.  " + ex.ToString());
                throw ex;
            }
            finally
            {
                if (writer != null)
                {
                    writer.Close();
                    writer = null;
                }
            }
        }

        private void WriteTitle(HtmlTextWriter writer, DateTime startTime)
        {
            HtmlTable table = new HtmlTable();
            HtmlTableRow tableRow = new HtmlTableRow();
            HtmlTableCell tableCell = new HtmlTableCell(); 

            // Add Time Started line
            tableCell.Controls.Add(new LiteralControl(@"Time started:"));
            tableRow.Cells.Add(tableCell);
            tableCell = new HtmlTableCell();
            tableCell.Controls.Add(new LiteralControl(startTime.ToString()));
            tableRow.Cells.Add(tableCell);
            table.Rows.Add(tableRow);
            table.RenderControl(writer);
        }

        private void WriteHeader(HtmlTextWriter writer, HtmlTable table)
        {
            // Each parameter log takes two columns, time and value, plus a third for the value
            // name when ExportIncludesValueNames is set. The header cell spans that many columns.
            HtmlTableRow tableRow = new HtmlTableRow();
            HtmlTableCell tableCell;
            foreach (ParameterValueLog parameterValueLog in _parameterValueLogs)
            {
                tableCell = new HtmlTableCell();
                tableCell.ColSpan = parameterValueLog.ExportIncludesValueNames ? 3 : 2;
                tableCell.Controls.Add(new LiteralControl(parameterValueLog.Label.ToString()));
                tableRow.Cells.Add(tableCell);
            }
            table.Rows.Add(tableRow);
        }

        private void WriteUnits(HtmlTextWriter writer, HtmlTable table)
        {
            // Every log gets a Seconds cell over its time column and a units cell spanning its
            // value and optional name columns, matching the widths in WriteHeader.
            HtmlTableRow tableRow = new HtmlTableRow();
            HtmlTableCell tableCell = new HtmlTableCell();
            foreach (ParameterValueLog parameterValueLog in _parameterValueLogs)
            {
                tableCell = new HtmlTableCell();
                tableCell.Controls.Add(new LiteralControl(@"Seconds"));
                tableRow.Cells.Add(tableCell);
                tableCell = new HtmlTableCell();
                tableCell.Controls.Add(new LiteralControl(parameterValueLog.Units.ToString()));
                tableCell.ColSpan = parameterValueLog.ExportIncludesValueNames ? 2 : 1;
                tableRow.Cells.Add(tableCell);
            }
            table.Rows.Add(tableRow);
        }

        private void WritePlotData(HtmlTextWriter writer, HtmlTable table, DateTime startTime, TimeSpan duration)
        {
            // Feeds the buffer's samples for every parameter through WriteOneDataPoint, then keeps
            // writing rows until no sample is left pending.
            _exportTable = table;
            _dataLogBuffer.IterateSamples(startTime, duration, new ParameterValueSampleDelegate(WriteOneDataPoint));

            // Write the remaining rows from sample cache
            while (_exportRowSamples.Count > 0)
                WriteRow();
        }

        private void WriteOneDataPoint(ToolParameterName paramName, ParameterValueSample sample)
        {
            // Write rows while waiting for this sample.  Preserves the tabular format for Excel imports.
            while (_exportRowSamples.ContainsKey(paramName))
                WriteRow();

            // sample is not in the cash, set it
            foreach (ParameterValueLog parameterValueLog in _parameterValueLogs)
            {
                if (parameterValueLog.ToolParameterName.Equals(paramName))
                {
                    _exportRowSamples.Add(paramName, sample);
                    break;
                }
            }
        }

        private void WriteRow()
        {
            // Each row has a fixed cell count per log, so columns line up with the header. A
            // cached sample is written only if it is not later than any sample still cached at
            // that moment, and written samples are removed as the loop goes. With A at 1 s and B
            // at 2 s in that column order, A is written and removed, then B is compared only with
            // itself and lands in the same row. With B's column first, B is later than A and gets
            // empty cells, and only A is written.
            HtmlTableRow tableRow = new HtmlTableRow();
            ParameterValueSample sample;
            HtmlTableCell tableCell;
            foreach (ParameterValueLog parameterValueLog in _parameterValueLogs)
            {
                if (_exportRowSamples.ContainsKey(parameterValueLog.ToolParameterName))
                {
                    // Sample if stored in the cash
                    sample = _exportRowSamples[parameterValueLog.ToolParameterName];

                    if (IsSampleTimeGreaterThanExistingRowSamples(sample.Time))
                    {
                        // Signal is sampled at different intervals than others
                        AddEmptyCells(tableRow, parameterValueLog.ExportIncludesValueNames ? 3 : 2);
                    }
                    else
                    {
                        // Add this sample to the row
                        tableCell = new HtmlTableCell();

                        // Times are seconds since the buffer's original start, not since the
                        // startTime passed to the export. A sample 2.5 s after the original start
                        // shows as 2.5.
                        TimeSpan time = sample.Time - _dataLogBuffer.OriginalStartTime;
                        tableCell.Controls.Add(new LiteralControl(time.TotalSeconds.ToString()));
                        tableRow.Cells.Add(tableCell);
                        tableCell = new HtmlTableCell();
                        tableCell.Controls.Add(new LiteralControl(sample.Value.ToString()));
                        tableRow.Cells.Add(tableCell);
                        if (parameterValueLog.ExportIncludesValueNames)
                        {
                            tableCell = new HtmlTableCell();
                            tableCell.Controls.Add(new LiteralControl(parameterValueLog.GetValueName(sample.Value)));
                            tableRow.Cells.Add(tableCell);
                        }

                        // Remove the sample from the sample cash
                        _exportRowSamples.Remove(parameterValueLog.ToolParameterName);
                    }
                }
                else
                {
                    // Signal is sampled at different intervals than others
                    AddEmptyCells(tableRow, parameterValueLog.ExportIncludesValueNames ? 3 : 2);
                }
            }

            // A row is added only when at least one parameter log contributed cells.
            if (tableRow.Cells.Count > 0)
                _exportTable.Rows.Add(tableRow);
        }

        private bool IsSampleTimeGreaterThanExistingRowSamples(DateTime sampleTime)
        {
            // Compares the candidate time with every sample still cached, including the candidate
            // itself, which never counts as later. The earliest cached sample always passes, so
            // each WriteRow call removes at least one sample and the flush loops finish.
            foreach (ParameterValueSample cachedSample in _exportRowSamples.Values)
            {
                if (sampleTime > cachedSample.Time)
                    return true;
            }
            return false;
        }

        private void AddEmptyCells(HtmlTableRow tableRow, int count)
        {
            // Pads a skipped log's columns so the row keeps the same width as the header.
            for (int i = 0; i < count; ++i)
                tableRow.Cells.Add(new HtmlTableCell());
        }
    }
}
