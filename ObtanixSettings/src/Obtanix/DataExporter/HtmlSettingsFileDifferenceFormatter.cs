/*
 * Each render method takes the other file's parameter and the reference file's parameter, pairs
 * their formatted values with the reference first, and passes the pairs to the shared formatter.
 * The names, units and descriptor texts written into the report come from the other file's
 * parameter. The wrapper owns the output stream, so Close must be called once rendering is done.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Formatters;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataExporter
{
    /// <summary>
    /// Writes the HTML report of the differences between two settings files into a file, through
    /// a SettingsFileDifferenceFormatter: the reference file's values go in the first value
    /// column, the other file's in the second. Close ends the report and the file.
    /// </summary>
    public class HtmlSettingsFileDifferenceFormatter
    {
        private readonly Stream _stream;
        private readonly SettingsFileDifferenceFormatter _formatter;

        public HtmlSettingsFileDifferenceFormatter(string fileName, string numberFormat, int valueDifferencesCount, string referenceFileName, string otherFileName,
                                                   int nameDifferencesCount)
        {
            // FileMode.Create overwrites any existing file of that name.
            _stream = new FileStream(fileName, FileMode.Create);
            _formatter = new SettingsFileDifferenceFormatter(_stream, numberFormat, valueDifferencesCount, referenceFileName, otherFileName, nameDifferencesCount);
        }

        public string NumberFormat => _formatter.NumberFormat;

        /// <summary>
        /// The other file's value comes first, then the reference file's.
        /// </summary>
        public void RenderBasicParameterValueDifference(string name, string otherValue, string referenceValue)
        {
            _formatter.RenderBasicParameterValueDifference(name, otherValue, referenceValue);
        }

        public void RenderArrayParameterValueDifference(ArrayParameter other, ArrayParameter reference, CultureInfo cultureInfo)
        {
            // Values takes the reference first, so the pair order differs from the order of this
            // method's parameters.
            _formatter.RenderArrayParameterValueDifference(other.Name, Values(reference, other, cultureInfo), other.Units);
        }

        public void Render2DLookupTableParameterValueDifference(LookupTableParameter other, LookupTableParameter reference, CultureInfo cultureInfo)
        {
            // A two-dimensional table has only one index array, and both files' tables are taken
            // to have the same shape.
            IArrayParameter index = other.IndexArrays[0];
            IArrayParameter output = other.OutputArray;
            _formatter.Render2DLookupTableParameterValueDifference(other.Name, index.Name, Values(reference.IndexArrays[0], index, cultureInfo), index.Units,
                                                                   output.Name, Values(reference.OutputArray, output, cultureInfo), output.Units);
        }

        /// <summary>
        /// The first index array runs across, the second down.
        /// </summary>
        public void Render3DLookupTableParameterValueDifference(LookupTableParameter other, LookupTableParameter reference, CultureInfo cultureInfo)
        {
            IArrayParameter horizontal = other.IndexArrays[0];
            IArrayParameter vertical = other.IndexArrays[1];
            IArrayParameter output = other.OutputArray;
            // The formatter takes the vertical index before the horizontal one. For example, the
            // reference's IndexArrays[1] is paired with the other file's vertical array, and
            // IndexArrays[0] with the horizontal one.
            _formatter.Render3DLookupTableParameterValueDifference(other.Name, vertical.Name, horizontal.Name, output.Name,
                                                                   Values(reference.IndexArrays[1], vertical, cultureInfo), vertical.Units,
                                                                   Values(reference.IndexArrays[0], horizontal, cultureInfo), horizontal.Units,
                                                                   Values(reference.OutputArray, output, cultureInfo), output.Units);
        }

        public void RenderLogicManagerParameterValueDifference(LogicManagerParameter other, LogicManagerParameter reference, CultureInfo cultureInfo)
        {
            // Both values are cast, so each parameter's Value has to be a LogicManagerValue.
            var otherValue = (LogicManagerValue)other.Value;
            var referenceValue = (LogicManagerValue)reference.Value;
            // In every pair the reference text comes first. The delay units come from the other
            // file's descriptor only.
            _formatter.RenderLogicManagerParameterValueDifference(other.Name,
                new CompositeValueFormatter(referenceValue.ToString(), otherValue.ToString()),
                new CompositeValueFormatter(reference.Descriptor.DelayOnText, other.Descriptor.DelayOnText),
                new CompositeValueFormatter(referenceValue.DelayOnAsString(NumberFormat, cultureInfo), otherValue.DelayOnAsString(NumberFormat, cultureInfo)),
                new CompositeValueFormatter(reference.Descriptor.DelayOffText, other.Descriptor.DelayOffText),
                new CompositeValueFormatter(referenceValue.DelayOffAsString(NumberFormat, cultureInfo), otherValue.DelayOffAsString(NumberFormat, cultureInfo)),
                other.Descriptor.DelayUnits);
        }

        public void RenderCompositeDataTypeDifference(IParameter other, IParameter reference, CultureInfo cultureInfo)
        {
            _formatter.RenderCompositeDataTypeDifference(other, reference, cultureInfo);
        }

        public void RenderNameDifference(ParameterName name, string missingFileName)
        {
            _formatter.RenderNameDifference(name, missingFileName);
        }

        public void Close()
        {
            // The formatter is closed before the stream, so the end of the report is written while
            // the stream is still open.
            _formatter.Close();
            _stream.Close();
        }

        private IList<CompositeValueFormatter> Values(IArrayParameter reference, IArrayParameter other, CultureInfo cultureInfo)
        {
            // Both arrays are formatted with the same number format and culture, so equal values
            // give equal text in the report.
            return CompositeValueFormatter.Convert(reference.FormattedValues(NumberFormat, cultureInfo), other.FormattedValues(NumberFormat, cultureInfo));
        }
    }
}
