using System.Xml;
using System.Diagnostics;

namespace Obtanix.Sid
{
    public static class AccessTypeFunctions
    {
        /// <summary>
        /// Parses case-sensitively against the enum member names; an unknown value is traced and
        /// falls back to ReadOnly rather than failing the load.
        /// </summary>
        public static AccessType Parse(XmlNode accessAttribute, string context)
        {
            try
            {
                return (AccessType)System.Enum.Parse(typeof(AccessType), accessAttribute.Value);
            }
	        catch (System.ArgumentException)
	        {
                Trace.WriteLine(string.Format("Unsupported Access type ({0}) in {1} in SID file.", accessAttribute.Value, context), "SID Parser");
                return AccessType.ReadOnly;
	        }
        }

        /// <summary>
        /// Maps a visible access type to its hidden counterpart; types without one, including ones
        /// already hidden, come back unchanged.
        /// </summary>
        public static AccessType Hidden(AccessType inputAccess)
        {
            switch (inputAccess)
            {
                case AccessType.ReadOnly:
                    return AccessType.HiddenRead;
                case AccessType.ReadWrite:
                    return AccessType.HiddenWrite;
                case AccessType.DeviceOnlyWrite:
                    return AccessType.DeviceOnlyHiddenWrite;
                default:
                    return inputAccess;
            }
        }

        /// <summary>
        /// The same rules as ParameterDescriptor's, for the other kinds of SID items.
        /// </summary>
        public static bool IsHidden(AccessType access)
        {
            return access == AccessType.HiddenRead || access == AccessType.HiddenWrite || access == AccessType.DeviceOnlyHiddenWrite;
        }

        public static bool IsReadOnly(AccessType access)
        {
            return access == AccessType.None || access == AccessType.HiddenRead;
        }

        public static bool IsSetting(AccessType access)
        {
            return access == AccessType.ReadWrite || access == AccessType.HiddenWrite;
        }

        /// <summary>
        /// The access a SID gives a variable of a device application: one the device lets be
        /// written (VariableReadWrite, which its Servlink handle is built from) is ReadWrite, a
        /// setting; any other access comes back unchanged.
        /// </summary>
        public static AccessType ForSid(AccessType applicationAccess)
        {
            return applicationAccess == AccessType.VariableReadWrite ? AccessType.ReadWrite : applicationAccess;
        }
    }
}
