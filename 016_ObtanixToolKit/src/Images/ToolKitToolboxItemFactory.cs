using System;
using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Images
{
    /// <summary>
    /// The toolbox items of the components list for a parameter: each makes the component of its
    /// kind bound to the parameter (rows go into a parameter group when placed on a page).
    /// </summary>
    public static partial class ToolKitToolboxItemFactory
    {
        public static ToolKitToolboxItem CreateTextFieldToolboxItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor, IDescriptorProvider descriptorProvider, IServiceProvider serviceProvider)
        {
            return Create(toolParameterName, paramDescriptor, new TextRowDescriptor(toolParameterName, paramDescriptor), descriptorProvider, serviceProvider);
        }

        public static ToolKitToolboxItem CreateReadOnlyTextFieldToolboxItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor, IDescriptorProvider descriptorProvider, IServiceProvider serviceProvider)
        {
            return Create(toolParameterName, paramDescriptor, ReadOnlyTextRow(toolParameterName, paramDescriptor), descriptorProvider, serviceProvider);
        }

        public static ToolKitToolboxItem CreateSpinEditToolboxItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor, IDescriptorProvider descriptorProvider, IServiceProvider serviceProvider)
        {
            TextRowDescriptor row = new TextRowDescriptor(toolParameterName, paramDescriptor);
            row.ShowUpDownButtons = SpinEditTextBox.ShowButtons.Both;
            return Create(toolParameterName, paramDescriptor, row, descriptorProvider, serviceProvider);
        }

        public static ToolKitToolboxItem CreateStringToolboxItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor, IServiceProvider serviceProvider)
        {
            return Create(toolParameterName, paramDescriptor, new StringRowDescriptor(toolParameterName, paramDescriptor), null, serviceProvider);
        }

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
            return Create(toolParameterName, paramDescriptor, ReadOnlyTextRow(toolParameterName, paramDescriptor), descriptorProvider, serviceProvider);
        }

        /// <summary>
        /// An enumeration read only is shown as the text of its value.
        /// </summary>
        public static ToolKitToolboxItem CreateReadOnlyEnumerationToolboxItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor, IServiceProvider serviceProvider)
        {
            return Create(toolParameterName, paramDescriptor, ReadOnlyTextRow(toolParameterName, paramDescriptor), null, serviceProvider);
        }

        public static ToolKitToolboxItem CreateDropDownListToolboxItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor, IServiceProvider serviceProvider)
        {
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

        public static ToolKitToolboxItem CreateToggleButtonToolboxItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor, IServiceProvider serviceProvider)
        {
            return Create(toolParameterName, paramDescriptor, new ToggleButtonDescriptor(toolParameterName), null, serviceProvider);
        }

        public static ToolKitToolboxItem CreateRoundGaugeToolboxItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor, IDescriptorProvider descriptorProvider, IServiceProvider serviceProvider)
        {
            return Create(toolParameterName, paramDescriptor, new RoundGaugePanelDescriptor(toolParameterName, paramDescriptor, descriptorProvider), descriptorProvider, serviceProvider);
        }

        public static ToolKitToolboxItem CreateImageToolboxItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor, IServiceProvider serviceProvider)
        {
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
            IControlDescriptor table = lookupTableDescriptor.IndexCount == 1
                ? (IControlDescriptor)new LookupTable2DDescriptor(toolParameterName, lookupTableDescriptor)
                : new LookupTable3DDescriptor(toolParameterName, lookupTableDescriptor);
            return Create(toolParameterName, lookupTableDescriptor, table, null, serviceProvider);
        }

        public static ToolKitToolboxItem CreateFunctionButtonToolboxItem(ToolParameterName toolParameterName, FunctionDescriptor functionDescriptor, IServiceProvider serviceProvider)
        {
            return Create(toolParameterName, functionDescriptor, new FunctionButtonDescriptor(toolParameterName, functionDescriptor), null, serviceProvider);
        }

        public static ToolKitToolboxItem CreateMomentaryButtonToolboxItem(ToolParameterName toolParameterName, MomentaryFunctionDescriptor functionDescriptor, IServiceProvider serviceProvider)
        {
            return Create(toolParameterName, functionDescriptor, new MomentaryButtonDescriptor(toolParameterName), null, serviceProvider);
        }

        private static TextRowDescriptor ReadOnlyTextRow(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor)
        {
            TextRowDescriptor row = new TextRowDescriptor(toolParameterName, paramDescriptor);
            row.ReadOnly = true;
            row.UpdateContinuously = true;
            return row;
        }

        private static ToolKitToolboxItem Create(ToolParameterName toolParameterName, IParameterDescriptor parameterDescriptor, IControlDescriptor controlDescriptor,
                                                 IDescriptorProvider descriptorProvider, IServiceProvider serviceProvider)
        {
            Dictionary<ToolParameterName, IParameterDescriptor> parameters = new Dictionary<ToolParameterName, IParameterDescriptor>();
            parameters.Add(toolParameterName, parameterDescriptor);
            return new ToolKitToolboxItem(new[] { controlDescriptor }, parameters, descriptorProvider, serviceProvider);
        }
    }
}
