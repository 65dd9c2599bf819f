/*
 * A settings row for a logic-manager parameter. Its launch button fetches the parameter by name
 * from the document and opens a LogicManagerForm on it, owned by the parent window from
 * IWin32WindowService. It writes the edited value back only when the form returns OK.
 */
using System;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.ToolKit.Tool.LogicManager;

namespace Obtanix.ToolKit.Settings
{
	public class LogicManagerRow : CompositeTypeRow
	{
		public LogicManagerRow(ToolParameterName toolParameterName, 
			LogicManagerDescriptor descriptor) 
			:base(toolParameterName, descriptor)
		{
		}

		protected override void OnLaunchButtonClick(object sender, EventArgs e)
		{
			ILogicManagerParameter logicManagerParameter = 
				_paramDocument.GetLogicManagerParameter(_toolParameterName.ParameterName);
			
			LogicManagerForm frm = new LogicManagerForm(logicManagerParameter, null);
			IWin32Window owner = ((IWin32WindowService) GetService(typeof(IWin32WindowService))).GetParentWindow();

			if (frm.ShowDialog(owner) == DialogResult.OK)
			{
				logicManagerParameter.Value = frm.Value;
			}
		}
	}
}
