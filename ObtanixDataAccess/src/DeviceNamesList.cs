using System;
using System.Collections.Generic;
using Obtanix.Sid;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// The unique device names of a tool. The views of the tool listen to it: AddDevice and
    /// RemoveDevice tell them that a device was added or removed. The List methods change the
    /// list quietly, as when names are joined after loading. Saved in tool files.
    /// </summary>
    [Serializable]
    public class DeviceNamesList : List<DeviceName>
    {
        public delegate void DeviceNameAddedDelegate(DeviceName deviceName, ISidDocument sidDocument);

        [field: NonSerialized]
        public event DeviceNameAddedDelegate DeviceNameAdded;

        [field: NonSerialized]
        public event Action<DeviceName> DeviceNameRemoved;

        /// <summary>
        /// The name matching the text, or null.
        /// </summary>
        public DeviceName GetName(string name)
        {
            return Find(deviceName => deviceName.Matches(name));
        }

        public void AddDevice(DeviceName deviceName, ISidDocument sidDocument)
        {
            Add(deviceName);
            DeviceNameAdded?.Invoke(deviceName, sidDocument);
        }

        public void RemoveDevice(DeviceName deviceName)
        {
            if (Remove(deviceName))
            {
                DeviceNameRemoved?.Invoke(deviceName);
            }
        }
    }
}
