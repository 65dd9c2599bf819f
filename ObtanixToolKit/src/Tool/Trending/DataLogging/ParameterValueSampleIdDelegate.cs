using Obtanix.DataAccess;

namespace Obtanix.ToolKit.Tool.Trending.DataLogging
{
    /// <summary>
    /// ParameterValueSample delegate, includes paramId.
    /// </summary>
    /// <param name="paramId"></param>
    /// <param name="parameterValueSample"></param>
    public delegate void ParameterValueSampleIdDelegate(
        int paramId,
        ParameterValueSample parameterValueSample
        );
}
