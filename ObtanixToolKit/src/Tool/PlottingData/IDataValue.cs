/*
 * A nullable double Value with a ParameterStatus, a separate change event for each, and Clone.
 */
using System;
using Obtanix.DataAccess;

namespace Obtanix.ToolKit.Tool.PlottingData
{
    public interface IDataValue
    {
        event Action ValueChanged;
        event Action StatusChanged;

        double? Value { get; }
        ParameterStatus Status { get; }

        IDataValue Clone();
    }
}
