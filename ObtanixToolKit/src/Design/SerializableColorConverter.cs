/*
 * Turns text into SerializableColor values and writes them back out through ToString. ConvertFrom
 * trims the input and picks a case by its shape. A leading letter means a named color, six hex
 * digits get a forced opaque alpha, and eight hex digits keep their own alpha. Empty text and any
 * other shape go to the base converter.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Text.RegularExpressions;
using Obtanix.ToolKit.ColorRepresentations;

namespace Obtanix.ToolKit.Design
{
	public class SerializableColorConverter : TypeConverter
	{
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			if (sourceType == typeof(string))
			{
				return true;
			}

			return base.CanConvertFrom(context, sourceType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			if (value is string)
			{
				// The Int32 converter reads the '#', "0x" and "&h" prefixes as hexadecimal, so all
				// three literal forms share one parse.
				TypeConverter intConverter = TypeDescriptor.GetConverter(typeof(int));

				string s = value as string;

				string trimmedString = s.Trim();

				if (trimmedString.Length == 0)
				{
					return base.ConvertFrom(context, culture, value);
				}

				else if (Regex.IsMatch(trimmedString, "^[a-zA-Z]"))
				{
					return new SerializableColor(Color.FromName(trimmedString));
				}

                else if (  trimmedString.Length == 7 && trimmedString[0] == '#'
                        || trimmedString.Length == 8 && (trimmedString.StartsWith("0x") || trimmedString.StartsWith("0X"))
                        || trimmedString.Length == 8 && (trimmedString.StartsWith("&h") || trimmedString.StartsWith("&H")))
                {
                    // Six hex digits carry no alpha, so 0xFF000000 is ORed in: "#FF0000" parses to
                    // 0x00FF0000 and becomes 0xFFFF0000, which is opaque red.
                    return new SerializableColor((uint)(unchecked((int)0xff000000) | (int)intConverter.ConvertFromString(context, culture, trimmedString)));
                }

                else if (  trimmedString.Length == 9 && trimmedString[0] == '#'
                        || trimmedString.Length == 10 && (trimmedString.StartsWith("0x") || trimmedString.StartsWith("0X"))
                        || trimmedString.Length == 10 && (trimmedString.StartsWith("&h") || trimmedString.StartsWith("&H")))
				{
                    // Eight digits already hold alpha in the top byte, and the uint cast keeps
                    // that bit pattern.
                    return new SerializableColor((uint)(unchecked((int)intConverter.ConvertFromString(context, culture, trimmedString))));
				}
			}
			// Strings of other lengths or prefixes, such as "123", reach the base converter here,
			// as do non-string values.
			return base.ConvertFrom(context, culture, value);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == null)
			{
				throw new ArgumentNullException("destinationType");
			}

			if (destinationType == typeof(string))
			{
				return value.ToString();
			}

			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
