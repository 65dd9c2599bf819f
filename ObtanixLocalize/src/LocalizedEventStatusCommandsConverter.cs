/*
 * Supplies the property-grid view of LocalizedEventStatusCommands: one read-only string property
 * per supported command, named by its default command name and valued by its localization index.
 * Properties are offered only while LocalizationProvider.AddInAssigned is true.
 */
using System;
using System.ComponentModel;

namespace Obtanix.Localize
{
    internal class LocalizedEventStatusCommandsConverter : TypeConverter
    {
        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return LocalizationProvider.AddInAssigned;
        }

        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            // A value of another type throws InvalidCastException here.
            var parameter = (LocalizedEventStatusCommands)value;

            var list = new PropertyDescriptorCollection(null);

            // Default names serve as property names so that GetValue can hand Name back to
            // GetLocalizationIndex.
            if (parameter.HasCommand)
                list.Add(new CommandPropertyDescriptor(parameter.DefaultCommandName));

            if (parameter.HasCommandAll)
                list.Add(new CommandPropertyDescriptor(parameter.DefaultCommandAllName));

            return list;
        }

        private class CommandPropertyDescriptor : SimplePropertyDescriptor
        {
            public CommandPropertyDescriptor(string name)
                : base(typeof(LocalizedEventStatusCommands), name, typeof(string))
            {
            }

            public override object GetValue(object component)
            {
                var commands = (LocalizedEventStatusCommands)component;
                // Returns the matching index field, which is null until indices are assigned.
                return commands.GetLocalizationIndex(Name);
            }

            public override void SetValue(object component, object value)
            {
                // Indices change only through AssignLocalizationIndices or
                // ClearLocalizationIndices, never through the grid.
                throw new NotSupportedException();
            }

            public override string Category
            {
                get { return "Appearance"; }
            }

            public override bool IsReadOnly
            {
                get { return true; }
            }
        }
    }
}
