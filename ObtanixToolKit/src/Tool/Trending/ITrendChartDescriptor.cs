/*
 * Internal descriptor contract that holds Plots and accepts a DataLogProvider through a setter
 * method.
 */
using Obtanix.ToolKit.Tool.Trending.DataLogging;

namespace Obtanix.ToolKit.Tool.Trending
{
    internal interface ITrendChartDescriptor
    {
        PlotCollection Plots { get; set; }
        void SetDataLogProvider(DataLogProvider dataLogProvider);
    }
}
