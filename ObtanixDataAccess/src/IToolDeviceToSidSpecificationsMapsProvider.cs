namespace Obtanix.DataAccess
{
    /// <summary>
    /// Looks up which SID specifications a tool device requires, by device name.
    /// </summary>
    public interface IToolDeviceToSidSpecificationsMapsProvider
	{
        /// <summary>Tool-device-required SID specifications, keyed by device name.
        /// First read from a ShowPC DAT (TDDToToolToSidSpecificationsMapItem element), then layered with a DataAccess TXT file (tool-device-to-SID-specifications-maps.txt in the .NET programs folder).</summary>
        ToolDeviceToSidSpecificationsMaps ToolDeviceToSidSpecificationsMaps { get; }

        /// <summary>
        /// Returns the map for a single device from the layered collection above.
        /// </summary>
        ToolDeviceToSidSpecificationsMap GetToolDeviceToSidSpecificationsMap( DeviceName deviceName );
	}
}
