using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// A device of a tool and the SID specifications a connected device may run to stand for it.
    /// Without explicit specifications the tool device's own one is required; a map of no tool
    /// device (firmware loading) requires none.
    /// </summary>
    public class ToolDeviceToSidSpecificationsMap
    {
        private readonly List<string> _sidSpecifications = new List<string>();

        public ToolDeviceToSidSpecificationsMap(DesignedDeviceApplication toolDevice, params string[] sidSpecifications)
        {
            ToolDevice = toolDevice;
            _sidSpecifications.AddRange(sidSpecifications);
            if (_sidSpecifications.Count == 0 && toolDevice?.Specification != null)
            {
                _sidSpecifications.Add(toolDevice.Specification);
            }
        }

        public DesignedDeviceApplication ToolDevice { get; private set; }

        public DeviceName DeviceName => ToolDevice?.Name;

        public ReadOnlyCollection<string> SidSpecifications => _sidSpecifications.AsReadOnly();

        public bool IsFor(DeviceName deviceName)
        {
            return ToolDevice != null && ToolDevice.Name.Matches(deviceName);
        }

        public bool Accepts(string sidSpecification)
        {
            return _sidSpecifications.Count == 0 || _sidSpecifications.Contains(sidSpecification);
        }
    }

    /// <summary>
    /// The maps of all devices of a tool, one per device name.
    /// </summary>
    public class ToolDeviceToSidSpecificationsMaps : List<ToolDeviceToSidSpecificationsMap>
    {
        /// <summary>
        /// The map of the named device, or null.
        /// </summary>
        public ToolDeviceToSidSpecificationsMap GetMap(DeviceName deviceName)
        {
            return Find(map => map.IsFor(deviceName));
        }
    }
}
