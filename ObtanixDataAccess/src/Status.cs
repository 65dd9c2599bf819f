/*
 * Fixed status values, each carrying its display text; because the constructor is private, the
 * seven static fields are the only instances, so statuses compare by reference.
 */
namespace Obtanix.DataAccess
{
    /// <summary>
    /// The state of a session's link to its device, as shown to the user (ISession.Status).
    /// </summary>
    public sealed class Status
    {
        public static readonly Status DetectingDevice = new Status("Detecting device");
        public static readonly Status Connected = new Status("Connected");
        public static readonly Status Aborted = new Status("Aborted");
        public static readonly Status SettingsWrongId = new Status("Settings do not match the device");
        public static readonly Status SidWrongId = new Status("SID does not match the device");
        public static readonly Status SynchronizationFailed = new Status("Synchronization failed");
        public static readonly Status DeviceNotFound = new Status("Device not found");

        private readonly string _text;

        private Status(string text)
        {
            _text = text;
        }

        /// <summary>
        /// Returns the text given at construction, so a status can be shown as it is.
        /// </summary>
        public override string ToString() => _text;
    }
}
