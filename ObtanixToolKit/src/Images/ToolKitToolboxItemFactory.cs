/*
 * Builds the components-list entry for one parameter and one kind of component. Each public method
 * picks a control descriptor and sets its options, such as read only, up/down buttons or the rows
 * of a structure. It then passes the descriptor to Create, which wraps it in a toolbox item
 * together with a one-entry map from the parameter's name to its descriptor. Some kinds also pass
 * a descriptor provider, taken from the caller, the tool document or the view; the others pass
 * null. The argument order differs between methods: the time-span method takes the service
 * provider before the descriptor provider, and the others take it after.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.BarChart;
using Obtanix.ToolKit.Tool.EventStatusControl;
using Obtanix.ToolKit.Tool.LogicManager;
using Obtanix.ToolKit.Tool.Structure;
using Obtanix.ToolKit.Tool.SwitchablePanel;
using Obtanix.ToolKit.Tool.Trending;
using Obtanix.ToolKit.Tool.Trending.DataLogging;

namespace Obtanix.ToolKit.Images
{
    /// <summary>
    /// The toolbox items of the components list for a parameter: each makes the component of its
    /// kind bound to the parameter (rows go into a parameter group when placed on a page).
    /// </summary>
    public static partial class ToolKitToolboxItemFactory
    {
        /// <summary>
        /// An editable text row with no up/down buttons; the descriptor provider goes to the
        /// toolbox item, not to the row.
        /// </summary>
        public static ToolKitToolboxItem CreateTextFieldToolboxItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor, IDescriptorProvider descriptorProvider, IServiceProvider serviceProvider)
        {
            return Create(toolParameterName, paramDescriptor, new TextRowDescriptor(toolParameterName, paramDescriptor), descriptorProvider, serviceProvider);
        }

        /// <summary>
        /// Reuses ReadOnlyTextRow, so the field cannot be edited and keeps refreshing while shown.
        /// </summary>
        public static ToolKitToolboxItem CreateReadOnlyTextFieldToolboxItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor, IDescriptorProvider descriptorProvider, IServiceProvider serviceProvider)
        {
            return Create(toolParameterName, paramDescriptor, ReadOnlyTextRow(toolParameterName, paramDescriptor), descriptorProvider, serviceProvider);
        }

        /// <summary>
        /// The same editable text row as a text field, with both up and down buttons shown.
        /// </summary>
        public static ToolKitToolboxItem CreateSpinEditToolboxItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor, IDescriptorProvider descriptorProvider, IServiceProvider serviceProvider)
        {
            TextRowDescriptor row = new TextRowDescriptor(toolParameterName, paramDescriptor);
            row.ShowUpDownButtons = SpinEditTextBox.ShowButtons.Both;
            return Create(toolParameterName, paramDescriptor, row, descriptorProvider, serviceProvider);
        }

        /// <summary>
        /// String rows get no descriptor provider; the item carries null.
        /// </summary>
        public static ToolKitToolboxItem CreateStringToolboxItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor, IServiceProvider serviceProvider)
        {
            return Create(toolParameterName, paramDescriptor, new StringRowDescriptor(toolParameterName, paramDescriptor), null, serviceProvider);
        }

        /// <summary>
        /// The same row as the editable string, marked read only after it is made.
        /// </summary>
        public static ToolKitToolboxItem CreateReadOnlyStringToolboxItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor, IServiceProvider serviceProvider)
        {
            StringRowDescriptor row = new StringRowDescriptor(toolParameterName, paramDescriptor);
            row.ReadOnly = true;
            return Create(toolParameterName, paramDescriptor, row, null, serviceProvider);
        }

        public static ToolKitToolboxItem CreateDateTimeToolboxItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor, IServiceProvider serviceProvider)
        {
            return Create(toolParameterName, paramDescriptor, new DateTimeRowDescriptor(toolParameterName, paramDescriptor), null, serviceProvider);
        }

        /// <summary>
        /// Unlike the read-only text rows, this row only has ReadOnly set; UpdateContinuously is
        /// left at the row's default.
        /// </summary>
        public static ToolKitToolboxItem CreateReadOnlyDateTimeToolboxItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor, IServiceProvider serviceProvider)
        {
            DateTimeRowDescriptor row = new DateTimeRowDescriptor(toolParameterName, paramDescriptor);
            row.ReadOnly = true;
            return Create(toolParameterName, paramDescriptor, row, null, serviceProvider);
        }

        /// <summary>
        /// A time span is shown as text.
        /// </summary>
        public static ToolKitToolboxItem CreateReadOnlyTimeSpanToolboxItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor, IServiceProvider serviceProvider, IDescriptorProvider descriptorProvider)
        {
            // Built exactly as a read-only text field, including the descriptor provider.
            return Create(toolParameterName, paramDescriptor, ReadOnlyTextRow(toolParameterName, paramDescriptor), descriptorProvider, serviceProvider);
        }

        /// <summary>
        /// An enumeration read only is shown as the text of its value.
        /// </summary>
        public static ToolKitToolboxItem CreateReadOnlyEnumerationToolboxItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor, IServiceProvider serviceProvider)
        {
            // Unlike the read-only text field, this item carries no descriptor provider.
            return Create(toolParameterName, paramDescriptor, ReadOnlyTextRow(toolParameterName, paramDescriptor), null, serviceProvider);
        }

        public static ToolKitToolboxItem CreateDropDownListToolboxItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor, IServiceProvider serviceProvider)
        {
            // An editable enumeration becomes a drop-down list row of its values.
            return Create(toolParameterName, paramDescriptor, new EnumerationRowDescriptor(toolParameterName, paramDescriptor), null, serviceProvider);
        }

        public static ToolKitToolboxItem CreateCheckBoxToolboxItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor, IServiceProvider serviceProvider)
        {
            return Create(toolParameterName, paramDescriptor, new CheckBoxRowDescriptor(toolParameterName, paramDescriptor), null, serviceProvider);
        }

        public static ToolKitToolboxItem CreateLEDToolboxItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor, IServiceProvider serviceProvider)
        {
            return Create(toolParameterName, paramDescriptor, new LedRowDescriptor(toolParameterName, paramDescriptor), null, serviceProvider);
        }

        /// <summary>
        /// The button descriptor gets only the name; the parameter descriptor still reaches the
        /// item through Create's map.
        /// </summary>
        public static ToolKitToolboxItem CreateToggleButtonToolboxItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor, IServiceProvider serviceProvider)
        {
            return Create(toolParameterName, paramDescriptor, new ToggleButtonDescriptor(toolParameterName), null, serviceProvider);
        }

        public static ToolKitToolboxItem CreateRoundGaugeToolboxItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor, IDescriptorProvider descriptorProvider, IServiceProvider serviceProvider)
        {
            // The gauge itself and the toolbox item both receive the descriptor provider.
            return Create(toolParameterName, paramDescriptor, new RoundGaugePanelDescriptor(toolParameterName, paramDescriptor, descriptorProvider), descriptorProvider, serviceProvider);
        }

        public static ToolKitToolboxItem CreateImageToolboxItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor, IServiceProvider serviceProvider)
        {
            // As with the toggle button, the image panel is given only the name.
            return Create(toolParameterName, paramDescriptor, new ToolKitImagePanelDescriptor(toolParameterName), null, serviceProvider);
        }

        public static ToolKitToolboxItem Create1DArrayToolboxItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor, IServiceProvider serviceProvider)
        {
            return Create(toolParameterName, paramDescriptor, new Array1DDescriptor(toolParameterName, paramDescriptor), null, serviceProvider);
        }

        /// <summary>
        /// One index gives a 2D table, more a 3D one.
        /// </summary>
        public static ToolKitToolboxItem CreateLookupTableToolboxItem(ToolParameterName toolParameterName, LookupTableDescriptor lookupTableDescriptor, IServiceProvider serviceProvider)
        {
            // The cast gives the conditional expression a common type. Any index count other than
            // 1, including 0, gives a 3D table.
            IControlDescriptor table = lookupTableDescriptor.IndexCount == 1
                ? (IControlDescriptor)new LookupTable2DDescriptor(toolParameterName, lookupTableDescriptor)
                : new LookupTable3DDescriptor(toolParameterName, lookupTableDescriptor);
            return Create(toolParameterName, lookupTableDescriptor, table, null, serviceProvider);
        }

        public static ToolKitToolboxItem CreateFunctionButtonToolboxItem(ToolParameterName toolParameterName, FunctionDescriptor functionDescriptor, IServiceProvider serviceProvider)
        {
            // The function descriptor is stored in the parameter map in place of a parameter
            // descriptor.
            return Create(toolParameterName, functionDescriptor, new FunctionButtonDescriptor(toolParameterName, functionDescriptor), null, serviceProvider);
        }

        public static ToolKitToolboxItem CreateMomentaryButtonToolboxItem(ToolParameterName toolParameterName, MomentaryFunctionDescriptor functionDescriptor, IServiceProvider serviceProvider)
        {
            // The momentary button, like the toggle button, is given only the name.
            return Create(toolParameterName, functionDescriptor, new MomentaryButtonDescriptor(toolParameterName), null, serviceProvider);
        }

        public static ToolKitToolboxItem CreateSwitchablePanelToolboxItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor, IServiceProvider serviceProvider)
        {
            // The panel gets both the name and the parameter descriptor.
            return Create(toolParameterName, paramDescriptor, new SwitchablePanelViewDescriptor(toolParameterName, paramDescriptor), null, serviceProvider);
        }

        /// <summary>
        /// The chart plots the parameter into a log of the tool's data log provider.
        /// </summary>
        public static ToolKitToolboxItem CreateTrendChartToolboxItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor, ToolDocument toolDocument, IServiceProvider serviceProvider)
        {
            // Takes the first online view that has a data log provider; if none has one, the chart
            // is given null. Views are searched in their order in OnlineViews.
            DataLogProvider dataLogProvider = toolDocument.OnlineViews.Select(view => view.DataLogProvider).FirstOrDefault(provider => provider != null);
            // The tool's device applications serve both the chart and the item as descriptor
            // provider.
            TrendChartDescriptor chart = new TrendChartDescriptor(toolParameterName, paramDescriptor, dataLogProvider, toolDocument.DeviceApplications);
            return Create(toolParameterName, paramDescriptor, chart, toolDocument.DeviceApplications, serviceProvider);
        }

        /// <summary>
        /// A bar chart with one bar, the parameter's.
        /// </summary>
        public static ToolKitToolboxItem CreateBarGraphToolboxItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor, IDescriptorProvider descriptorProvider, IServiceProvider serviceProvider)
        {
            BarChartDescriptor chart = new BarChartDescriptor();
            // The bar is labelled with the parameter's default identifier text from the
            // application properties.
            chart.AddChild(new Bar(toolParameterName, paramDescriptor, descriptorProvider, ApplicationProperties.Singleton.DefaultParameterIdentifier(toolParameterName).DefaultText));
            return Create(toolParameterName, paramDescriptor, chart, descriptorProvider, serviceProvider);
        }

        public static ToolKitToolboxItem CreateEventStatusToolboxItem(ToolParameterName toolParameterName, EventStatusDescriptor eventStatusDescriptor, IServiceProvider serviceProvider)
        {
            return Create(toolParameterName, eventStatusDescriptor, new EventStatusControlDescriptor(toolParameterName, eventStatusDescriptor), null, serviceProvider);
        }

        public static ToolKitToolboxItem CreateLogicManagerToolboxItem(ToolParameterName toolParameterName, LogicManagerDescriptor logicManagerDescriptor, IServiceProvider serviceProvider)
        {
            return Create(toolParameterName, logicManagerDescriptor, new LogicManagerControlDescriptor(toolParameterName, logicManagerDescriptor), null, serviceProvider);
        }

        /// <summary>
        /// A buffered editing panel with a row for each field of the structure, each row chosen as
        /// the components list's first for the field's type.
        /// </summary>
        public static ToolKitToolboxItem CreateStructureToolboxItem(ToolParameterName toolParameterName, StructureParameterDescriptor structureDescriptor, IView view, IServiceProvider serviceProvider)
        {
            // One row per field, in the order the structure lists its fields.
            List<IControlDescriptor> rows = new List<IControlDescriptor>();
            foreach (StructureFieldParameterDescriptor field in structureDescriptor.FieldParameterDescriptors)
            {
                // Each field is bound by the structure's device name combined with the field's own
                // name, not by the structure's name.
                rows.Add(FieldRow(new ToolParameterName(toolParameterName.DeviceName, field.Name), field));
            }
            // The rows go into the structure control as an array; the view's device applications
            // become the item's descriptor provider.
            return Create(toolParameterName, structureDescriptor, new StructureControlDescriptor(toolParameterName, rows.ToArray()), view.DeviceApplications, serviceProvider);
        }

        /// <summary>
        /// The order of the checks decides the row. Read only comes first, so a read-only field of
        /// any type, boolean included, becomes a read-only text row. An analog enumeration is not a
        /// drop-down and falls through to a text row, as does any type not matched below.
        /// </summary>
        private static IControlDescriptor FieldRow(ToolParameterName name, ParameterDescriptor field)
        {
            EnumeratedIntegerDescriptor enumeration = field.DataTypeDescriptor as EnumeratedIntegerDescriptor;
            if (field.IsReadOnly)
            {
                return ReadOnlyTextRow(name, field);
            }
            if (enumeration != null && !enumeration.Enumeration.IsAnalog)
            {
                return new EnumerationRowDescriptor(name, field);
            }
            if (field.DataTypeDescriptor is BooleanDescriptor)
            {
                return new CheckBoxRowDescriptor(name, field);
            }
            if (field.DataTypeDescriptor is StringDescriptor)
            {
                return new StringRowDescriptor(name, field);
            }
            return new TextRowDescriptor(name, field);
        }

        /// <summary>
        /// Sets UpdateContinuously as well as ReadOnly. It is shared by the read-only text, time
        /// span, read-only enumeration and read-only structure-field rows.
        /// </summary>
        private static TextRowDescriptor ReadOnlyTextRow(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor)
        {
            TextRowDescriptor row = new TextRowDescriptor(toolParameterName, paramDescriptor);
            row.ReadOnly = true;
            row.UpdateContinuously = true;
            return row;
        }

        /// <summary>
        /// The control descriptor is wrapped in a one-element array, and the map holds only this
        /// one parameter. The descriptor provider may be null, as it is for most kinds above.
        /// </summary>
        private static ToolKitToolboxItem Create(ToolParameterName toolParameterName, IParameterDescriptor parameterDescriptor, IControlDescriptor controlDescriptor,
                                                 IDescriptorProvider descriptorProvider, IServiceProvider serviceProvider)
        {
            // The map is keyed by parameter name, so only one parameter descriptor can be
            // registered per item.
            Dictionary<ToolParameterName, IParameterDescriptor> parameters = new Dictionary<ToolParameterName, IParameterDescriptor>();
            parameters.Add(toolParameterName, parameterDescriptor);
            // The toolbox item receives the control descriptor, the parameter map, the descriptor
            // provider and the service provider.
            return new ToolKitToolboxItem(new[] { controlDescriptor }, parameters, descriptorProvider, serviceProvider);
        }
    }
}
