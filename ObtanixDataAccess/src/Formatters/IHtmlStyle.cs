/*
 * Supplies the class names that the formatters place in class attributes, and writes the matching
 * style definitions. HtmlFormatter reads only some of these names: parameter name, basic
 * parameter, header text, table and the event-status set.
 */
#region Using Declarations
using System.Web.UI;
#endregion
namespace Obtanix.DataAccess.Formatters
{
    public interface IHtmlStyle
    {
        string ParameterNameStyleName { get; }
        string BasicParameterStyleName { get; }
        string HeaderTextStyleName { get; }
        string TableStyleName { get; }
        string LookupTableHeaderStyleName { get; }
        string LookupTableCellStyleName { get; }
        string LookupTableIndexStyleName { get; }
        string EventStatusHeaderStyleName { get; }
        string EventStatusLightCellStyleName { get; }
        string EventStatusLightRAlignCellStyleName { get; }
        string EventStatusDarkCellStyleName { get; }
        string EventStatusDarkRAlignCellStyleName { get; }
        string LogicManagerHeaderStyleName { get; }
        string LogicManagerCellLeftStyleName { get; }
        string LogicManagerCellRightStyleName { get; }
        string LogicManagerWideCellStyleName { get; }
        string StructureHeaderStyleName { get; }
        string StructureCellLeftStyleName { get; }
        string StructureCellRightStyleName { get; }
        /// <summary>
        /// HtmlFormatter calls this once, from its constructor, inside the head element and before
        /// body opens.
        /// </summary>
        void RenderStyles(HtmlTextWriter writer);
    }
}
