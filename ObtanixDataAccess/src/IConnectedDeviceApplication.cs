/*
 * Answers whether a named parameter exists and returns it as an IBasicParameter.
 */
using Obtanix.Sid.Descriptors;


namespace Obtanix.DataAccess
{
    public interface IConnectedDeviceApplication
    {
        bool ContainsParameter(ParameterName parameterName);
        IBasicParameter Parameter(ParameterName parameterName);
    }
}
