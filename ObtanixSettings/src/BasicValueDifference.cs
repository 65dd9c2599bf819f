/*
 * Pairs a differing basic parameter from the target file with the one from the original file.
 * Name, Value1 and Value2 give display strings, and Export sends HTML output to the formatter.
 * Hidden parameters are masked: the name follows only the target's hidden flag, while each value
 * follows its own parameter's flag, so a hidden original still shows "?" beside a visible target
 * value.
 */
using System.Globalization;
using Obtanix.DataAccess;
using Obtanix.DataExporter;
using Obtanix.Sid;

namespace Obtanix.Settings
{
    public class BasicValueDifference : IValueDifference
    {
        private readonly IBasicParameter _targetParameter;
        private readonly IBasicParameter _originalParameter;
        private const string HiddenParamString = "<Hidden Parameter>";
        private const string HiddenParamValue = "?";

        public BasicValueDifference(IBasicParameter targetParameter, IBasicParameter originalParameter)
        {
            _targetParameter = targetParameter;
            _originalParameter = originalParameter;
        }

        public string Name
        {
            get
            {
                return _targetParameter.IsHidden ? HiddenParamString : _targetParameter.Name.ToString();
            }
        }

        public string Value1
        {
            get
            {
                return _targetParameter.IsHidden ? HiddenParamValue : _targetParameter.TextValue.AsString();
            }
        }

        public string Value2
        {
            get
            {
                return _originalParameter.IsHidden ? HiddenParamValue : _originalParameter.TextValue.AsString();
            }
        }

        /// <summary>
        /// Value1 and Value2 use the raw text, but the exported values go through ValueAsString
        /// with the formatter's number format and the caller's culture, so the two can differ.
        /// </summary>
        public void Export(HtmlSettingsFileDifferenceFormatter formatter, CultureInfo cultureInfo)
        {
            formatter.RenderBasicParameterValueDifference(
                Name,
                _targetParameter.IsHidden ? HiddenParamValue : _targetParameter.ValueAsString(formatter.NumberFormat, cultureInfo),
                _originalParameter.IsHidden ? HiddenParamValue : _originalParameter.ValueAsString(formatter.NumberFormat, cultureInfo));
        }
    }
}
