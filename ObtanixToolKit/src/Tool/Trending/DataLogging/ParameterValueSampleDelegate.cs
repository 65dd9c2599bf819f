using Obtanix.DataAccess;

namespace Obtanix.ToolKit.Tool.Trending.DataLogging
{
    /// <summary>
    /// ParameterValueSample delegate, includes ToolParameterName.
    /// </summary>
    /// <param name="name"></param>
    /// <param name="parameterValueSample"></param>
    public delegate void ParameterValueSampleDelegate(
        ToolParameterName name,
        ParameterValueSample parameterValueSample
        );
}
