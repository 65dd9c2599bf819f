/*
 * Pairs a device identifier with a SID specification as a value key, so a credentials dictionary
 * finds an entry from a newly built key whose two strings match exactly.
 */
using System;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// Keys security credentials: a device together with the SID specification it runs.
    /// </summary>
    [Serializable]
    public class DeviceIdAndSidSpecification
    {
        public DeviceIdAndSidSpecification(string deviceId, string sidSpecification)
        {
            DeviceId = deviceId;
            SidSpecification = sidSpecification;
        }

        public string DeviceId { get; private set; }

        public string SidSpecification { get; private set; }

        public override bool Equals(object obj)
        {
            DeviceIdAndSidSpecification other = obj as DeviceIdAndSidSpecification;
            return other != null && DeviceId == other.DeviceId && SidSpecification == other.SidSpecification;
        }

        /// <summary>
        /// A null part hashes like an empty string, so keys with null parts still hash; keys that
        /// Equals accepts hash alike.
        /// </summary>
        public override int GetHashCode() => (DeviceId ?? string.Empty).GetHashCode() ^ (SidSpecification ?? string.Empty).GetHashCode();

        public override string ToString() => DeviceId + " (" + SidSpecification + ")";
    }
}
