using System;
using System.Collections;
using System.ComponentModel;

namespace Obtanix.ToolKit.Design
{
    /// <summary>
    /// The properties Mono's designers read (the control's Parent, through which a new control is
    /// placed, its Dock and the designer's Locked) stay among the component's properties, hidden
    /// from the property grid, whatever the designers derived keep for it: a designer keeps them as
    /// its properties are pre-filtered and restores them as they are post-filtered.
    /// </summary>
    internal class KeptDesignerProperties
    {
        private static readonly string[] Names = { "Parent", "Dock", "Locked" };
        private readonly Hashtable _kept = new Hashtable();

        public void Keep(IDictionary properties)
        {
            foreach (string name in Names)
            {
                if (properties.Contains(name))
                {
                    _kept[name] = new HiddenProperty((PropertyDescriptor)properties[name]);
                }
            }
        }

        public void Restore(IDictionary properties)
        {
            foreach (DictionaryEntry kept in _kept)
            {
                if (!properties.Contains(kept.Key))
                {
                    properties[kept.Key] = kept.Value;
                }
            }
        }

        private class HiddenProperty : PropertyDescriptor
        {
            private readonly PropertyDescriptor _property;

            public HiddenProperty(PropertyDescriptor property)
                : base(property, new Attribute[] { BrowsableAttribute.No })
            {
                _property = property;
            }

            public override Type ComponentType => _property.ComponentType;
            public override bool IsReadOnly => _property.IsReadOnly;
            public override Type PropertyType => _property.PropertyType;
            public override bool CanResetValue(object component) => _property.CanResetValue(component);
            public override object GetValue(object component) => _property.GetValue(component);
            public override void ResetValue(object component) => _property.ResetValue(component);
            public override void SetValue(object component, object value) => _property.SetValue(component, value);
            public override bool ShouldSerializeValue(object component) => _property.ShouldSerializeValue(component);
        }
    }
}
