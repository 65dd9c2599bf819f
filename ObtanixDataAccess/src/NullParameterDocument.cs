/*
 * Everything a caller asks of this document comes back as null, false, an empty array or an empty
 * string, and nothing is ever stored or created. Save and LockIO report through their failure
 * callback at once, before they return. The only state is Session and
 * ToolDeviceToSidSpecificationsMap, which keep whatever a caller assigns.
 */
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// The document of no device, for searches and views without a connected device: it holds no
    /// parameters (every lookup finds none, a search of values finds nothing) and can't save or
    /// lock anything.
    /// </summary>
    public sealed class NullParameterDocument : ISearchableParameterDocument
    {
        /// <summary>
        /// The accessors drop every handler, so no subscriber is kept and the event can never fire;
        /// removing a handler that was never added does nothing.
        /// </summary>
        public event ChangeStatusEventHandler Changed
        {
            add { }
            remove { }
        }

        /// <summary>
        /// An empty array rather than null, so callers can enumerate the result as they would any
        /// search; the expression is never compiled, so a malformed pattern raises no error here.
        /// </summary>
        public string[] SearchValue(string searchExpression, RegexOptions options, ParameterName parameterName) => new string[0];
        public IBasicParameter Parameter(ParameterName paramName) => null;
        public IBasicParameter Parameter(ParameterDescriptor pd) => null;
        public IBasicParameter FunctionParameter(ParameterName functionName, ParameterName paramName) => null;
        public IBasicParameter FunctionParameter(IFunctionDescriptor functionDescriptor, ParameterName paramName) => null;
        public BitFieldParameter GetBitFieldParameter(ParameterDescriptor bitDescriptor, ParameterDescriptor bitVectorDescriptor) => null;
        public IFunctionDescriptor FunctionDescriptor(ParameterName functionName) => null;
        public LookupTableParameter GetTableParameter(ParameterName tableName) => null;
        public IArrayParameter GetArrayParameter(ParameterName arrayName) => null;
        public IEventStatusParameter GetEventStatusParameter(ParameterName name) => null;
        public ILogicManagerParameter GetLogicManagerParameter(ParameterName name) => null;
        public StructureParameter GetStructureParameter(ParameterName name) => null;
        public bool HasChanged => false;
        public ISidDocument SidDocument => null;
        /// <summary>
        /// Both are plain auto-properties: they return what was last set, and nothing in this class
        /// reads them.
        /// </summary>
        public ISession Session { get; set; }
        public ToolDeviceToSidSpecificationsMap ToolDeviceToSidSpecificationsMap { get; set; }
        public DesignedDeviceApplication DesignedDeviceApplication => null;
        public bool IsAssociatedWithDevice(DeviceName deviceName) => false;
        public ParameterWriteScheduler ParameterWriteScheduler => null;
        public bool SupportsLockIO => false;
        public bool SupportsSaveValues => false;
        /// <summary>
        /// False for every session, null included.
        /// </summary>
        public bool IsCompatibleWithSession(ISession session) => false;
        public string LockIOConfirmationMessage => string.Empty;
        public IDeviceSettings GetSettingsForRead() => null;
        public IDeviceSettings GetSettingsForWrite() => null;
        /// <summary>
        /// No writer is made, and neither writeFinished nor writeFailed is called.
        /// </summary>
        public ParameterWriter GetParameterWriter(IParameterDocument targetParameterDocument, Action writeFinished, Action<string> writeFailed) => null;

        public void Save(Action saveFinished, Action<string> saveFailed, ISynchronizeInvoke synchronizeObject)
        {
            // Only saveFailed is used, and it runs synchronously; saveFinished and
            // synchronizeObject are ignored, and a null saveFailed throws NullReferenceException.
            saveFailed("There is no device to save values.");
        }

        public void CancelSave()
        {
        }

        public void LockIO(Action lockIOCompleted, Action<string> lockIOFailed, Action<string, string, Action> promptToEnableLockIO,
                           Action<string, Action> confirmLockIO, Action<string> lockIODisabled)
        {
            // The failure goes to lockIOFailed, not to lockIODisabled, and no prompt or
            // confirmation callback is called.
            lockIOFailed("There is no device to lock.");
        }

        /// <summary>
        /// Nothing is held, so Dispose can be called any number of times.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
