using System;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// A parameter of a device in a tool: the device's name and the parameter's name in its SID.
    /// Saved in tool files.
    /// </summary>
    [Serializable]
    public class ToolParameterName
    {
        public ToolParameterName(DeviceName deviceName, ParameterName parameterName)
        {
            DeviceName = deviceName;
            ParameterName = parameterName;
        }

        public ToolParameterName(ToolParameterName other)
            : this(other.DeviceName, other.ParameterName)
        {
        }

        /// <summary>
        /// A parameter of no device yet, named by its escaped SID name.
        /// </summary>
        public ToolParameterName(string escapedParameterName)
            : this(null, new ParameterName(escapedParameterName))
        {
        }

        public DeviceName DeviceName { get; set; }

        public ParameterName ParameterName { get; set; }

        public override bool Equals(object obj)
        {
            ToolParameterName other = obj as ToolParameterName;
            return other != null && Equals(DeviceName, other.DeviceName) && Equals(ParameterName, other.ParameterName);
        }

        public override int GetHashCode() => ParameterName?.GetHashCode() ?? 0;

        /// <summary>
        /// The parameter's full display name.
        /// </summary>
        public override string ToString() => ParameterName?.ToString() ?? string.Empty;
    }
}
