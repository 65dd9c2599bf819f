/*
 * Exports from an IParameterDocument under a hierarchical ParameterName through an
 * IExportFormatter, with a given CultureInfo.
 */
using System.Globalization;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Tool
{
    public interface IExportable
    {
        void Export(
            IParameterDocument paramDoc,
            ParameterName hierarchicalName,
            IExportFormatter formatter,
            CultureInfo cultureInfo);
    }
}
