using System;
using System.Collections.Generic;

namespace Obtanix.ToolKit.SidBuilder.Specification.Descriptors
{
    /// <summary>
    /// This class holds a list of property types that implements IPropertyType interface.
    /// </summary>
    public class PropertyAttribute:Attribute
    {
        private List<Type> _propertyTypeList = new List<Type>();

        /// <summary>
        /// Constructor. 
        /// </summary>
        /// <param name="propertyListType"></param>
        public PropertyAttribute(Type[] propertyListType)
        {
            // The array is copied, so later changes to it do not affect this list. A null array
            // throws ArgumentNullException.
            _propertyTypeList = new List<Type>(propertyListType);
        }

        /// <summary>
        /// PropertyTypeList in this property attribute
        /// </summary>
        public List<Type> PropertyTypeList
        {
            // Returns the live list, so callers can change the attribute's contents.
            get { return _propertyTypeList; }
        }
    }
}
