using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.SidBuilder.Specification.Descriptors;

namespace Obtanix.ToolKit.SidBuilder.EventStatusDefinition
{
    /// <summary>
    /// A property grid editor that opens a dialog; without the grid's editor service the value
    /// stays as it is.
    /// </summary>
    public abstract class ModalSelector : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            var editorService = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
            return editorService == null ? value : Edit(editorService, (ISite)provider.GetService(typeof(ISite)), value);
        }

        protected abstract object Edit(IWindowsFormsEditorService editorService, ISite site, object value);
    }

    /// <summary>
    /// Property grid editor of an event status's attributes; the list editor gets the grid's site,
    /// through which it reaches the event status (IEventStatusDetail).
    /// </summary>
    public class EventAttributeDescriptorListSelector : ModalSelector
    {
        protected override object Edit(IWindowsFormsEditorService editorService, ISite site, object value)
        {
            using (var editor = new EventAttributeDescriptorListEditor((List<EventAttributeDescriptor>)value, site))
            {
                editorService.ShowDialog(editor);
                return editor.CurrentList;
            }
        }
    }

    /// <summary>
    /// Property grid editor of an event status's events.
    /// </summary>
    public class EventDescriptorListSelector : ModalSelector
    {
        protected override object Edit(IWindowsFormsEditorService editorService, ISite site, object value)
        {
            using (var editor = new EventDescriptorListEditor((List<EventDescriptor>)value, site))
            {
                editorService.ShowDialog(editor);
                return editor.CurrentList;
            }
        }
    }

    /// <summary>
    /// Property grid editor of a constant attribute's data type; Cancel keeps the type.
    /// </summary>
    public class DataTypeDescriptorSelector : ModalSelector
    {
        protected override object Edit(IWindowsFormsEditorService editorService, ISite site, object value)
        {
            using (var definition = new DataTypeDescriptorDefinition(value as IDataTypeDescriptor))
            {
                return editorService.ShowDialog(definition) == System.Windows.Forms.DialogResult.OK ? definition.SelectedDataTypeDescriptor : value;
            }
        }
    }
}
