namespace Obtanix.ToolKit.Settings
{
    using System;
    using System.Windows.Forms;
    using Controls;
    using Controls.Standard;
    using Controls.Themes;
    using Obtanix.DataAccess;
    using Obtanix.Sid;
    using Obtanix.Sid.Descriptors;
    using Obtanix.ToolKit.Utils;
    using Obtanix.ToolKit.Tool.ParameterEditors;
    using Obtanix.ToolKit.Tool.StructureView;

    /// <summary>
    /// Settings row for a structure parameter; its launch button opens the structure editor.
    /// </summary>
    public class StructureRow : CompositeTypeRow
    {
        /// <summary>
        /// Initializes a new instance of the StructureRow class.
        /// </summary>
        /// <param name="toolParameterName">The name of the tool and parameter to be represented by this row.</param>
        /// <param name="descriptor">The descriptor for the parameter to be represented by this row.</param>
        public StructureRow(ToolParameterName toolParameterName, StructureParameterDescriptor descriptor)
            : base(toolParameterName, descriptor)
        {
        }

        /// <summary>
        /// Launches the editor for editing the parameter represented by this row.
        /// </summary>
        /// <param name="sender">Object raising the event.</param>
        /// <param name="e">Event specific Arguments.</param>
        protected override void OnLaunchButtonClick(object sender, EventArgs e)
        {
            // The parameter is fetched from the document on every click, so the editor starts from
            // its current value.
            StructureParameter param = _paramDocument.GetStructureParameter(_toolParameterName.ParameterName);

            StructureEditorView window = new StructureEditorView();
            // This cast throws InvalidCastException if _descriptor is not a
            // StructureParameterDescriptor.
            StructureViewModel viewModel = new StructureViewModel((StructureParameterDescriptor)_descriptor, param);
            window.DataContext = viewModel;
            viewModel.Edit();
        }
    }
}
