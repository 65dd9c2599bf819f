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
        private readonly ISidDocument _sidDocument;
        private readonly IParameterBuilder _parameterBuilder;
        private readonly CreateSaveValuesOperationDelegate _createSaveValuesOperation;
        private readonly CreateDeviceSettingsDelegate _createDeviceSettings;
        private readonly IChangeStatus _changeStatus;
        private readonly ParameterWriteScheduler _parameterWriteScheduler = new ParameterWriteScheduler();
        private readonly Dictionary<ParameterName, IBasicParameter> _parameters = new Dictionary<ParameterName, IBasicParameter>();
        private readonly Dictionary<ParameterName, IArrayParameter> _arrayParameters = new Dictionary<ParameterName, IArrayParameter>();
        private readonly Dictionary<ParameterName, LookupTableParameter> _lookupTableParameters = new Dictionary<ParameterName, LookupTableParameter>();
        private readonly Dictionary<ParameterName, ILogicManagerParameter> _logicManagerParameters = new Dictionary<ParameterName, ILogicManagerParameter>();
        private readonly Dictionary<ParameterName, StructureParameter> _structureParameters = new Dictionary<ParameterName, StructureParameter>();
        private readonly Dictionary<ParameterName, IEventStatusParameter> _eventStatusParameters = new Dictionary<ParameterName, IEventStatusParameter>();
        private ISession _session;
        private string _deviceIdentifier;
        private ToolDeviceToSidSpecificationsMap _toolDeviceToSidSpecificationsMap;
        private IDisposable _saveOperation;
        private IDisposable _ioLock;

        public event ChangeStatusEventHandler Changed;

        /// <param name="designedDeviceApplication">The tool device served; null when no tool is involved.</param>
        /// <param name="createSaveValuesOperation">Null when values cannot be saved.</param>
        /// <param name="createDeviceSettings">Null when the document has no device settings.</param>
        public ParameterDocument(DesignedDeviceApplication designedDeviceApplication, ISession session, IParameterBuilder parameterBuilder,
                                 CreateSaveValuesOperationDelegate createSaveValuesOperation, CreateDeviceSettingsDelegate createDeviceSettings,
                                 IChangeStatus changeStatus)
        {
            _toolDeviceToSidSpecificationsMap = new ToolDeviceToSidSpecificationsMap(designedDeviceApplication);
            _session = session;
            _deviceIdentifier = session.Identifier;
            _sidDocument = session.SidDocument;
            _parameterBuilder = parameterBuilder;
            _createSaveValuesOperation = createSaveValuesOperation;
            _createDeviceSettings = createDeviceSettings;
            _changeStatus = changeStatus;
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
                if (_session != null)
                {
                    _deviceIdentifier = _session.Identifier;
                }
                _parameterWriteScheduler.Clear();
                foreach (IUpdateValue parameter in SessionParameters())
                {
                    parameter.Session = value;
                }
            }
        }

        public bool HasChanged => _changeStatus.HasChanges;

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
            IBasicParameter parameter;
            if (_parameters.TryGetValue(paramName, out parameter))
            {
                return parameter;
            }
            ParameterDescriptor descriptor = _sidDocument.ParameterDescriptors[paramName] as ParameterDescriptor;
            return descriptor == null ? null : CreateParameter(descriptor);
        }

        /// <summary>
        /// The SID's parameter of the descriptor's name; a descriptor the SID does not list (such
        /// as one of its security descriptors) gets a parameter of its own.
        /// </summary>
        public IBasicParameter Parameter(ParameterDescriptor pd)
        {
            return Parameter(pd.Name) ?? CreateParameter(pd);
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
            return invokeDescriptor.Name.Equals(paramName) ? Parameter(invokeDescriptor) : null;
        }

        public IFunctionDescriptor FunctionDescriptor(ParameterName functionName)
        {
            return _sidDocument.FunctionDescriptors[functionName] as IFunctionDescriptor;
        }

        public BitFieldParameter GetBitFieldParameter(ParameterDescriptor bitDescriptor, ParameterDescriptor bitVectorDescriptor)
        {
            return new BitFieldParameter(bitDescriptor, Parameter(bitVectorDescriptor));
        }

        public IArrayParameter GetArrayParameter(ParameterName arrayName)
        {
            IArrayParameter arrayParameter;
            if (_arrayParameters.TryGetValue(arrayName, out arrayParameter))
            {
                return arrayParameter;
            }
            ParameterDescriptor descriptor = _sidDocument.ArrayDescriptors[arrayName] as ParameterDescriptor;
            return descriptor == null ? null : ArrayParameter(descriptor);
        }

        public LookupTableParameter GetTableParameter(ParameterName tableName)
        {
            LookupTableParameter table;
            if (_lookupTableParameters.TryGetValue(tableName, out table))
            {
                return table;
            }
            LookupTableDescriptor descriptor = _sidDocument.LookupTableDescriptors[tableName] as LookupTableDescriptor;
            if (descriptor == null)
            {
                return null;
            }
            table = new LookupTableParameter(descriptor, ArrayParameter(descriptor.OutputArrayDescriptor),
                                             descriptor.IndexArrayDescriptors.Select(ArrayParameter).ToArray());
            _lookupTableParameters.Add(tableName, table);
            return table;
        }

        public IEventStatusParameter GetEventStatusParameter(ParameterName name)
        {
            IEventStatusParameter parameter;
            if (!_eventStatusParameters.TryGetValue(name, out parameter))
            {
                EventStatusDescriptor descriptor = _sidDocument.EventStatusDescriptors[name] as EventStatusDescriptor;
                if (descriptor == null)
                {
                    return null;
                }
                parameter = _parameterBuilder.EventStatusParameter(descriptor, _session);
                _eventStatusParameters.Add(name, parameter);
            }
            return parameter;
        }

        public ILogicManagerParameter GetLogicManagerParameter(ParameterName name)
        {
            ILogicManagerParameter parameter;
            if (!_logicManagerParameters.TryGetValue(name, out parameter))
            {
                LogicManagerDescriptor descriptor = _sidDocument.LogicManagerDescriptors[name] as LogicManagerDescriptor;
                if (descriptor == null)
                {
                    return null;
                }
                parameter = _parameterBuilder.LogicManagerParameter(descriptor, _session, this);
                Keep(_logicManagerParameters, name, parameter);
            }
            return parameter;
        }

        public StructureParameter GetStructureParameter(ParameterName name)
        {
            StructureParameter parameter;
            if (!_structureParameters.TryGetValue(name, out parameter))
            {
                StructureParameterDescriptor descriptor;
                if (!_sidDocument.StructureParameterDescriptors.TryGetValue(name, out descriptor))
                {
                    return null;
                }
                parameter = _parameterBuilder.StructureParameter(descriptor, _session, this);
                Keep(_structureParameters, name, parameter);
            }
            return parameter;
        }

        public string[] SearchValue(string searchExpression, RegexOptions options, ParameterName parameterName)
        {
            IParameter parameter = (IParameter)Parameter(parameterName) ?? (IParameter)GetArrayParameter(parameterName) ??
                                   (IParameter)GetTableParameter(parameterName) ?? (IParameter)GetLogicManagerParameter(parameterName) ??
                                   GetStructureParameter(parameterName);
            return parameter == null ? new string[0] : parameter.GetMatchingValues(new Regex(searchExpression, options));
        }

        private IBasicParameter CreateParameter(ParameterDescriptor descriptor)
        {
            IBasicParameter parameter;
            StructureFieldParameterDescriptor field = descriptor as StructureFieldParameterDescriptor;
            if (field != null)
            {
                parameter = new StructureFieldParameter(field, GetStructureParameter(field.BaseParameterName), this);
            }
            else if (descriptor.ComputedBaseParameterName != null)
            {
                parameter = new ComputedParameter(descriptor, this);
            }
            else
            {
                parameter = _parameterBuilder.Parameter(descriptor, _session, this);
            }
            Keep(_parameters, descriptor.Name, parameter);
            return parameter;
        }

        private IArrayParameter ArrayParameter(ParameterDescriptor descriptor)
        {
            IArrayParameter arrayParameter;
            if (!_arrayParameters.TryGetValue(descriptor.Name, out arrayParameter))
            {
                arrayParameter = _parameterBuilder.ArrayParameter(descriptor, _session, this);
                Keep(_arrayParameters, descriptor.Name, arrayParameter);
            }
            return arrayParameter;
        }

        private void Keep<T>(Dictionary<ParameterName, T> parameters, ParameterName name, T parameter) where T : IParameter
        {
            parameters[name] = parameter;
            _changeStatus.ListenForChanges(parameter);
        }

        private IEnumerable<IUpdateValue> SessionParameters()
        {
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
            if (!SupportsSaveValues)
            {
                saveFailed("The device cannot save its values.");
                return;
            }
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
            if (!SupportsLockIO)
            {
                lockIODisabled?.Invoke("The device cannot lock its inputs and outputs.");
                return;
            }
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
            List<IParameter> changedParameters = _parameters.Values.Cast<IParameter>().Concat(_arrayParameters.Values)
                .Concat(_logicManagerParameters.Values).Concat(_structureParameters.Values)
                .Where(parameter => parameter.HasChanges).ToList();
            return new ParameterWriter(changedParameters, targetParameterDocument, writeFinished, writeFailed);
        }

        private IDeviceSettings CreateDeviceSettings(bool includeDerived)
        {
            if (_createDeviceSettings == null)
            {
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
            foreach (ParameterDescriptor descriptor in _sidDocument.ParameterDescriptors.Values.OfType<ParameterDescriptor>())
            {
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
                logicManagers.Add(descriptor.Name, GetLogicManagerParameter(descriptor.Name));
            }
            var structures = new Dictionary<ParameterName, object>();
            foreach (StructureParameterDescriptor descriptor in _sidDocument.StructureParameterDescriptors.Values)
            {
                if (!descriptor.IsReadOnly)
                {
                    structures.Add(descriptor.Name, GetStructureParameter(descriptor.Name));
                }
            }
            return _createDeviceSettings(this, parameters, arrays, lookupTables, logicManagers, structures, _sidDocument, _session);
        }

        #endregion

        public void Dispose()
        {
            CancelSave();
            if (_ioLock != null)
            {
                _ioLock.Dispose();
                _ioLock = null;
            }
            _changeStatus.StatusChanged -= ChangeStatusChanged;
            _parameterWriteScheduler.Clear();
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
            Changed?.Invoke(this);
        }
    }
}
