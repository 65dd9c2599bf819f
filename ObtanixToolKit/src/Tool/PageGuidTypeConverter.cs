/*
 * Shows a settings-page Guid as its page name. The page is looked up through the settings-pages
 * service, which comes from the designer host that is the context's container. Conversion from
 * other types is refused.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Globalization;
using Obtanix.ToolKit.Settings;

namespace Obtanix.ToolKit.Tool
{
    internal class PageGuidTypeConverter : TypeConverter
    {
        public override bool CanConvertFrom( ITypeDescriptorContext context, Type sourceType )
        {
            // No source type, including string, can be converted back into a page Guid.
            return false;
        }

        public override object ConvertTo( ITypeDescriptorContext context, CultureInfo culture,
                                          object value, Type destinationType )
        {
            if( destinationType == typeof( string ) )
            {
                // The context must be non-null and its container must be a designer host, or this
                // cast fails.
                var idesigner = (IDesignerHost)context.Container  ;
                var settingsPages =  (ISettingsPagesService)(idesigner.GetService(typeof(ISettingsPagesService)));
                // A missing service, like an unknown Guid below, yields an empty string instead of
                // an exception.
                if( settingsPages == null)
                {
                    return string.Empty;
                }
                // The value is unboxed, so it must hold a Guid.
                var page = settingsPages.GetSettingsPage( (Guid)value );
                if( page == null )
                {
                    return string.Empty;
                }
                return page.Name.ToString();
            }
            // Other destination types go to the base converter.
            return base.ConvertTo( context, culture, value, destinationType );
        }
    }
}
