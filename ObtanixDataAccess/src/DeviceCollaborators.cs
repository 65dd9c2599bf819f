/*
 * Declares a parameterless save-completion callback type and a set of callbacks that each receive
 * the affected Device.
 */
using System;

namespace Obtanix.DataAccess
{
    public delegate void SaveFinishedDelegate();

    public class DeviceCollaborators
    {
        /// <summary>
        /// Unassigned delegate fields are null, so invoking one without a null check throws.
        /// </summary>
        public Action<Device> SecurityLevelChanged;
        public Action<Device> SecurityLogInFailed;
        public Action<Device> SecurityReLoginSucceeded;
        /// <summary>
        /// Also passes a bool with the device.
        /// </summary>
        public Action<Device, bool> SecurityInitialized;
        public Action<Device> Disposed;
    }
}
