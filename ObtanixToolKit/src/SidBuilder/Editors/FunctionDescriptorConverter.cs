using System;
using System.ComponentModel;
using System.Globalization;
using IFunctionDescriptor = Obtanix.ToolKit.SidBuilder.Specification.Descriptors.IFunctionDescriptor;

namespace Obtanix.ToolKit.SidBuilder.Editors
{
    /// <summary>
    /// Shows a function in the property grid by its name, with its own properties below it.
    /// </summary>
    public class FunctionDescriptorConverter : ExpandableObjectConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            var function = value as IFunctionDescriptor;
            if (destinationType == typeof(string) && function != null)
            {
                return function.Name == null ? string.Empty : function.Name.DisplayName;
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
