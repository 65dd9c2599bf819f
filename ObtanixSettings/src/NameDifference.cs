/*
 * Records a setting found on only one side of a comparison, keeping its descriptor, a display
 * value and the name of the other file. One constructor reads the value from a live parameter, and
 * the other reads it from a descriptor plus a supplied value. Both constructors replace composite
 * values with placeholder labels and hidden values with "?". Export writes only the masked name
 * and the other file's name to the HTML formatter.
 */
using System;
using Obtanix.DataAccess;
using Obtanix.DataExporter;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Settings
{
    public class NameDifference
    {
        private readonly string _otherFileName;
        private const string HiddenParamString = "<Hidden Parameter>";
        private TextValue LogicManagerValue { get; } = new TextValue("<LogicsManager>");
        private TextValue ArrayString { get; } = new TextValue("<Array>");
        private TextValue LookupTableString { get; } = new TextValue("<Table>");
        private TextValue HiddenParamValue { get; } = new TextValue("?");


        public NameDifference(IParameter parameter, string otherFileName)
        {
            _otherFileName = otherFileName;
            if (parameter is IBasicParameter)
            {
                var basicParameter = (IBasicParameter)parameter;
                Descriptor = basicParameter.Descriptor;
                // A basic parameter with no value yields a null Value, not an empty text.
                Value = basicParameter.IsHidden ? HiddenParamValue : (basicParameter.IsValued ? basicParameter.TextValue : null);
            }
            else if (parameter is ArrayParameter)
            {
                var arrayParam = (ArrayParameter)parameter;
                Descriptor = arrayParam.Descriptor;
                Value = arrayParam.IsHidden ? HiddenParamValue : ArrayString;
            }
            else if (parameter is LookupTableParameter)
            {
                var lookupParam = (LookupTableParameter)parameter;
                Descriptor = lookupParam.Descriptor;
                Value = lookupParam.IsHidden ? HiddenParamValue : LookupTableString;
            }
            else if (parameter is ILogicManagerParameter)
            {
                var logicManager = (ILogicManagerParameter)parameter;
                Descriptor = logicManager.Descriptor;
                Value = logicManager.IsHidden ? HiddenParamValue : LogicManagerValue;
            }
            else
            {
                throw new Exception("Parameter type not supported: " + parameter.GetType());
            }
        }

        public NameDifference(IParameterDescriptor parameterDescriptor, TextValue value, string otherFileName)
        {
            Descriptor = parameterDescriptor;
            _otherFileName = otherFileName;
            // Hidden is checked before the descriptor type, so a hidden descriptor of any type
            // gets "?", even a type that would otherwise throw.
            if (parameterDescriptor.IsHidden)
            {
                Value = HiddenParamValue;
            }
            else if (parameterDescriptor is ParameterDescriptor)
            {
                var descriptor = parameterDescriptor as ParameterDescriptor;
                // Array-typed plain descriptors ignore the supplied value and show "<Array>";
                // other plain descriptors keep the value as given.
                if (descriptor.DataTypeDescriptor is ArrayDescriptor)
                {
                    Value = ArrayString;
                }
                else
                {
                    Value = value;
                }
            }
            else if (parameterDescriptor is LookupTableDescriptor)
            {
                Value = LookupTableString;
            }
            else if (parameterDescriptor is LogicManagerDescriptor)
            {
                Value = LogicManagerValue;
            }
            else if (parameterDescriptor is StructureParameterDescriptor)
            {
                // Structures have no display value, so Value is null here.
                Value = null;
            }
            else
            {
                throw new Exception("Parameter type not supported: " + parameterDescriptor.GetType());
            }
        }

        public IParameterDescriptor Descriptor { get; }

        public ParameterName Name
        {
            // A new ParameterName is built on each read for hidden descriptors.
            get { return Descriptor.IsHidden ? new ParameterName(HiddenParamString) : Descriptor.Name; }
        }

        public TextValue Value { get; }

        public bool IsHidden
        {
            get { return Descriptor.IsHidden; }
        }

        public void Export(HtmlSettingsFileDifferenceFormatter formatter)
        {
            formatter.RenderNameDifference(Name, _otherFileName);
        }
    }
}
