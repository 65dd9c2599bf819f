/*
 * Describes a differing array, lookup table or logics manager parameter. Value1 and Value2 reduce
 * each side to a short placeholder label. Export hands the full parameters to a type-specific
 * renderer when the two sides are comparable, and to a generic data type renderer otherwise.
 */
using System.Collections.Generic;
using System.Globalization;
using Obtanix.DataAccess;
using Obtanix.DataExporter;

namespace Obtanix.Settings
{
    public class CompositeValueDifference : IValueDifference
    {
        /// <summary>
        /// Lookup is by exact runtime type, so a subclass or any type not listed here makes
        /// GetValue throw KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<System.Type, string> _valueDictionary = new Dictionary<System.Type, string>
        {
            {typeof(ArrayParameter), "<Array>"},
            {typeof(LookupTableParameter), "<Table>"},
            {typeof(LogicManagerParameter), "<LogicsManager>"},
        };

        const string HiddenValue = "<Hidden Parameter>";

        public CompositeValueDifference(IParameter targetParameter, IParameter originalParameter)
        {
            TargetParameter = targetParameter;
            OriginalParameter = originalParameter;
        }

        /// <summary>
        /// Unlike the basic difference, the name is never masked here; only the values show the
        /// hidden marker.
        /// </summary>
        public string Name
        {
            get { return TargetParameter.Name.ToString(); }
        }

        public string Value1
        {
            get { return GetValue(TargetParameter); }
        }

        public string Value2
        {
            get { return GetValue(OriginalParameter); }
        }

        public void Export(HtmlSettingsFileDifferenceFormatter formatter, CultureInfo cultureInfo)
        {
            // Dispatch goes by the target's type, and the original is cast with as, which yields
            // null if it is not the same type; a comparable target of none of the three types
            // renders nothing.
            if (TargetParameter.IsComparableTo(OriginalParameter))
            {
                if (TargetParameter is ArrayParameter)
                {
                    formatter.RenderArrayParameterValueDifference(TargetParameter as ArrayParameter, OriginalParameter as ArrayParameter, cultureInfo);
                }
                else if (TargetParameter is LookupTableParameter)
                {
                    var targetParameter = TargetParameter as LookupTableParameter;
                    var originalParameter = OriginalParameter as LookupTableParameter;

                    // The table shape is read from the original: one index array means a 2D table,
                    // and any other count, e.g. 2, means a 3D one.
                    if (originalParameter.IndexArrays.Length == 1)
                    {
                        formatter.Render2DLookupTableParameterValueDifference(targetParameter, originalParameter, cultureInfo);
                    }
                    else
                    {
                        formatter.Render3DLookupTableParameterValueDifference(targetParameter, originalParameter, cultureInfo);
                    }
                }
                else if (TargetParameter is LogicManagerParameter)
                {
                    formatter.RenderLogicManagerParameterValueDifference(TargetParameter as LogicManagerParameter, OriginalParameter as LogicManagerParameter, cultureInfo);
                }
            }
            else
            {
                formatter.RenderCompositeDataTypeDifference(TargetParameter, OriginalParameter, cultureInfo);
            }
        }

        protected IParameter TargetParameter { get; }

        protected IParameter OriginalParameter { get; }

        /// <summary>
        /// Hidden parameters give "&lt;Hidden Parameter&gt;", not the "?" used by the basic
        /// difference; basic parameters give their text value via ToString.
        /// </summary>
        private string GetValue(IParameter param)
        {
            if (param.IsHidden)
            {
                return HiddenValue;
            }
            if (param is IBasicParameter)
            {
                return (param as IBasicParameter).TextValue.ToString();
            }
            return _valueDictionary[param.GetType()];
        }
    }
}
