/*
 * Builds a device's parameters lazily and keeps them in one cache per kind, keyed by
 * ParameterName. Each public getter looks the name up in the SID's descriptor tables and goes
 * through Find, which returns the cached object or creates one and registers it with the change
 * status. The change status is shared with every parameter it listens to: its StatusChanged is
 * relayed as Changed, it supplies the NV group ids that Save sends, and it is reset after a
 * successful save. Setting Session re-points every cached session parameter and clears the write
 * scheduler, so one document can outlive a disconnect and serve a later session that
 * IsCompatibleWithSession accepts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// Starts saving values to non-volatile memory (IApplicationProtocolFactory.CreateSaveValuesOperation).
    /// </summary>
    public delegate IDisposable CreateSaveValuesOperationDelegate(IParameterDocument paramDocument, uint[] groupIds, SaveFinishedDelegate saveFinished,
                                                                  SaveFailedDelegate saveFailed, ISession session, ISynchronizeInvoke synchronizeObject);

    /// <summary>
    /// Makes the device settings of a document from its setting parameters, each dictionary keyed
    /// by ParameterName.
    /// </summary>
    public delegate IDeviceSettings CreateDeviceSettingsDelegate(IParameterDocument parameterDocument, IDictionary parameters, IDictionary arrayParameters,
                                                                 IDictionary lookupTableParameters, IDictionary logicManagerParameters,
                                                                 IDictionary structureParameters, ISidDocument sidDocument, ISession session);

    /// <summary>
    /// The parameters of one session's device, made on first request from the session's SID
    /// through the protocol's parameter builder and kept. Computed parameters and structure fields
    /// are made here over their base parameters. Changes are tracked by the change status;
    /// writes of all parameters pass one write scheduler.
    /// </summary>
    public class ParameterDocument : ISearchableParameterDocument
    {
        /// <summary>
        /// Read from the constructor's session and kept when the session is later set to null, so
        /// IsCompatibleWithSession can still compare specifications.
        /// </summary>
        private readonly ISidDocument _sidDocument;
        private readonly IParameterBuilder _parameterBuilder;
        private readonly CreateSaveValuesOperationDelegate _createSaveValuesOperation;
        private readonly CreateDeviceSettingsDelegate _createDeviceSettings;
        private readonly IChangeStatus _changeStatus;
        /// <summary>
        /// One scheduler shared by all parameters; it is cleared whenever the session changes and
        /// on Dispose.
        /// </summary>
        private readonly ParameterWriteScheduler _parameterWriteScheduler = new ParameterWriteScheduler();
        /// <summary>
        /// The caches are filled only by Find and emptied only by Dispose; a cached entry is never
        /// rebuilt, even across session changes.
        /// </summary>
        private readonly Dictionary<ParameterName, IBasicParameter> _parameters = new Dictionary<ParameterName, IBasicParameter>();
        private readonly Dictionary<ParameterName, IArrayParameter> _arrayParameters = new Dictionary<ParameterName, IArrayParameter>();
        private readonly Dictionary<ParameterName, LookupTableParameter> _lookupTableParameters = new Dictionary<ParameterName, LookupTableParameter>();
        private readonly Dictionary<ParameterName, ILogicManagerParameter> _logicManagerParameters = new Dictionary<ParameterName, ILogicManagerParameter>();
        private readonly Dictionary<ParameterName, StructureParameter> _structureParameters = new Dictionary<ParameterName, StructureParameter>();
        private readonly Dictionary<ParameterName, IEventStatusParameter> _eventStatusParameters = new Dictionary<ParameterName, IEventStatusParameter>();
        private ISession _session;
        /// <summary>
        /// Unlike _session, this survives a null session; it is the identifier a returning session
        /// must have.
        /// </summary>
        private string _deviceIdentifier;
        private ToolDeviceToSidSpecificationsMap _toolDeviceToSidSpecificationsMap;
        /// <summary>
        /// The save in progress, or null; both save callbacks and CancelSave set it back to null.
        /// </summary>
        private IDisposable _saveOperation;
        /// <summary>
        /// The handle returned by ISession.LockIO; disposing it in Dispose is the only release
        /// shown.
        /// </summary>
        private IDisposable _ioLock;

        public event ChangeStatusEventHandler Changed;

        /// <param name="designedDeviceApplication">The tool device served; null when no tool is involved.</param>
        /// <param name="createSaveValuesOperation">Null when values cannot be saved.</param>
        /// <param name="createDeviceSettings">Null when the document has no device settings.</param>
        public ParameterDocument(DesignedDeviceApplication designedDeviceApplication, ISession session, IParameterBuilder parameterBuilder,
                                 CreateSaveValuesOperationDelegate createSaveValuesOperation, CreateDeviceSettingsDelegate createDeviceSettings,
                                 IChangeStatus changeStatus)
        {
            // Built even when designedDeviceApplication is null, so the map is never null unless a
            // caller assigns null through the setter.
            _toolDeviceToSidSpecificationsMap = new ToolDeviceToSidSpecificationsMap(designedDeviceApplication);
            _session = session;
            // The session must not be null, since its Identifier and SidDocument are read here.
            _deviceIdentifier = session.Identifier;
            _sidDocument = session.SidDocument;
            _parameterBuilder = parameterBuilder;
            _createSaveValuesOperation = createSaveValuesOperation;
            _createDeviceSettings = createDeviceSettings;
            _changeStatus = changeStatus;
            // Removed again in Dispose; until then every status change is relayed as Changed.
            _changeStatus.StatusChanged += ChangeStatusChanged;
        }

        public ISidDocument SidDocument => _sidDocument;

        public DesignedDeviceApplication DesignedDeviceApplication => _toolDeviceToSidSpecificationsMap.ToolDevice;

        public ToolDeviceToSidSpecificationsMap ToolDeviceToSidSpecificationsMap
        {
            get { return _toolDeviceToSidSpecificationsMap; }
            set { _toolDeviceToSidSpecificationsMap = value; }
        }

        public ParameterWriteScheduler ParameterWriteScheduler => _parameterWriteScheduler;

        /// <summary>
        /// Null while the device is disconnected; the parameters made so far follow the session.
        /// </summary>
        public ISession Session
        {
            get { return _session; }
            set
            {
                _session = value;
                // A null session leaves _deviceIdentifier as it was, which is how
                // IsCompatibleWithSession recognises the same device when it returns.
                if (_session != null)
                {
                    _deviceIdentifier = _session.Identifier;
                }
                // Pending writes belong to the old session, so they are dropped before the
                // parameters are moved.
                _parameterWriteScheduler.Clear();
                // Only parameters made so far are re-pointed; parameters made later receive the
                // current _session from the builder.
                foreach (IUpdateValue parameter in SessionParameters())
                {
                    parameter.Session = value;
                }
            }
        }

        public bool HasChanged => _changeStatus.HasChanges;

        /// <summary>
        /// All three must hold, so a document whose session has been cleared never reports that it
        /// can save.
        /// </summary>
        public bool SupportsSaveValues => _createSaveValuesOperation != null && _session != null && _session.SupportsSaveValues;

        public bool SupportsLockIO => _session != null && _session.SupportsLockIO;

        public string LockIOConfirmationMessage => "Locking stops the device from reading its inputs and setting its outputs until the lock is released. Continue?";

        public bool IsAssociatedWithDevice(DeviceName deviceName)
        {
            return _toolDeviceToSidSpecificationsMap != null && _toolDeviceToSidSpecificationsMap.IsFor(deviceName);
        }

        /// <summary>
        /// A document without a session serves again the device it served, when that device runs
        /// the same SID and the protocol can use the session.
        /// </summary>
        public bool IsCompatibleWithSession(ISession session)
        {
            // Example: a document left without a session for device "A" running specification S
            // accepts a new session only if its Identifier is "A", its SID's Specification == S,
            // the map (when set) accepts S, and the builder agrees; a document that still has a
            // session refuses every session.
            return _session == null && session != null && session.Identifier == _deviceIdentifier &&
                   session.SidDocument != null && session.SidDocument.Specification == _sidDocument.Specification &&
                   (_toolDeviceToSidSpecificationsMap == null || _toolDeviceToSidSpecificationsMap.Accepts(session.SidDocument.Specification)) &&
                   _parameterBuilder.IsCompatibleWithSession(session);
        }

        #region Parameters

        /// <summary>
        /// Null when the SID has no such parameter.
        /// </summary>
        public IBasicParameter Parameter(ParameterName paramName)
        {
            // The descriptor is cast with as, so an entry of another type counts as missing; Find
            // then returns null unless the name is already cached.
            return Find(_parameters, paramName, _sidDocument.ParameterDescriptors[paramName] as ParameterDescriptor, CreateParameter);
        }

        /// <summary>
        /// The SID's parameter of the descriptor's name; a descriptor the SID does not list (such
        /// as one of its security descriptors) gets a parameter of its own.
        /// </summary>
        public IBasicParameter Parameter(ParameterDescriptor pd)
        {
            // The SID's own parameter wins when it exists, and is cached under pd.Name; pd is used
            // to build a parameter only when the SID has none of that name.
            return Parameter(pd.Name) ?? Find(_parameters, pd.Name, pd, CreateParameter);
        }

        public IBasicParameter FunctionParameter(ParameterName functionName, ParameterName paramName)
        {
            IFunctionDescriptor functionDescriptor = FunctionDescriptor(functionName);
            return functionDescriptor == null ? null : FunctionParameter(functionDescriptor, paramName);
        }

        /// <summary>
        /// A function's parameter is its invoke parameter.
        /// </summary>
        public IBasicParameter FunctionParameter(IFunctionDescriptor functionDescriptor, ParameterName paramName)
        {
            ParameterDescriptor invokeDescriptor = functionDescriptor.InvokeParameterDescriptor;
            // The name is compared only with the invoke parameter's name; any other paramName
            // yields null.
            return invokeDescriptor.Name.Equals(paramName) ? Parameter(invokeDescriptor) : null;
        }

        public IFunctionDescriptor FunctionDescriptor(ParameterName functionName)
        {
            return _sidDocument.FunctionDescriptors[functionName] as IFunctionDescriptor;
        }

        public BitFieldParameter GetBitFieldParameter(ParameterDescriptor bitDescriptor, ParameterDescriptor bitVectorDescriptor)
        {
            // Not cached: each call wraps the cached bit vector parameter in a new
            // BitFieldParameter.
            return new BitFieldParameter(bitDescriptor, Parameter(bitVectorDescriptor));
        }

        public IArrayParameter GetArrayParameter(ParameterName arrayName)
        {
            return Find(_arrayParameters, arrayName, _sidDocument.ArrayDescriptors[arrayName] as ParameterDescriptor, CreateArrayParameter);
        }

        public LookupTableParameter GetTableParameter(ParameterName tableName)
        {
            // The table's arrays come from the same cache as GetArrayParameter, so a table and a
            // direct request by name share one array object.
            return Find(_lookupTableParameters, tableName, _sidDocument.LookupTableDescriptors[tableName] as LookupTableDescriptor,
                        descriptor => new LookupTableParameter(descriptor, ArrayParameter(descriptor.OutputArrayDescriptor),
                                                               descriptor.IndexArrayDescriptors.Select(ArrayParameter).ToArray()));
        }

        public IEventStatusParameter GetEventStatusParameter(ParameterName name)
        {
            return Find(_eventStatusParameters, name, _sidDocument.EventStatusDescriptors[name] as EventStatusDescriptor,
                        descriptor => _parameterBuilder.EventStatusParameter(descriptor, _session));
        }

        public ILogicManagerParameter GetLogicManagerParameter(ParameterName name)
        {
            return Find(_logicManagerParameters, name, _sidDocument.LogicManagerDescriptors[name] as LogicManagerDescriptor,
                        descriptor => _parameterBuilder.LogicManagerParameter(descriptor, _session, this));
        }

        public StructureParameter GetStructureParameter(ParameterName name)
        {
            StructureParameterDescriptor descriptor;
            // An unknown name leaves descriptor null, which Find treats as missing.
            _sidDocument.StructureParameterDescriptors.TryGetValue(name, out descriptor);
            return Find(_structureParameters, name, descriptor, d => _parameterBuilder.StructureParameter(d, _session, this));
        }

        public string[] SearchValue(string searchExpression, RegexOptions options, ParameterName parameterName)
        {
            // The kinds are tried in this order and the first hit wins, so a name shared by two
            // kinds is searched only as the earlier kind; event status parameters are never
            // searched. Each lookup may create and cache a parameter.
            IParameter parameter = (IParameter)Parameter(parameterName) ?? (IParameter)GetArrayParameter(parameterName) ??
                                   (IParameter)GetTableParameter(parameterName) ?? (IParameter)GetLogicManagerParameter(parameterName) ??
                                   GetStructureParameter(parameterName);
            // The pattern is compiled on every call; a malformed expression makes the Regex
            // constructor throw ArgumentException.
            return parameter == null ? new string[0] : parameter.GetMatchingValues(new Regex(searchExpression, options));
        }

        /// <summary>
        /// The kept parameter of the name, or one made from the descriptor and kept (its changes
        /// tracked); null when there is neither.
        /// </summary>
        private T Find<T, TDescriptor>(Dictionary<ParameterName, T> parameters, ParameterName name, TDescriptor descriptor, Func<TDescriptor, T> create)
            where T : class where TDescriptor : class
        {
            T parameter;
            // A cached entry is returned even when the descriptor is null; a miss with a null
            // descriptor returns null and caches nothing.
            if (parameters.TryGetValue(name, out parameter) || descriptor == null)
            {
                return parameter;
            }
            parameter = create(descriptor);
            // The object is cached before it is tracked, and only IParameter objects are tracked,
            // so others are cached without raising change events.
            parameters[name] = parameter;
            if (parameter is IParameter)
            {
                _changeStatus.ListenForChanges((IParameter)parameter);
            }
            return parameter;
        }

        private IBasicParameter CreateParameter(ParameterDescriptor descriptor)
        {
            // Structure fields are checked first, then computed parameters; only plain parameters
            // go to the protocol's builder.
            StructureFieldParameterDescriptor field = descriptor as StructureFieldParameterDescriptor;
            if (field != null)
            {
                // The field gets its structure through GetStructureParameter, so it shares the
                // cached structure object, creating it if needed.
                return new StructureFieldParameter(field, GetStructureParameter(field.BaseParameterName), this);
            }
            if (descriptor.ComputedBaseParameterName != null)
            {
                // Computed parameters take this document rather than a session and read their base
                // through it.
                return new ComputedParameter(descriptor, this);
            }
            return _parameterBuilder.Parameter(descriptor, _session, this);
        }

        private IArrayParameter CreateArrayParameter(ParameterDescriptor descriptor)
        {
            return _parameterBuilder.ArrayParameter(descriptor, _session, this);
        }

        private IArrayParameter ArrayParameter(ParameterDescriptor descriptor)
        {
            // Cached under the descriptor's own name, so a later GetArrayParameter with that name
            // returns this same object.
            return Find(_arrayParameters, descriptor.Name, descriptor, CreateArrayParameter);
        }

        private IEnumerable<IUpdateValue> SessionParameters()
        {
            // Lookup tables are left out, since their arrays are already in _arrayParameters, and
            // derived basic parameters are skipped. Cast throws InvalidCastException if a
            // non-derived basic parameter is not IUpdateValue.
            return _parameters.Values.Where(parameter => !parameter.IsDerived).Cast<IUpdateValue>()
                .Concat(_arrayParameters.Values).Concat(_logicManagerParameters.Values)
                .Concat(_structureParameters.Values).Concat(_eventStatusParameters.Values);
        }

        #endregion

        #region Saving, settings and writing

        /// <summary>
        /// Saves the non-volatile groups of the changed parameters (the change status decides);
        /// once saved, the changes are cleared.
        /// </summary>
        public void Save(Action saveFinished, Action<string> saveFailed, ISynchronizeInvoke synchronizeObject)
        {
            // A missing delegate, a missing session and a session that cannot save all fail
            // synchronously, and no operation is started.
            if (!SupportsSaveValues)
            {
                saveFailed("The device cannot save its values.");
                return;
            }
            // The handle is kept for CancelSave; both callbacks clear it, and only success resets
            // the change status, before saveFinished runs.
            _saveOperation = _createSaveValuesOperation(this, _changeStatus.GetChangedNVGroupIds(),
                () =>
                {
                    _saveOperation = null;
                    ClearChanged();
                    saveFinished();
                },
                failure =>
                {
                    _saveOperation = null;
                    saveFailed(failure);
                },
                _session, synchronizeObject);
        }

        public void CancelSave()
        {
            // Does nothing when no save is running; the change status is left untouched.
            if (_saveOperation != null)
            {
                _saveOperation.Dispose();
                _saveOperation = null;
            }
        }

        /// <summary>
        /// Forgets the changes, as after they were saved or written.
        /// </summary>
        public void ClearChanged()
        {
            _changeStatus.Reset();
        }

        /// <summary>
        /// Asks to confirm with LockIOConfirmationMessage (when confirmLockIO is given), then locks
        /// the device's inputs and outputs until Dispose.
        /// </summary>
        public void LockIO(Action lockIOCompleted, Action<string> lockIOFailed, Action<string, string, Action> promptToEnableLockIO,
                           Action<string, Action> confirmLockIO, Action<string> lockIODisabled)
        {
            // An unsupported lock is reported through lockIODisabled, and only when that callback
            // is given; lockIOFailed is not called.
            if (!SupportsLockIO)
            {
                lockIODisabled?.Invoke("The device cannot lock its inputs and outputs.");
                return;
            }
            // The lock is wrapped so confirmLockIO can run it only after the user agrees; if it
            // never calls it, nothing is locked. _session is read when the lock runs, not here.
            Action lockIO = () => _ioLock = _session.LockIO(lockIOCompleted, lockIOFailed);
            if (confirmLockIO != null)
            {
                confirmLockIO(LockIOConfirmationMessage, lockIO);
            }
            else
            {
                lockIO();
            }
        }

        /// <summary>
        /// Every setting parameter of the SID, derived ones included.
        /// </summary>
        public IDeviceSettings GetSettingsForRead()
        {
            return CreateDeviceSettings(true);
        }

        /// <summary>
        /// The setting parameters that are written: derived ones are left out, as their base is
        /// written.
        /// </summary>
        public IDeviceSettings GetSettingsForWrite()
        {
            return CreateDeviceSettings(false);
        }

        /// <summary>
        /// A writer that copies the changed parameters of this document into the target document.
        /// </summary>
        public ParameterWriter GetParameterWriter(IParameterDocument targetParameterDocument, Action writeFinished, Action<string> writeFailed)
        {
            // Only parameters already created can be written, since unrequested ones were never
            // made; event status parameters and table objects are not listed, but the tables'
            // arrays are.
            List<IParameter> changedParameters = _parameters.Values.Cast<IParameter>().Concat(_arrayParameters.Values)
                .Concat(_logicManagerParameters.Values).Concat(_structureParameters.Values)
                .Where(parameter => parameter.HasChanges).ToList();
            return new ParameterWriter(changedParameters, targetParameterDocument, writeFinished, writeFailed);
        }

        private IDeviceSettings CreateDeviceSettings(bool includeDerived)
        {
            if (_createDeviceSettings == null)
            {
                // Both settings methods throw here when the document was built without a settings
                // delegate.
                throw new NotSupportedException("This document has no device settings.");
            }
            var tableArrays = new HashSet<ParameterName>();
            var lookupTables = new Dictionary<ParameterName, object>();
            foreach (LookupTableDescriptor table in _sidDocument.LookupTableDescriptors.Values)
            {
                if (table.OutputArrayDescriptor.IsSetting)
                {
                    lookupTables.Add(table.Name, GetTableParameter(table.Name));
                }
                tableArrays.Add(table.OutputArrayDescriptor.Name);
                tableArrays.UnionWith(table.IndexArrayDescriptors.Select(index => index.Name));
            }
            var parameters = new Dictionary<ParameterName, object>();
            // OfType skips entries that are not ParameterDescriptor.
            foreach (ParameterDescriptor descriptor in _sidDocument.ParameterDescriptors.Values.OfType<ParameterDescriptor>())
            {
                // includeDerived is the only difference between the read and write settings.
                if (descriptor.IsSetting && (includeDerived || !descriptor.IsDerived))
                {
                    parameters.Add(descriptor.Name, Parameter(descriptor.Name));
                }
            }
            var arrays = new Dictionary<ParameterName, object>();
            foreach (ParameterDescriptor descriptor in _sidDocument.ArrayDescriptors.Values.OfType<ParameterDescriptor>())
            {
                if (descriptor.IsSetting && !tableArrays.Contains(descriptor.Name))
                {
                    arrays.Add(descriptor.Name, GetArrayParameter(descriptor.Name));
                }
            }
            var logicManagers = new Dictionary<ParameterName, object>();
            foreach (LogicManagerDescriptor descriptor in _sidDocument.LogicManagerDescriptors.Values)
            {
                // Every logic manager is included, with no setting check.
                logicManagers.Add(descriptor.Name, GetLogicManagerParameter(descriptor.Name));
            }
            var structures = new Dictionary<ParameterName, object>();
            foreach (StructureParameterDescriptor descriptor in _sidDocument.StructureParameterDescriptors.Values)
            {
                // Structures are filtered by being writable, not by IsSetting.
                if (!descriptor.IsReadOnly)
                {
                    structures.Add(descriptor.Name, GetStructureParameter(descriptor.Name));
                }
            }
            // Building the dictionaries creates and caches every parameter they name, so this call
            // fills the caches with all settings.
            return _createDeviceSettings(this, parameters, arrays, lookupTables, logicManagers, structures, _sidDocument, _session);
        }

        #endregion

        public void Dispose()
        {
            // Any running save is cancelled and the IO lock released before the parameters are
            // dropped.
            CancelSave();
            if (_ioLock != null)
            {
                _ioLock.Dispose();
                _ioLock = null;
            }
            // Unsubscribed first, so clearing the caches and disposing the arrays raise no
            // Changed.
            _changeStatus.StatusChanged -= ChangeStatusChanged;
            _parameterWriteScheduler.Clear();
            // Only array parameters are disposed; the other caches are just emptied.
            foreach (IArrayParameter arrayParameter in _arrayParameters.Values)
            {
                arrayParameter.Dispose();
            }
            _parameters.Clear();
            _arrayParameters.Clear();
            _lookupTableParameters.Clear();
            _logicManagerParameters.Clear();
            _structureParameters.Clear();
            _eventStatusParameters.Clear();
        }

        private void ChangeStatusChanged(object sender)
        {
            // The sender is ignored; Changed always reports this document.
            Changed?.Invoke(this);
        }
    }
}
