using System;
using System.Collections.Generic;

namespace Obtanix.ToolKit.Tool.Trending.DataLogging
{
    /// <summary>
    /// The buffer of a data log that is not active: it keeps no samples. One instance serves every
    /// such log, so a log can tell it is inactive by comparing with Singleton.
    /// </summary>
    internal sealed class NullDataLogBuffer : DataLogBuffer
    {
        public static readonly NullDataLogBuffer Singleton = new NullDataLogBuffer();

        private NullDataLogBuffer()
            : base(null)
        {
        }

        protected override void SampleAdded(List<ParameterValueSample> parameterValueSamples)
        {
            parameterValueSamples.Clear();
        }

        public override void Dispose()
        {
        }
    }
}
