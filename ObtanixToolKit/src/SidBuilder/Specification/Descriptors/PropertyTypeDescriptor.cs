using System;
using System.ComponentModel;
using System.Linq;

namespace Obtanix.ToolKit.SidBuilder.Specification.Descriptors
{
    /// <summary>
    /// Gives the property grid a list of properties filtered by the item's data type, rather than
    /// every property the type declares.
    /// </summary>
    public abstract class PropertyTypeDescriptor : ICustomTypeDescriptor
    {
        object ICustomTypeDescriptor.GetPropertyOwner( PropertyDescriptor pd )
        {
            // Edited values live on this object, so it owns every property it lists.
            return this;
        }

        AttributeCollection ICustomTypeDescriptor.GetAttributes()
        {
            return TypeDescriptor.GetAttributes( this, true );
        }

        string ICustomTypeDescriptor.GetClassName()
        {
            return TypeDescriptor.GetClassName( this, true );
        }

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
        {
            // The call without attributes goes through the filtering overload below with null.
            return ( ( ICustomTypeDescriptor )this ).GetProperties( null );
        }

        string ICustomTypeDescriptor.GetComponentName()
        {
            return TypeDescriptor.GetComponentName( this );
        }

        TypeConverter ICustomTypeDescriptor.GetConverter()
        {
            //converters for the descriptor being decorated that depend on the current context..
            return null;
        }

        System.ComponentModel.EventDescriptor ICustomTypeDescriptor.GetDefaultEvent()
        {
            return null;
        }

        PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty()
        {
            return null;
        }

        object ICustomTypeDescriptor.GetEditor( Type editorBaseType )
        {
            //an editor we wish to register for this type for property grid editing, for foreign key editing (like a dropdown)
            return null;
        }

        EventDescriptorCollection ICustomTypeDescriptor.GetEvents()
        {
            //dynamic event members we wish to advertise
            return null;
        }

        EventDescriptorCollection ICustomTypeDescriptor.GetEvents( Attribute[] attributes )
        {
            //dynamic event members we wish to advertise
            return null;
        }

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties( Attribute[] attributes )
        {
            // Starts empty; every property goes in unless its PropertyAttribute excludes the
            // current data type.
            PropertyDescriptorCollection properties = new PropertyDescriptorCollection( null );


            // REFLECTION
            // Iterate over the properties we actually are.   We use this single property to extend our type sytem dynamically.
            // If we did not have this layer of indirection in GetProperties, then our extensions would apply to all
            // instances of the propertytypedescriptor - since propertydescriptors are "static", we would miss out
            // on our dynamic behavior.   We use this one descriptor and filter out the properties we do not need.
            //and we also inject extensions onto our common property attributes like reset and the foreign key attributes like dicitonary and setting binder.

            foreach ( PropertyDescriptor descriptor in TypeDescriptor.GetProperties( this, attributes, true ) )
            {
                // Looked up by name so the custom attributes can be read from the declaring
                // property itself.
                System.Reflection.PropertyInfo propertyInfo = descriptor.ComponentType.GetProperty( descriptor.Name );
                if ( propertyInfo != null )
                {
                    Attribute[] attList = Attribute.GetCustomAttributes( propertyInfo );

                    // Properties with no attributes, or no PropertyAttribute, are always shown.
                    if ( attList.Length > 0 )
                    {
                        Attribute att = ContainsPropertyAttributeList( attList );

                        if ( att != null )
                        {
                            //if the data type is defined for this property, then add it.
                            if ( FindPropertyType( propertyInfo, att ) )
                                properties.Add( descriptor );
                        }
                        else
                            properties.Add( descriptor );
                    }
                    else
                        properties.Add( descriptor );
                }
            }

            return properties;
        }

        private Attribute ContainsPropertyAttributeList( Attribute[] attList )
        {
            foreach ( Attribute att in attList )
            {

                // Exact type match, so a class derived from PropertyAttribute is not treated as
                // one.
                if ( att.GetType() == typeof( PropertyAttribute ) )
                    return att;
            }
            return null;
        }

        private bool FindPropertyType( System.Reflection.PropertyInfo pi, Attribute propertyAttributeList )
        {
            // Only usable on a SpecItemDescriptor; another derived type throws
            // InvalidCastException. The property is shown only when its list holds the exact
            // runtime type of the item's data type descriptor.
            return ( ( PropertyAttribute )propertyAttributeList ).PropertyTypeList.Contains( ( ( SpecItemDescriptor )this ).DataTypeDescriptor.GetType() );
        }
    }
}
