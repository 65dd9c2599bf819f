/*
 * Common shape of a reported value difference: a name, two display values and culture-aware HTML
 * export.
 */
using System.Globalization;
using Obtanix.DataExporter;

namespace Obtanix.Settings
{
    public interface IValueDifference
    {
        string Name { get; }
        string Value1 { get; }
        string Value2 { get; }
        void Export(HtmlSettingsFileDifferenceFormatter formatter, CultureInfo cultureInfo);
    }
}
