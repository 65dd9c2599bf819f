/*
 * Members shared by single-value and array parameters: the ParameterDescriptor, write-constraint
 * text, units and the whole value as TextValue. IBasicParameter and IArrayParameter both extend
 * it.
 */
using System.Globalization;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;


namespace Obtanix.DataAccess
{
    public interface IBasicOrArrayParameter : IUpdateValue, IParameter
    {
        ParameterDescriptor Descriptor { get; }
        string WriteConstraintString { get; }
        string GetWriteConstraintString(string numberFormat, CultureInfo cultureInfo);
        string Units { get; set;  }
        TextValue TextValue { get; }
        bool IsValidPartialValue(TextValue inputValue);
    }
}
