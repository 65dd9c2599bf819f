/*
 * A type converter that exposes an object's properties as expandable sub-rows, hiding the property
 * named "Enumeration" unless a localization add-in is assigned.
 */
using System;
using System.ComponentModel;
using Obtanix.Localize;

namespace Obtanix.ToolKit.Tool
{
    internal class EnumerationRowConverter : TypeConverter
    {
        /// <summary>
        /// Returning true lets a property browser call GetProperties below to list the value's
        /// sub-properties.
        /// </summary>
        public override bool GetPropertiesSupported( ITypeDescriptorContext context )
        {
            return true;
        }

        public override PropertyDescriptorCollection GetProperties( ITypeDescriptorContext context, object value,
                                                                    Attribute[] attributes )
        {
            var properties = TypeDescriptor.GetProperties( value, attributes );
            // With a localization add-in assigned, the full property set is returned unchanged.
            if( LocalizationProvider.AddInAssigned == true )
                return properties;

            var nonLocalizedProperties = new PropertyDescriptorCollection( null );
            foreach( PropertyDescriptor propertyDescriptor in properties )
            {
                // The match is exact and case-sensitive, so only a property named exactly
                // "Enumeration" is dropped.
                if( !propertyDescriptor.Name.Equals( "Enumeration" ) )
                    nonLocalizedProperties.Add( propertyDescriptor );
            }
            return nonLocalizedProperties;
        }
    }
}
