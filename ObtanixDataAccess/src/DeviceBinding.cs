namespace Obtanix.DataAccess
{
    /// <summary>
    /// A connected device (its session) bound to a device of the tool. The tool device may be null
    /// when no tool is involved, as when firmware is loaded.
    /// </summary>
    public class DeviceBinding
    {
        public DeviceBinding(ISession session, DesignedDeviceApplication designedDevice)
        {
            Session = session;
            DesignedDevice = designedDevice;
        }

        public ISession Session { get; private set; }

        public DesignedDeviceApplication DesignedDevice { get; private set; }
    }
}
