using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.SidBuilder.Specification.Descriptors;

namespace Obtanix.ToolKit.SidBuilder.EventStatusDefinition
{
    /// <summary>
    /// Property grid editor of an event status's attributes; the list editor gets the grid's site,
    /// through which it reaches the event status (IEventStatusDetail).
    /// </summary>
    public class EventAttributeDescriptorListSelector : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            var editorService = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
            if (editorService == null)
                return value;
            using (var editor = new EventAttributeDescriptorListEditor((List<EventAttributeDescriptor>)value, (ISite)provider.GetService(typeof(ISite))))
            {
                editorService.ShowDialog(editor);
                return editor.CurrentList;
            }
        }
    }

    /// <summary>
    /// Property grid editor of an event status's events.
    /// </summary>
    public class EventDescriptorListSelector : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            var editorService = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
            if (editorService == null)
                return value;
            using (var editor = new EventDescriptorListEditor((List<EventDescriptor>)value, (ISite)provider.GetService(typeof(ISite))))
            {
                editorService.ShowDialog(editor);
                return editor.CurrentList;
            }
        }
    }

    /// <summary>
    /// Property grid editor of a constant attribute's data type; Cancel keeps the type.
    /// </summary>
    public class DataTypeDescriptorSelector : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            var editorService = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
            if (editorService == null)
                return value;
            using (var definition = new DataTypeDescriptorDefinition(value as IDataTypeDescriptor))
            {
                return editorService.ShowDialog(definition) == DialogResult.OK ? definition.SelectedDataTypeDescriptor : value;
            }
        }
    }
}
