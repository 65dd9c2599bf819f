/*
 * Type converter for the property grid that shows all of an object's properties when a
 * localization add-in is assigned. When none is assigned, it hides the property named
 * ConstantStrings.
 */
#region Using Directives

using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Design;
using Obtanix.Localize;
using Obtanix.ToolKit.Tool.ListView;
using Obtanix.Sid.Descriptors;

#endregion

// ReSharper disable once CheckNamespace
namespace Obtanix.ToolKit.Tool
{
    internal class ConstantStringViewColumnConverter : TypeConverter
    {
        /// <summary>
        /// Returning true makes the property grid call GetProperties, so the object can be
        /// expanded.
        /// </summary>
        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            var propertyDescriptorCollection = TypeDescriptor.GetProperties(value, attributes);

            // return all the properties if the AddIn has been assigned
            if (LocalizationProvider.AddInAssigned == true)
            {
                return propertyDescriptorCollection;
            }
             
            // exlicitly exclude the constant string collection property if no AddIn is assigned
            var filteredCollection = new PropertyDescriptorCollection(null);
            // Copies every descriptor except ConstantStrings and keeps their order. The name match
            // is exact and case-sensitive.
            foreach (PropertyDescriptor descriptor in propertyDescriptorCollection)
            {
                if (descriptor.Name.Equals("ConstantStrings") == false)
                {
                    filteredCollection.Add(descriptor);
                }
            }

            return filteredCollection;
        }
    }
}
