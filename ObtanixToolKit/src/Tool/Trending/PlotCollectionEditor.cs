using System;
using System.Drawing.Design;
using System.ComponentModel;
using System.Windows.Forms;
using System.ComponentModel.Design;

namespace Obtanix.ToolKit.Tool.Trending
{
	/// <summary>
	/// Modal editor for a plot collection.
	/// </summary>
	public class PlotCollectionEditor : UITypeEditor
	{
		public PlotCollectionEditor() {}

		/// <summary>
		/// The collection is edited in place and the same instance is returned. The Site is copied
		/// so the form can reach designer services.
		/// </summary>
		public override object EditValue(ITypeDescriptorContext	context, IServiceProvider provider, object value)
		{
			using(PlotCollectionEditorForm currentForm = new PlotCollectionEditorForm())
			{
				if (context.Instance is Control)
					currentForm.Site = ((Control)(context.Instance)).Site;
				else if (context.Instance is DesignerActionList)
					currentForm.Site = ((DesignerActionList)(context.Instance)).Component.Site;

				currentForm.EditPlots(context, provider, (PlotCollection)value);
				return value;
			}
		}
		
		// Indicates whether the UITypeEditor provides a form-based (modal) dialog, 
		// drop down dialog, or no UI outside of the property grid.
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			// Gives the property an ellipsis button that opens the modal form.
			return UITypeEditorEditStyle.Modal;
		}
	}
}
