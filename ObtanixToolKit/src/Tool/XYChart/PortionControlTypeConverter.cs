/*
 * Type converter that only changes how a double property carrying a RangeAttribute is shown as a
 * string, handing the work to a ProportionToPercentConverter built from that attribute. It reports
 * no conversion as supported in either direction, and every other case falls back to the base
 * TypeConverter.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Xml.Schema;
using System.Xml.Serialization;

using Obtanix.ToolKit;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.Parameters;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Tool.XYChart;
using Obtanix.ToolKit.WpfUtility;

namespace Obtanix.ToolKit.Tool.XYChart
{
	/*		CLASS PortionControlTypeConverter
	 */
	public class PortionControlTypeConverter : TypeConverter
	{
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return false;
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			return false;
		}

		public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
		{
			// Reads the RangeAttribute from the described property, so a null context or property
			// descriptor throws here.
			System.ComponentModel.DataAnnotations.RangeAttribute rangeAttr = (System.ComponentModel.DataAnnotations.RangeAttribute) context.PropertyDescriptor.Attributes[typeof(System.ComponentModel.DataAnnotations.RangeAttribute)];
			if (destinationType == typeof(string) && (value is double) && (rangeAttr != null))
			{
				// Any exception from the percent converter falls back to the default string
				// conversion.
				try
				{
					ProportionToPercentConverter converter = new ProportionToPercentConverter(rangeAttr);
					return converter.Convert(value, destinationType, null, culture);
				}
				catch
				{
					return base.ConvertTo(context, culture, value, destinationType);
				}
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
	/*		End of CLASS PortionControlTypeConverter
	 */

} //end of namespace Obtanix.ToolKit.Tool.XYChart
