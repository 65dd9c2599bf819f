using System;
using System.Globalization;
using System.ComponentModel;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// Lets a property editor show a ParameterName as its escaped name and build one from typed
    /// text.
    /// </summary>
    public class ParameterNameConverter : TypeConverter{ 
// Overrides the CanConvertTo method of TypeConverter.
// The ITypeDescriptorContext interface provides the context for the
// conversion. Typically this interface is used at design time to 
// provide information about the design-time container.
        public override bool CanConvertTo(ITypeDescriptorContext context,
            Type destinationType){
        // Reports conversion to ParameterName, yet ConvertTo below only handles the string case
        // itself.
        if (destinationType == typeof(ParameterName)){
            return true;
        }
        return base.CanConvertTo(context, destinationType);
    }

    // Overrides the ConvertTo method of TypeConverter.
    public override object ConvertTo(ITypeDescriptorContext context,
        CultureInfo culture, object value, Type destinationType){
        // Gives the escaped form, matching how structure field names are built from EscapedName.
        if (destinationType == typeof(string) && value is ParameterName){
            ParameterName pn = (ParameterName) value;
            return pn.EscapedName;
        }
        return base.ConvertTo(context, culture, value, destinationType);
    }

// Overrides the CanConvertFrom method of TypeConverter.
// The ITypeDescriptorContext interface provides the context for the
// conversion. Typically this interface is used at design time to 
// provide information about the design-time container.
        public override bool CanConvertFrom(ITypeDescriptorContext context,
            Type sourceType){
        if (sourceType == typeof(string)){
            return true;
        }
        return base.CanConvertFrom(context, sourceType);
    }

// Overrides the ConvertFrom method of TypeConverter.
    public override object ConvertFrom(ITypeDescriptorContext context,
        CultureInfo culture, object value){
        // A string becomes a new ParameterName; a null value is left to the base converter.
        string s = value as string;
        if (value == null){
            return base.ConvertFrom(context, culture, value);
        }
        return new ParameterName(s);
    }
}
}
