/*
 * Wraps a device connection so that callers get blocking, synchronous reads, writes and settings
 * operations on top of asynchronous workers. The constructor and each operation build a fresh
 * hidden, minimized form and run it with ShowDialog. The form's Load handler posts the worker's
 * construction to the dispatcher form, and the calling thread stays in the modal loop until
 * something sets the form's DialogResult: OK on completion, Cancel from the tray menu, Abort on
 * failure. Failures are parked in the Exception property and rethrown once ShowDialog returns.
 * Per-parameter results that are missing are padded with status text, and a tray icon shows
 * progress and offers Cancel during work and Close Session otherwise.
 */
namespace Obtanix.Automation
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.Windows.Forms;
    using DataAccess;
    using Properties;
    using Sid;
    using ToolKit.Wizard;

    /// <summary>
    /// Once the session is disposed or closed, every member that calls ValidateDispatcher throws
    /// ObjectDisposedException.
    /// </summary>
    public class Session : IDisposable
    {
        /// <summary>
        /// Tooltip prefix; each tooltip built here is this text, " - " and a status, e.g. "ToolKit
        /// Automation - Reading Values".
        /// </summary>
        private const string Text = "ToolKit Automation";
        /// <summary>
        /// These status strings go into the tooltip and also after "&amp;Cancel " in the cancel
        /// menu item, so SetupNotifyIcon(WritingText) yields "&amp;Cancel Writing Values".
        /// </summary>
        private const string ConnectingText = "Connecting";
        private const string ReadingText = "Reading Values";
        private const string ReadingArraysText = "Reading Arrays";
        private const string ReadingEventText = "Reading Events";
        private const string WritingText = "Writing Values";
        private const string LoadSettingsText = "Loading Settings";
        private const string SaveSettingsText = "Saving Settings";
        private const string CompareSettingsText = "Matching Device Settings";
        private const string LoadApplicationText = "Loading Application";
        private const string SaveToNonvolatileText = "Saving To Nonvolatile Memory";
        
        /// <summary>
        /// Replaced by a new Form at the start of each operation; ErrorStatus and the callbacks
        /// read whichever form is current, so they describe the latest call only.
        /// </summary>
        private Form _threadBlocker;
        /// <summary>
        /// Form whose thread runs the workers through BeginInvoke; Dispose sets it to null, and
        /// ValidateDispatcher checks for that to detect a closed session.
        /// </summary>
        private Form _dispatcher;
        private readonly string _deviceId;
        private readonly ISidDocumentProvider _sidDocumentProvider;
        private readonly IServiceProvider _serviceProvider;
        private INetwork _network;
        /// <summary>
        /// Set by DeviceBuilt once connected; ActiveText and ValidateConnection read it and depend
        /// on a successful connect.
        /// </summary>
        private ISession _session;
        /// <summary>
        /// Obtained from the network for _session in DeviceBuilt; the readers and writers take its
        /// ParameterDocument, and the settings workers take the device itself.
        /// </summary>
        private Device _device;
        private DeviceBuilder _deviceBuilder;
        private readonly NotifyIcon _notifyIcon;
        /// <summary>
        /// The two menus are swapped on the tray icon: the close menu while idle or connecting, the
        /// cancel menu while an operation runs.
        /// </summary>
        private ContextMenu _closeContextMenu;
        private ContextMenu _cancelContextMenu;
        /// <summary>
        /// Only handed to the DeviceBuilder when connecting.
        /// </summary>
        private object _securityCredentials;
        /// <summary>
        /// Defaults to the culture current at construction; passed to each writer, and not to the
        /// readers.
        /// </summary>
        private CultureInfo _cultureInfo = CultureInfo.CurrentCulture;

        /// <summary>
        /// Blocks the caller until the connection attempt ends. DeviceBuilt closes the hidden modal
        /// form with OK. A connect failure or a builder exception goes through Abort, which records
        /// the exception and disposes the session, and that exception is then thrown from here.
        /// </summary>
        internal Session(INetwork network, string deviceId, ISidDocumentProvider sidDocumentProvider, object securityCredentials, Form dispatcher, IServiceProvider serviceProvider)
        {
            // A null network is rejected with ArgumentException before anything else, including
            // the tray icon, is created.
            if(network == null)
            {
                throw new ArgumentException("Network cannot be null.");
            }
            // The credentials themselves are never traced, only whether any were given.
            Trace(String.Format("network={0}; device={1}; {2}", network.ToString(), deviceId, securityCredentials == null ? "" : "credentials supplied"));

            // Close Session disposes the whole session, while Cancel only ends the current modal
            // wait through ContextMenuClick.
            _closeContextMenu = new ContextMenu(new[] { new MenuItem("&Close Session", (sender, e) => Dispose()) });
            _cancelContextMenu = new ContextMenu(new[] { new MenuItem("&Cancel", ContextMenuClick) });

            _notifyIcon = new NotifyIcon();
            _notifyIcon.Icon = Resources.ToolKit;
            _notifyIcon.Visible = true;
            // The tooltip reads "ToolKit Automation - Connecting" until DeviceBuilt replaces it
            // with the device's network id.
            _notifyIcon.Text = Text + " - " + ConnectingText;

            // The close menu is shown even while connecting, so the connection attempt can be
            // given up from the tray.
            ResetContextMenu();

            // The form must exist before the Load handler below is attached to it.
            SetupThreadBlocker();
            _network = network;
            _dispatcher = dispatcher;
            _sidDocumentProvider = sidDocumentProvider;
            _serviceProvider = serviceProvider;                  
            _deviceId = deviceId;
            _securityCredentials = securityCredentials;

            try
            {
                // Creating the builder from Load, through BeginInvoke, means its callbacks can
                // only set DialogResult once the modal loop below is already running.
                _threadBlocker.Load += (sender, ea) => _dispatcher.BeginInvoke(new Action(CreateDeviceBuilder));
                // Returns when DeviceBuilt sets OK, when Abort sets Abort, or when Dispose closes
                // the form.
                _threadBlocker.ShowDialog();               
            }
            catch(Exception ex)
            {
                // Abort records the exception in Exception, so it is thrown just below rather than
                // here.
                Abort(ex);
            }

            // see if there is an exception that needs to get thrown
            if (Exception != null)
            {
                throw Exception;
            }
        }

        /// <summary>
        /// Clearing _dispatcher first marks the session closed for ValidateDispatcher; the builder,
        /// device, pending modal form and tray icon are then released. Closing the form ends any
        /// ShowDialog still waiting on it.
        /// </summary>
        public void Dispose()
        {            
            _dispatcher = null;
            if(_deviceBuilder != null)
            {
                _deviceBuilder.Dispose();
            }
            if(_device != null)
            {
                _device.Dispose();
            }
            if(_threadBlocker != null)
            {
                _threadBlocker.Close();
            }
            _notifyIcon.Dispose();
        }

        /// <summary>
        /// Runs on the dispatcher's thread. DeviceBuilder reports back through DeviceBuilt,
        /// ConnectFailed and SelectDevice, and an exception from its constructor is routed to Abort
        /// like a connect failure.
        /// </summary>
        private void CreateDeviceBuilder()
        {
            try
            {
                _deviceBuilder = new DeviceBuilder(_network, _deviceId, _sidDocumentProvider,
                    _securityCredentials, DeviceBuilt, ConnectFailed, SelectDevice, _dispatcher, _serviceProvider);
            }
            catch(Exception e)
            {
                Abort(e);
            }
        }

        /// <summary>
        /// Last failure. Each operation clears it before starting and throws it if it is set once
        /// the modal wait ends, and LogException also stores the exception it logs.
        /// </summary>
        public Exception Exception { get; private set; }

        /// <summary>
        /// Reads _session, so it is only valid after DeviceBuilt has run.
        /// </summary>
        private string ActiveText
        {
            get
            {
                return Text + " - " + _session.DeviceNetworkId;
            }
        }

        /// <summary>
        /// Status text for results that were never produced. A Cancel on the current form wins over
        /// any recorded exception, and with neither a generic message is used; e.g. a read
        /// cancelled before its reader existed fills every slot with "User cancelled.".
        /// </summary>
        private string ErrorStatus
        {
            get
            {
                if(_threadBlocker.DialogResult == DialogResult.Cancel)
                {
                    return "User cancelled.";
                }
                else if(Exception != null)
                {
                    return Exception.Message;
                }
                else
                {
                    return "Operation failed.";
                }
            }
        }

        public void Close()
        {
            Dispose();
        }

        public CultureInfo Culture
        {
            get
            {
                return this._cultureInfo;
            }
            set
            {
                this._cultureInfo = value;
            }
        }

        /// <summary>
        /// Reads the named parameters synchronously. The reader is created on the dispatcher thread
        /// and calls OperationComplete when done, and the result holds at least one entry per name,
        /// with ErrorStatus placeholders for any the reader did not return.
        /// </summary>
        public Value[] ReadValues(string[] parameterNames)
        {
            // Throws ObjectDisposedException once the session is closed, before any form is
            // created.
            ValidateDispatcher();

            ValueReader valueReader = null;

            // Clears any failure left by an earlier call, so only this call's failure is thrown.
            Exception = null;
            try
            {
                SetupThreadBlocker();
                SetupNotifyIcon(ReadingText);
                _threadBlocker.Load +=
                    delegate
                    {               
                        _dispatcher.BeginInvoke(
                            new Action(
                                delegate 
                                {
                                    try
                                    {
                                        // If the session has dropped, this sets Abort and throws;
                                        // the catch below records the exception so it is rethrown
                                        // after ShowDialog.
                                        ValidateConnection();
                                        valueReader =
                                            new BasicReader(
                                                parameterNames,
                                                _device.ParameterDocument,
                                                OperationComplete,
                                                _network.ApplicationProtocolFactory);
                                    }
                                    catch (Exception e)
                                    {
                                        // Exceptions here occur on the dispatcher thread and
                                        // cannot propagate to the caller, so they are stored and
                                        // the modal wait is ended with Abort.
                                        SwitchExceptionContext(e);
                                    }
                                }
                            )
                        );
                    };

                // Blocks until OperationComplete, a Cancel from the tray, or an abort sets
                // DialogResult.
                _threadBlocker.ShowDialog();

                if (Exception != null)
                {
                    throw Exception;
                }
            }
            catch(Exception e)
            {
                // Puts the error on the tray tooltip and stores it in Exception before rethrowing
                // it.
                LogException(e);
                throw e;
            }

            // valueReader is still null if the wait ended before the reader was created, and then
            // every entry is a placeholder.
            return ReadValues<ICollection, Value>(valueReader == null ? null : valueReader.Values, parameterNames.Length);
        }

        /// <summary>
        /// Same flow as ReadValues, with an ArrayReader producing ArrayValue results.
        /// </summary>
        public ArrayValue[] ReadArrays(string[] parameterNames)
        {
            ValidateDispatcher();

            ArrayReader arrayReader = null;

            Exception = null;
            try
            {
                SetupThreadBlocker();
                SetupNotifyIcon(ReadingArraysText);
                _threadBlocker.Load +=
                    delegate
                    {
                        _dispatcher.BeginInvoke(
                            new Action(
                                delegate 
                                {
                                    try
                                    {
                                        ValidateConnection();
                                        arrayReader =
                                            new ArrayReader(
                                                parameterNames,
                                                _device.ParameterDocument,
                                                OperationComplete,
                                                _network.ApplicationProtocolFactory);
                                    }
                                    catch (Exception e)
                                    {
                                        SwitchExceptionContext(e);
                                    }
                                }
                             )
                         );                        
                    };

                _threadBlocker.ShowDialog();

                if (Exception != null)
                {
                    throw Exception;
                }
            }
            catch(Exception e)
            {
                LogException(e);
                throw e;
            }

            return ReadValues<ICollection, ArrayValue>(arrayReader == null ? null : arrayReader.Values, parameterNames.Length);
        }

        /// <summary>
        /// Same flow as ReadValues for lookup tables; the tray shows the array-reading status text.
        /// </summary>
        public LookupTableValue[] ReadLookupTables(string[] parameterNames)
        {
            ValidateDispatcher();

            LookupTableReader tableReader = null;

            Exception = null;
            try
            {
                SetupThreadBlocker();
                SetupNotifyIcon(ReadingArraysText);
                _threadBlocker.Load +=
                    delegate
                    {
                        _dispatcher.BeginInvoke(
                            new Action(
                                delegate 
                                {
                                    try
                                    {
                                        ValidateConnection();
                                        tableReader =
                                            new LookupTableReader(
                                                parameterNames,
                                                _device.ParameterDocument,
                                                OperationComplete,
                                                _network.ApplicationProtocolFactory);
                                    }
                                    catch (Exception e)
                                    {
                                        SwitchExceptionContext(e);
                                    }
                                }
                             )
                         );
                    };

                _threadBlocker.ShowDialog();

                if (Exception != null)
                {
                    throw Exception;
                }
            }
            catch(Exception e)
            {
                LogException(e);
                throw e;
            }

            return ReadValues<ICollection, LookupTableValue>(tableReader == null ? null : tableReader.Values, parameterNames.Length);
        }

        // This method combines the values returned by the value readers
        // with placeholder values in the case where parameter names were
        // passed in that could not be found for certian protocols.
        private T2[] ReadValues<T1, T2>(T1 values, int expectedCount)
            where T1 : ICollection
            where T2 : IValue
        {
            // Example: expectedCount 3 and a reader that returned 2 values give readerCount 2, so
            // one placeholder is appended; a null collection gives 3 placeholders. More values
            // than expected are passed through unchanged.
            List<T2> allValues = new List<T2>();
            int readerCount = 0;
            if(values != null)
            {
                // The reader's values keep their order and come ahead of any placeholders.
                allValues = new List<T2>(values as IEnumerable<T2>);
                readerCount = allValues.Count;
            }

            if(readerCount < expectedCount)
            {
                for(int i = readerCount; i < expectedCount; i++)
                {
                    // T2 must have a public constructor taking (DateTime, string, third argument),
                    // and for a LookupTableValue a fourth. Those are passed as null, and the status
                    // text comes from ErrorStatus, which is cancel, the recorded exception
                    // message, or a generic failure.
                    T2 value = (T2)Activator.CreateInstance(typeof(T2), typeof(T2) == typeof(LookupTableValue) ?
                        new object[] { DateTime.Now, ErrorStatus, null, null } : new object[] { DateTime.Now, ErrorStatus, null });
                    allValues.Add(value);
                }
            }

            return allValues.ToArray();
        }

        /// <summary>
        /// Reads a single event parameter; EventReader takes no protocol factory. If no reader was
        /// created, an EventValue holding ErrorStatus and an empty event list is returned instead
        /// of throwing.
        /// </summary>
        public EventValue ReadEvents(string parameterName)
        {
            ValidateDispatcher();

            EventReader eventReader = null;

            Exception = null;
            try
            {                
                SetupThreadBlocker();
                SetupNotifyIcon(ReadingEventText);
                _threadBlocker.Load +=
                    delegate
                    {                       
                        _dispatcher.BeginInvoke(
                            new Action(
                                delegate 
                                {
                                    try
                                    {
                                        ValidateConnection();
                                        eventReader =
                                            new EventReader(
                                                parameterName,
                                                _device.ParameterDocument,
                                                OperationComplete);
                                    }
                                    catch (Exception e)
                                    {
                                        SwitchExceptionContext(e);
                                    }
                                }
                              )
                          );
                    };

                _threadBlocker.ShowDialog();

                if (Exception != null)
                {
                    throw Exception;
                }
            }
            catch(Exception e)
            {
                LogException(e);
                throw e;
            }

            if(eventReader == null)
            {
                return new EventValue(DateTime.Now, ErrorStatus, new List<Event>());
            }

            return eventReader.Events;
        }

        /// <summary>
        /// The array is passed as IList, so both overloads share one implementation.
        /// </summary>
        public string[] WriteValues(string[] parameterNames, string[] values)
        {
            return WriteValues(parameterNames, (IList)values);
        }

        /// <summary>
        /// Writes values to the named parameters, with the writer formatting them using Culture.
        /// Returns the writer's ErrorMessages, padded with ErrorStatus for names the writer did not
        /// report.
        /// </summary>
        public string[] WriteValues(string[] parameterNames, IList values)
        {
            ValidateDispatcher();

            ValueWriter valueWriter = null;

            Exception = null;
            try
            {
                SetupThreadBlocker();
                SetupNotifyIcon(WritingText);
                _threadBlocker.Load +=
                    delegate
                    {
                        _dispatcher.BeginInvoke(
                            new Action(
                                delegate 
                                {
                                    try
                                    {
                                        ValidateConnection();
                                        valueWriter = new BasicWriter(parameterNames,
                                                                                               values,
                                                                                               _device.ParameterDocument,
                                                                                               OperationComplete,
                                                                                               _cultureInfo,
                                                                                               _network.ApplicationProtocolFactory);
                                    }
                                    catch (Exception e)
                                    {
                                        SwitchExceptionContext(e);
                                    }
                                }
                              )
                          );
                    };

                _threadBlocker.ShowDialog();

                if (Exception != null)
                {
                    throw Exception;
                }
            }
            catch(Exception e)
            {
                LogException(e);
                throw e;
            }

            // valueWriter is null if the wait ended before the writer was created, and then every
            // name gets ErrorStatus.
            return GetErrorMessages(valueWriter, parameterNames.Length);
        }

        /// <summary>
        /// String arrays go through the IList overload.
        /// </summary>
        public string[] WriteArrays(string[] parameterNames, string[][] values)
        {
            return WriteArrays(parameterNames, (IList)values);
        }

        /// <summary>
        /// Same flow as WriteValues, with an ArrayWriter.
        /// </summary>
        public string[] WriteArrays(string[] parameterNames, IList values)
        {
            ValidateDispatcher();

            ValueWriter arrayWriter = null;

            Exception = null;
            try
            {
                SetupThreadBlocker();
                SetupNotifyIcon(WritingText);
                _threadBlocker.Load +=
                    delegate
                    {
                        _dispatcher.BeginInvoke(
                            new Action(
                                delegate 
                                {
                                    try
                                    {
                                        ValidateConnection();
                                        arrayWriter = new ArrayWriter(parameterNames,
                                                                                            values,
                                                                                            _device.ParameterDocument,
                                                                                            OperationComplete,
                                                                                            _cultureInfo,
                                                                                            _network.ApplicationProtocolFactory);
                                    }
                                    catch (Exception e)
                                    {
                                        SwitchExceptionContext(e);
                                    }
                                }
                              )
                          );                        
                    };

                _threadBlocker.ShowDialog();

                if (Exception != null)
                {
                    throw Exception;
                }
            }
            catch(Exception e)
            {
                LogException(e);
                throw e;
            }

            return GetErrorMessages(arrayWriter, parameterNames.Length);

        }

        /// <summary>
        /// The typed array goes through the IList overload.
        /// </summary>
        public string[] WriteLookupTables(string[] parameterNames, LookupTableValue[] values)
        {
            return WriteLookupTables(parameterNames, (IList)values);
        }

        /// <summary>
        /// Same flow as WriteValues, with a LookupTableWriter.
        /// </summary>
        public string[] WriteLookupTables(string[] parameterNames, IList values)
        {
            ValidateDispatcher();

            LookupTableWriter lookupWriter = null;

            Exception = null;
            try
            {
                SetupThreadBlocker();
                SetupNotifyIcon(WritingText);
                _threadBlocker.Load +=
                    delegate
                    {
                        _dispatcher.BeginInvoke(
                            new Action(
                                delegate 
                                {
                                    try
                                    {
                                        ValidateConnection();
                                        lookupWriter =
                                            new LookupTableWriter(
                                                parameterNames,
                                                values,
                                                _device.ParameterDocument,
                                                OperationComplete,
                                                _cultureInfo,
                                                _network.ApplicationProtocolFactory);
                                    }
                                    catch (Exception e)
                                    {
                                        SwitchExceptionContext(e);
                                    }
                                }
                              )
                        );
                    };

                _threadBlocker.ShowDialog();

                if (Exception != null)
                {
                    throw Exception;
                }
            }
            catch(Exception e)
            {
                LogException(e);
                throw e;
            }

            return GetErrorMessages(lookupWriter, parameterNames.Length);
        }

        // This method combines the error messages returned by the value writer
        // with placeholder values in the case where parameter names were
        // passed in that could not be found for certian protocols.
        private string[] GetErrorMessages(ValueWriter valueWriter, int expectedCount)
        {
            // Example: 4 names and a writer reporting 3 messages give the 3 messages plus one
            // ErrorStatus entry; a null writer gives 4 ErrorStatus entries.
            List<string> allErrors = new List<string>();
            int writerCount = 0;
            if(valueWriter != null)
            {
                allErrors = new List<string>(valueWriter.ErrorMessages);
                writerCount = allErrors.Count;
            }

            if(writerCount < expectedCount)
            {
                for(int i = writerCount; i < expectedCount; i++)
                {
                    allErrors.Add(ErrorStatus);
                }
            }
            
            return allErrors.ToArray();            
        }

        /// <summary>
        /// Read straight from the device's session with no modal wait; it still throws once the
        /// session is closed.
        /// </summary>
        public string ApplicationIdentifier
        {
            get
            {
                ValidateDispatcher();

                return _device.Session.ApplicationId.ToString();
            }
        }

        /// <summary>
        /// The settings and save workers get _dispatcher and record their own failures. After the
        /// wait, the worker's Exception is thrown before the session's, and the worker is disposed
        /// in finally whether or not anything is thrown.
        /// </summary>
        public void SaveToNonvolatileMemory()
        {
            ValidateDispatcher();

            SaveToNonVolatileAsync saveToNonVolatileAsync = null;

            Exception = null;
            try
            {                
                SetupThreadBlocker();
                SetupNotifyIcon(SaveToNonvolatileText);
                _threadBlocker.Load +=
                    delegate
                    {                       
                        _dispatcher.BeginInvoke(
                            new Action(
                                delegate 
                                {
                                    try
                                    {
                                        ValidateConnection();
                                        saveToNonVolatileAsync = new SaveToNonVolatileAsync(
                                            _device,
                                            _dispatcher,
                                            OperationComplete);
                                    }
                                    catch (Exception e)
                                    {
                                        SwitchExceptionContext(e);
                                    }
                                }
                              )
                          );
                    };

                _threadBlocker.ShowDialog();

                // A failure inside the worker is reported through its own Exception property
                // rather than through Session.Exception.
                if(saveToNonVolatileAsync != null && saveToNonVolatileAsync.Exception != null)
                {
                    throw saveToNonVolatileAsync.Exception;
                }
                
                if (Exception != null)
                {
                    throw Exception;
                }
            }
            catch(Exception e)
            {
                LogException(e);
                throw e;
            }
            finally
            {
                // Disposing in finally also covers the paths where the wait ended by Cancel or
                // Abort.
                if(saveToNonVolatileAsync != null)
                {
                    saveToNonVolatileAsync.Dispose();
                }
            }
        }

        /// <summary>
        /// Runs LoadSettingsAsync on the device with the file path and the strictCompatibility
        /// flag, in the same blocking pattern as SaveToNonvolatileMemory.
        /// </summary>
        public void LoadSettings(string settingsFilePath, bool strictCompatibility)
        {
            ValidateDispatcher();

            LoadSettingsAsync loadSettingsAsync = null;

            Exception = null;
            try
            {
                SetupThreadBlocker();
                SetupNotifyIcon(LoadSettingsText);
                _threadBlocker.Load +=
                    delegate
                    {
                        _dispatcher.BeginInvoke(
                            new Action(
                                delegate 
                                {                       
                                    try
                                    {
                                        ValidateConnection();
                                        loadSettingsAsync = new LoadSettingsAsync(
                                            _device,
                                            settingsFilePath,
                                            strictCompatibility,
                                            _dispatcher,
                                            OperationComplete);
                                    }
                                    catch (Exception e)
                                    {
                                        SwitchExceptionContext(e);
                                    }
                                }
                              )
                          );
                    };

                _threadBlocker.ShowDialog();

                if(loadSettingsAsync != null && loadSettingsAsync.Exception != null)
                {
                    throw loadSettingsAsync.Exception;
                }
                
                if (Exception != null)
                {
                    throw Exception;
                }
            }
            catch(Exception e)
            {
                LogException(e);
                throw e;
            }
            finally
            {
                if(loadSettingsAsync != null)
                {
                    loadSettingsAsync.Dispose();
                }
            }
        }

        /// <summary>
        /// Runs SaveSettingsAsync with the file path, group names and notes, in the same blocking
        /// pattern as SaveToNonvolatileMemory.
        /// </summary>
        public void SaveSettings(string settingsFilePath, string[] settingsGroupNames, string notes)
        {
            ValidateDispatcher();

            SaveSettingsAsync saveSettingsAsync = null;

            Exception = null;
            try
            {
                SetupThreadBlocker();
                SetupNotifyIcon(SaveSettingsText);
                _threadBlocker.Load +=
                    delegate
                    {                       
                        _dispatcher.BeginInvoke(
                            new Action(
                                delegate 
                                {        
                                    try
                                    {
                                        ValidateConnection();
                                        saveSettingsAsync = new SaveSettingsAsync(
                                            _device,
                                            settingsFilePath,
                                            settingsGroupNames,
                                            notes,
                                            _dispatcher,
                                            OperationComplete);
                                    }
                                    catch (Exception e)
                                    {
                                        SwitchExceptionContext(e);
                                    }
                                }
                             )
                         );
                    };

                _threadBlocker.ShowDialog();

                if(saveSettingsAsync != null && saveSettingsAsync.Exception != null)
                {
                    throw saveSettingsAsync.Exception;
                }

                if (Exception != null)
                {
                    throw Exception;
                }
            }
            catch(Exception e)
            {
                LogException(e);
                throw e;
            }
            finally
            {
                if(saveSettingsAsync != null)
                {
                    saveSettingsAsync.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns the worker's SettingsMatch after the wait; failures are thrown rather than
        /// reported as false.
        /// </summary>
        public bool DeviceSettingsMatch(string settingsFilePath, string[] settingsGroupNames)
        {
            ValidateDispatcher();

            CompareSettingsAsync asyncCompare = null;

            Exception = null;
            try
            {
                SetupThreadBlocker();
                SetupNotifyIcon(CompareSettingsText);
                _threadBlocker.Load +=
                    delegate
                    {                       
                        _dispatcher.BeginInvoke(
                            new Action(
                                delegate 
                                {
                                    try
                                    {
                                        ValidateConnection();
                                        asyncCompare = new CompareSettingsAsync(_device, settingsFilePath, settingsGroupNames, _dispatcher, OperationComplete);
                                    }
                                    catch (Exception e)
                                    {
                                        SwitchExceptionContext(e);
                                    }
                                }
                             )
                         );
                    };

                _threadBlocker.ShowDialog();

                if(asyncCompare != null && asyncCompare.Exception != null)
                {
                    throw asyncCompare.Exception;
                }

                if (Exception != null)
                {
                    throw Exception;
                }
                // asyncCompare is null here when the dialog ended by cancel before it was
                // created; that cancel reports no match, as a cancel after the start does.
                return asyncCompare != null && asyncCompare.SettingsMatch;
            }
            catch(Exception e)
            {
                LogException(e);
                throw e;
            }
            finally
            {
                if(asyncCompare != null)
                {
                    asyncCompare.Dispose();
                }
            }
        }

        // for internal use only for the moment            
        internal void LoadApplication(string filePath, ISecurityPasswordProvider securityPasswordProvider, Action<Progress> progressListener)
        {
            ValidateDispatcher();

            LoadApplicationAsync asyncOperation = null;

            Exception = null;
            try
            {
                SetupThreadBlocker();
                SetupNotifyIcon(LoadApplicationText);
                _threadBlocker.Load +=
                    delegate
                    {
                        _dispatcher.BeginInvoke(
                            new Action(
                                delegate 
                                {                       
                                    try
                                    {
                                        ValidateConnection();
                                        asyncOperation = new LoadApplicationAsync(
                                            _network,
                                            _session,
                                            filePath,
                                            securityPasswordProvider,
                                            _dispatcher,
                                            progressListener,
                                            OperationComplete);
                                    }
                                    catch (Exception e)
                                    {
                                        SwitchExceptionContext(e);
                                    }
                                }
                            )
                        );
                    };

                _threadBlocker.ShowDialog();

                if(asyncOperation != null && asyncOperation.Exception != null)
                {
                    throw asyncOperation.Exception;
                }
                
                if (Exception != null)
                {
                    throw Exception;
                }
            }
            catch(Exception e)
            {
                LogException(e);
                throw e;
            }
            finally
            {
                if(asyncOperation != null)
                {
                    asyncOperation.Dispose();
                }
            }
        }

        /// <summary>
        /// Completion callback given to every worker. Setting OK and closing the form ends the
        /// current operation's ShowDialog, and the tooltip then returns to the device id and the
        /// menu to Close Session.
        /// </summary>
        private void OperationComplete()
        {
            _threadBlocker.DialogResult = DialogResult.OK;
            if(_threadBlocker.DialogResult != DialogResult.OK)
            {
                Trace("Threadblocker is still blocking. This is bad. Very bad.");
            }
            _threadBlocker.Close();

            _notifyIcon.Text = ActiveText;
            ResetContextMenu();
        }

        /// <summary>
        /// Ends the modal wait with Cancel and leaves Exception unset. The operation then throws
        /// only if a failure was recorded, and missing read or write results become "User
        /// cancelled.".
        /// </summary>
        private void ContextMenuClick(object sender, EventArgs e)
        {
            _threadBlocker.DialogResult = DialogResult.Cancel;
            _notifyIcon.Text = ActiveText;
            ResetContextMenu();
        }

        private void ResetContextMenu()
        {
            _notifyIcon.ContextMenu = _closeContextMenu;
        }

        /// <summary>
        /// Shows the status in the tooltip and swaps in the cancel menu, renaming its item, e.g.
        /// "&amp;Cancel Saving Settings".
        /// </summary>
        private void SetupNotifyIcon(string message)
        {
            _notifyIcon.Text = Text + " - " + message;
            _cancelContextMenu.MenuItems[0].Text = "&Cancel " + message;
            _notifyIcon.ContextMenu = _cancelContextMenu;
        }

        /// <summary>
        /// Minimized and kept off the taskbar, the form stays out of view while ShowDialog runs its
        /// modal loop on the calling thread.
        /// </summary>
        private void SetupThreadBlocker()
        {
            _threadBlocker = new Form();
            _threadBlocker.ShowInTaskbar = false;
            _threadBlocker.WindowState = FormWindowState.Minimized;
        }

        /// <summary>
        /// Called from the dispatcher-thread catch blocks: stores the exception for the caller and
        /// ends the wait with Abort.
        /// </summary>
        private void SwitchExceptionContext(Exception e)
        {
            Exception = e;
            _threadBlocker.DialogResult = DialogResult.Abort;
        }

        /// <summary>
        /// Shared by every operation's catch and by Abort. The tooltip prefers the inner
        /// exception's message and is cut to 63 characters, the NotifyIcon.Text limit; after the
        /// 29-character prefix, 34 characters of the message fit.
        /// </summary>
        private void LogException(Exception exception)
        {
            Trace(exception.Message);
            Exception = exception;
            ResetContextMenu();
            string msg = Text + " - Error: ";
            if(exception.InnerException != null)
            {
                msg += " " + exception.InnerException.Message;
            }
            else
            {
                msg += " " + exception.Message;
            }
            _notifyIcon.Text = msg.Substring(0, Math.Min(msg.Length, 63));                
        }

        /// <summary>
        /// The closed-session check, relying on Dispose having nulled _dispatcher; the message
        /// carries the type name and the device id.
        /// </summary>
        private void ValidateDispatcher()
        {
            if(_dispatcher == null)
            {
                throw new ObjectDisposedException(GetType().FullName + "; " + _deviceId);
            }
        }

        /// <summary>
        /// Runs inside the dispatched delegate, before any worker is built. Setting Abort before
        /// throwing ends the modal wait, and the surrounding catch then stores the exception.
        /// </summary>
        private void ValidateConnection()
        {
            if(!_session.IsConnected)
            {
                _threadBlocker.DialogResult = DialogResult.Abort;
                throw new InvalidOperationException("Session is not connected.");                
            }
        }

        #region Device Builder
        /// <summary>
        /// Builder failure callback, treated like any other fatal connect error.
        /// </summary>
        private void ConnectFailed(Exception exception)
        {
            Abort(exception);
        }

        /// <summary>
        /// Builder success callback. It keeps the session, listens for it dropping, fetches the
        /// device, and sets OK to release the constructor's wait.
        /// </summary>
        private void DeviceBuilt(INetwork network, ISession session, IParameterDocument parameterDocument)
        {
            _session = session;       
            _session.Aborted += ConnectionAborted;
            _device = network.GetDevice(session);

            Trace("Connected");

            _threadBlocker.DialogResult = DialogResult.OK;
            _notifyIcon.Text = ActiveText;
        }

        /// <summary>
        /// Unsubscribes first so no further Aborted events from that session reach this object,
        /// then ends the session through Abort with a fixed message.
        /// </summary>
        private void ConnectionAborted(ISession session)
        {
            StopListeningTo(session);
            Abort(new InvalidOperationException("Connection to device was lost"));
        }

        private void SelectDevice(ISession session)
        {
        }
        #endregion

        private void StopListeningTo(ISession session)
        {
            session.Aborted -= ConnectionAborted;
        }

        /// <summary>
        /// Records and shows the error, disposes the session, and sets Abort on the current form so
        /// any waiting ShowDialog returns. Because of the dispose, later operations throw
        /// ObjectDisposedException from ValidateDispatcher.
        /// </summary>
        private void Abort(Exception exception)
        {
            LogException(exception);            
            Dispose();
            _threadBlocker.DialogResult = DialogResult.Abort;
        }

        /// <summary>
        /// Calls to this method, including evaluation of their arguments, are omitted from builds
        /// without the TRACE symbol; messages are categorised by the type's full name.
        /// </summary>
        [Conditional("TRACE")]
        private void Trace(string msg)
        {
            System.Diagnostics.Trace.WriteLine(msg, GetType().FullName);
        }
    }
}
