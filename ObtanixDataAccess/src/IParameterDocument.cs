using System;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;


namespace Obtanix.DataAccess
{
    /// <summary>
    /// All parameters for one session, with their change tracking, saving and writing.
    /// </summary>
    public interface IParameterDocument : IDisposable
    {
        IBasicParameter Parameter(ParameterName paramName);
        IBasicParameter Parameter(ParameterDescriptor pd);
        IBasicParameter FunctionParameter(ParameterName functionName, ParameterName paramName);
        IBasicParameter FunctionParameter(IFunctionDescriptor functionDescriptor, ParameterName paramName);
        /// <summary>
        /// Takes the bit descriptor together with its containing bit-vector descriptor, since a bit
        /// is stored inside a vector.
        /// </summary>
        BitFieldParameter GetBitFieldParameter(ParameterDescriptor bitDescriptor, ParameterDescriptor  bitVectorDescriptor);
        IFunctionDescriptor FunctionDescriptor(ParameterName functionName);
        LookupTableParameter GetTableParameter(ParameterName tableName);
        IArrayParameter GetArrayParameter(ParameterName arrayName);
        /// <summary>
        /// Reports whether any parameter in the document has changed.
        /// </summary>
        bool HasChanged { get; }
        /// <summary>
        /// Saves the device's values to its non-volatile memory. The callbacks run through
        /// synchronizeObject so UI callbacks arrive on the expected thread.
        /// </summary>
        void Save(Action saveFinished, Action<string> saveFailed, System.ComponentModel.ISynchronizeInvoke synchronizeObject);
        /// <summary>
        /// Stops a save started by Save.
        /// </summary>
        void CancelSave();
        ISidDocument SidDocument { get; }
        ISession Session { get; set; }
        IEventStatusParameter GetEventStatusParameter(ParameterName name);
        ILogicManagerParameter GetLogicManagerParameter(ParameterName name);
        StructureParameter GetStructureParameter(ParameterName name);
        event ChangeStatusEventHandler Changed;
        /// <summary>
        /// Use the read settings to read from the device and the write settings to write to it.
        /// </summary>
        IDeviceSettings GetSettingsForRead();
        IDeviceSettings GetSettingsForWrite();
        ToolDeviceToSidSpecificationsMap ToolDeviceToSidSpecificationsMap { get; set; }
        /// <summary>
        /// The device of the tool this document serves; null when no tool is involved.
        /// </summary>
        DesignedDeviceApplication DesignedDeviceApplication { get; }
        bool IsAssociatedWithDevice(DeviceName deviceName);
        /// <summary>
        /// Copies this document's values to the target document. writeFailed receives an error
        /// message.
        /// </summary>
        ParameterWriter GetParameterWriter(IParameterDocument targetParameterDocument, Action writeFinished, Action<string> writeFailed);
        ParameterWriteScheduler ParameterWriteScheduler { get; }
        /// <summary>
        /// Check SupportsLockIO before calling LockIO, and SupportsSaveValues before Save.
        /// </summary>
        bool SupportsLockIO { get; }
        bool SupportsSaveValues { get; }
        bool IsCompatibleWithSession(ISession session);
        /// <summary>
        /// The callbacks let the caller prompt and confirm before the lock.
        /// </summary>
        void LockIO(Action lockIOCompleted, Action<string> lockIOFailed,
                    Action<string, string, Action> promptToEnableLockIO, Action<string, Action> confirmLockIO,
                    Action<string> lockIODisabled);
        string LockIOConfirmationMessage { get; }

    }
}
