/*
 * Internal trend chart contract with a settable time span, data log file name, sample rate, Plots
 * and PlottingStyle. It also has a TrendingEnabledChanged event that carries a bool, an Invalidate
 * call, and Add, which takes a parameter name, descriptor and enumeration.
 */
using System;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool.Trending.DataLogging;

namespace Obtanix.ToolKit.Tool.Trending
{
    internal interface ITrendChart
    {
        TimeSpan TimeSpan { get; set; }
        string DataLogFileName { get; set; }

        int SampleRate { get; set; }
        PlotCollection Plots { get; set; }
        PlottingStyle PlottingStyle { get; set; }

        event Action<bool> TrendingEnabledChanged;

        void Invalidate();

        void Add(
            ToolParameterName toolParameterName,
            ParameterDescriptor descriptor,
            LocalizedEnumeration enumeration);
    }
}
