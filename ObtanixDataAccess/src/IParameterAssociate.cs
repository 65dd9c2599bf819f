/*
 * Device associate that also names one parameter through a settable ParameterName.
 */
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    public interface IParameterAssociate : IDeviceAssociate
    {
        ParameterName ParameterName { get; set; }
    }
}
