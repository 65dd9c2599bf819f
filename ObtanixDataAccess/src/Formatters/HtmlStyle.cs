/*
 * Supplies the CSS class names for the HTML export and writes the rules that style those classes.
 * Each name property returns a constant string. RenderStyleAttributes builds every class selector
 * by putting "." in front of the same property, so a class written into markup and its rule cannot
 * drift apart. RenderStyles wraps those rules in one style element on the caller's HtmlTextWriter.
 * The class has no fields, so every call writes the same text and one instance can serve any
 * number of exports.
 */
using System.Web.UI;


namespace Obtanix.DataAccess.Formatters
{
    /// <summary>
    /// Supplies the CSS class names used by the HTML export and writes the matching style block.
    /// Each name here must match the selector written by RenderStyleAttributes, because both read
    /// the same property.
    /// </summary>
    public class HtmlStyle : IHtmlStyle
    {
        /// <summary>
        /// The class names are fixed strings, so markup written with these properties always
        /// matches the generated selectors.
        /// </summary>
        public string ParameterNameStyleName
        {
            // The properties are not virtual, so a subclass can change the wrapper by overriding
            // RenderStyles but cannot rename a class. Markup that hard-codes "ParameterName" keeps
            // matching the selector.
            get { return "ParameterName"; }
        }

        /// <summary>
        /// BasicParameter and ParameterName are the two plain-text classes used for parameter
        /// output. Their rules differ in text-align and weight, not in box or colour.
        /// </summary>
        public string BasicParameterStyleName
        {
            get { return "BasicParameter"; }
        }

        /// <summary>
        /// HeaderText is a plain-text class like BasicParameter. It has no border, padding or
        /// background, so it sits outside the gray-bordered grid that the cell classes draw.
        /// </summary>
        public string HeaderTextStyleName
        {
            get { return "HeaderText"; }
        }

        /// <summary>
        /// Table is the only class whose rule sets a black outer border and page-break settings.
        /// Every cell class draws its own gray 1px borders inside it.
        /// </summary>
        public string TableStyleName
        {
            get { return "Table"; }
        }

        /// <summary>
        /// Lookup tables use three classes: this header, the index cells and the value cells. All
        /// three share the same 2px padding and gray border.
        /// </summary>
        public string LookupTableHeaderStyleName
        {
            get { return "LookupTableHeader"; }
        }

        /// <summary>
        /// LookupTableCell is the value cell, with no background colour, so values show on the page
        /// background next to the steelblue index column.
        /// </summary>
        public string LookupTableCellStyleName
        {
            get { return "LookupTableCell"; }
        }

        /// <summary>
        /// The index class's rule is written before the value cell's rule. Because the two
        /// selectors differ, that order has no effect on how either one is styled.
        /// </summary>
        public string LookupTableIndexStyleName
        {
            get { return "LookupTableIndex"; }
        }

        /// <summary>
        /// EventStatusHeader is the only one of the four header classes that does not use a silver
        /// background.
        /// </summary>
        public string EventStatusHeaderStyleName
        {
            get { return "EventStatusHeader"; }
        }

        /// <summary>
        /// Event-status cells come in four classes: light or dark shading, each with left or right
        /// alignment. Markup picks one per cell.
        /// </summary>
        public string EventStatusLightCellStyleName
        {
            get { return "EventStatusLightCell"; }
        }

        /// <summary>
        /// This is the right-aligned variant of the light event-status cell. It is kept as a
        /// separate class because one CSS class carries only one text-align.
        /// </summary>
        public string EventStatusLightRAlignCellStyleName
        {
            get { return "EventStatusLightRAlignCell"; }
        }

        /// <summary>
        /// Together with its right-aligned counterpart, this class supplies the shaded half of
        /// alternating event rows.
        /// </summary>
        public string EventStatusDarkCellStyleName
        {
            get { return "EventStatusDarkCell"; }
        }

        /// <summary>
        /// This is the right-aligned counterpart of the dark event-status cell. It has the same
        /// lightgrey background and differs only in alignment.
        /// </summary>
        public string EventStatusDarkRAlignCellStyleName
        {
            get { return "EventStatusDarkRAlignCell"; }
        }

        /// <summary>
        /// LogicManagerHeader and StructureHeader return different strings, but their rules hold
        /// identical declarations.
        /// </summary>
        public string LogicManagerHeaderStyleName
        {
            get { return "LogicManagerHeader"; }
        }

        /// <summary>
        /// The returned string is "LogicManagerLeftCell", not "LogicManagerCellLeft". Any markup or
        /// external CSS must use the returned value, not the property name.
        /// </summary>
        public string LogicManagerCellLeftStyleName
        {
            // This name is the selector of the rule written just before the wide cell rule. That
            // rule is identical to the wide cell rule except for its selector.
            get { return "LogicManagerLeftCell"; }
        }

        /// <summary>
        /// Like the left cell, the returned string puts "Right" before "Cell", giving
        /// "LogicManagerRightCell" rather than the property name.
        /// </summary>
        public string LogicManagerCellRightStyleName
        {
            get { return "LogicManagerRightCell"; }
        }

        /// <summary>
        /// Its string is distinct from "LogicManagerLeftCell", so markup and any external CSS can
        /// address wide cells separately even though the two rules match.
        /// </summary>
        public string LogicManagerWideCellStyleName
        {
            get { return "LogicManagerWideCell"; }
        }

        /// <summary>
        /// StructureHeader is one of the three silver header classes, alongside LookupTableHeader
        /// and LogicManagerHeader.
        /// </summary>
        public string StructureHeaderStyleName
        {
            get { return "StructureHeader"; }
        }

        /// <summary>
        /// The returned string is "StructureLeftCell", which differs from the property name in word
        /// order. The same holds for StructureCellRightStyleName.
        /// </summary>
        public string StructureCellLeftStyleName
        {
            get { return "StructureLeftCell"; }
        }

        /// <summary>
        /// The rule for this right-aligned cell is written immediately before the structure
        /// left-cell rule, which ends the block.
        /// </summary>
        public string StructureCellRightStyleName
        {
            get { return "StructureRightCell"; }
        }

        /// <summary>
        /// Wraps the rules in a single &lt;style type="text/css"&gt; element. This is virtual so
        /// subclasses can add to the wrapper or replace it.
        /// </summary>
        public virtual void RenderStyles(HtmlTextWriter writer)
        {
            // HtmlTextWriter applies pending attributes to the next RenderBeginTag, so
            // AddAttribute must come first.
            writer.AddAttribute(HtmlTextWriterAttribute.Type, @"text/css");
            // With the Type attribute pending, this writes the opening tag as <style
            // type="text/css">. The pending attribute is consumed by this tag, so later tags do
            // not carry it. If writer is null, the AddAttribute call above already throws
            // NullReferenceException before any output.
            writer.RenderBeginTag(HtmlTextWriterTag.Style);
            // The rules go out as raw text between the open and close tags, without HTML encoding.
            // The method is protected and non-virtual, so an override of RenderStyles can reuse it
            // inside a different wrapper.
            RenderStyleAttributes(writer);
            // Closes the style tag opened above. Any extra output written before this line lands
            // inside the CSS block.
            writer.RenderEndTag();
        }

        /// <summary>
        /// Emits one rule per line. Each class selector is built as "." + name, so renaming a style
        /// property changes the selector and the markup together.
        /// </summary>
        protected void RenderStyleAttributes(HtmlTextWriter writer)
        {
            // Element selectors come first and apply to every H1, P, TH and TD in the page,
            // whether or not the element carries a class. The H1 rule sets no font-size, so
            // headings keep the browser's default size.
            writer.WriteLine(@"H1 {font-weight: bold; font-family: Arial; text-decoration: none;}");
            writer.WriteLine(@"P {font-size: 10pt; font-family: Arial; text-decoration: none;}");
            writer.WriteLine(@"TH {font-size: 10pt; font-family: Arial; text-decoration: none;}");
            // A TD with no class still gets 10pt Arial from this rule. The class rules below
            // repeat the same font settings, so a classed cell does not rely on it.
            writer.WriteLine(@"TD {font-size: 10pt; font-family: Arial; text-decoration: none;}");
            // Collapsed borders make adjacent cell borders merge into a single 1px line instead of
            // doubling up.
            writer.WriteLine(@"." + TableStyleName + @" {border-collapse: collapse;" + 
                                                    @"border: black 1px solid;" +
                                                    @"font-size: 10pt;" +
                                                    @"font-family: Arial;" +
                                                    @"page-break-before: auto;" +
                                                    @"page-break-after: auto;}");
            // Header, index and cell rules repeat the same 2px padding and gray border. Only the
            // background colour and the alignment distinguish them.
            writer.WriteLine(@"." + LookupTableHeaderStyleName + @" {padding-right: 2px;" +
                                                                @"padding-left: 2px;" + 
                                                                @"padding-bottom: 2px;" + 
                                                                @"padding-top: 2px;" + 
                                                                @"border-right: gray 1px solid;" + 
                                                                @"border-top: gray 1px solid;" +
                                                                @"border-left: gray 1px solid;" +
                                                                @"border-bottom: gray 1px solid;" +
                                                                @"font-family: Arial;" +
                                                                @"font-size: 10pt;" + 
                                                                @"background-color: silver;" +
                                                                @"text-align: center;" +
                                                                @"valign: center;}");
            // The steelblue background sets the index column apart from the output values in
            // lookup tables.
            writer.WriteLine(@"." + LookupTableIndexStyleName + @" {padding-right: 2px;" +
                                                               @"padding-left: 2px;" + 
                                                               @"padding-bottom: 2px;" +
                                                               @"padding-top: 2px;" + 
                                                               @"border-right: gray 1px solid;" +
                                                               @"border-top: gray 1px solid;" +
                                                               @"border-left: gray 1px solid;" +
                                                               @"border-bottom: gray 1px solid;" +
                                                               @"font-family: Arial;" +
                                                               @"font-size: 10pt;" + 
                                                               @"background-color: steelblue;" +
                                                               @"text-align: right;}");
            // The concatenated pieces have no spaces between declarations. This call writes
            // ".LookupTableCell {padding-right: 2px;padding-left: 2px;" and so on up to
            // "text-align: right;}" as one line.
            writer.WriteLine(@"." + LookupTableCellStyleName + @" {padding-right: 2px;" +
                                                               @"padding-left: 2px;" +
                                                               @"padding-bottom: 2px;" +
                                                               @"padding-top: 2px;" + 
                                                               @"border-right: gray 1px solid;" +
                                                               @"border-top: gray 1px solid;" +
                                                               @"border-left: gray 1px solid;" +
                                                               @"border-bottom: gray 1px solid;" +
                                                               @"font-size: 10pt;" +
                                                               @"font-family: Arial;" +
                                                               @"text-align: right;}");
            // This rule and the next two set only font and alignment. None of them draws a border
            // or adds padding.
            writer.WriteLine(@"." + BasicParameterStyleName + @" {font-family: Arial;" + 
                                                              @"font-size: 10pt;" + 
                                                              @"text-align: right;}");
            // This is the only class rule that sets font-weight: bold. Parameter names therefore
            // appear bold and left-aligned, while BasicParameter text is plain and right-aligned.
            writer.WriteLine(@"." + ParameterNameStyleName + @" {font-family: Arial;" + 
                                                              @"font-size: 10pt;" + 
                                                              @"font-weight: bold;" + 
                                                              @"text-align: left;}");
            // HeaderText differs from BasicParameter only in text-align, which is left here and
            // right there.
            writer.WriteLine(@"." + HeaderTextStyleName + @" {font-family: Arial;" +
                                                           @"font-size: 10pt;" + 
                                                           @"text-align: left;}");
            // Aqua sets the event-status header apart from the silver headers of lookup,
            // logic-manager and structure tables. Like those two later headers, and unlike the
            // lookup header, its text is left-aligned.
            writer.WriteLine(@"." + EventStatusHeaderStyleName + @" {padding-right: 2px;" +
                                                                 @"padding-left: 2px;" +
                                                                 @"padding-bottom: 2px;" +
                                                                 @"padding-top: 2px;" + 
                                                                 @"border-right: gray 1px solid;" +
                                                                 @"border-top: gray 1px solid;" +
                                                                 @"border-left: gray 1px solid;" +
                                                                 @"border-bottom: gray 1px solid;" +
                                                                 @"font-family: Arial;" +
                                                                 @"font-size: 10pt;" + 
                                                                 @"background-color: aqua;" +
                                                                 @"text-align: left;" +
                                                                 @"valign: center;}");
            // The light cell has no background-color declaration, so unshaded event rows take the
            // page background.
            writer.WriteLine(@"." + EventStatusLightCellStyleName + @" {padding-right: 2px;" +
                                                                   @"padding-left: 2px;" +
                                                                   @"padding-bottom: 2px;" +
                                                                   @"padding-top: 2px;" + 
                                                                   @"border-right: gray 1px solid;" +
                                                                   @"border-top: gray 1px solid;" +
                                                                   @"border-left: gray 1px solid;" +
                                                                   @"border-bottom: gray 1px solid;" +
                                                                   @"font-size: 10pt;" +
                                                                   @"font-family: Arial;" +
                                                                   @"text-align: left;}");
            // This rule copies the light cell's declarations exactly, except that text-align is
            // right instead of left.
            writer.WriteLine(@"." + EventStatusLightRAlignCellStyleName + @" {padding-right: 2px;" +
                                                                   @"padding-left: 2px;" +
                                                                   @"padding-bottom: 2px;" +
                                                                   @"padding-top: 2px;" + 
                                                                   @"border-right: gray 1px solid;" +
                                                                   @"border-top: gray 1px solid;" +
                                                                   @"border-left: gray 1px solid;" +
                                                                   @"border-bottom: gray 1px solid;" +
                                                                   @"font-size: 10pt;" +
                                                                   @"font-family: Arial;" +
                                                                   @"text-align: right;}");
            // Dark cells differ from light cells only in the lightgrey background, which lets
            // event rows alternate in shading.
            writer.WriteLine(@"." + EventStatusDarkCellStyleName + @" {padding-right: 2px;" + 
                                                                  @"padding-left: 2px;" + 
                                                                  @"padding-bottom: 2px;" +
                                                                  @"padding-top: 2px;" + 
                                                                  @"border-right: gray 1px solid;" +
                                                                  @"border-top: gray 1px solid;" +
                                                                  @"border-left: gray 1px solid;" +
                                                                  @"border-bottom: gray 1px solid;" + 
                                                                  @"font-size: 10pt;" + 
                                                                  @"background-color: lightgrey;" +
                                                                  @"font-family: Arial;" +
                                                                  @"text-align: left;}");
            // This rule copies the dark cell's declarations, including the lightgrey background,
            // and changes only text-align to right.
            writer.WriteLine(@"." + EventStatusDarkRAlignCellStyleName + @" {padding-right: 2px;" +
                                                                  @"padding-left: 2px;" +
                                                                  @"padding-bottom: 2px;" +
                                                                  @"padding-top: 2px;" + 
                                                                  @"border-right: gray 1px solid;" +
                                                                  @"border-top: gray 1px solid;" +
                                                                  @"border-left: gray 1px solid;" +
                                                                  @"border-bottom: gray 1px solid;" + 
                                                                  @"font-size: 10pt;" + 
                                                                  @"background-color: lightgrey;" +
                                                                  @"font-family: Arial;" +
                                                                  @"text-align: right;}");
            // The logic-manager header uses silver and left alignment, where the lookup header
            // uses silver and centred text.
            writer.WriteLine(@"." + LogicManagerHeaderStyleName + @" {padding-right: 2px;" +
                                                                 @"padding-left: 2px;" +
                                                                 @"padding-bottom: 2px;" +
                                                                 @"padding-top: 2px;" + 
                                                                 @"border-right: gray 1px solid;" +
                                                                 @"border-top: gray 1px solid;" +
                                                                 @"border-left: gray 1px solid;" +
                                                                 @"border-bottom: gray 1px solid;" +
                                                                 @"font-family: Arial;" +
                                                                 @"font-size: 10pt;" + 
                                                                 @"background-color: silver;" +
                                                                 @"text-align: left;" +
                                                                 @"valign: center;}");
            // If one element carries both this class and the left-cell class, the later rule wins
            // for text-align because both selectors have equal specificity. Here the later rule is
            // the left cell's, written next.
            writer.WriteLine(@"." + LogicManagerCellRightStyleName + @" {padding-right: 2px;" +
                                                                    @"padding-left: 2px;" +
                                                                    @"padding-bottom: 2px;" +
                                                                    @"padding-top: 2px;" + 
                                                                    @"border-right: gray 1px solid;" +
                                                                    @"border-top: gray 1px solid;" +
                                                                    @"border-left: gray 1px solid;" +
                                                                    @"border-bottom: gray 1px solid;" +
                                                                    @"font-size: 10pt;" +
                                                                    @"font-family: Arial;" +
                                                                    @"text-align: right;}");
            // The left-cell rule is written between the right-cell rule and the wide-cell rule,
            // and its declarations match the wide cell's one for one.
            writer.WriteLine(@"." + LogicManagerCellLeftStyleName + @" {padding-right: 2px;" +
                                                                   @"padding-left: 2px;" +
                                                                   @"padding-bottom: 2px;" +
                                                                   @"padding-top: 2px;" + 
                                                                   @"border-right: gray 1px solid;" +
                                                                   @"border-top: gray 1px solid;" +
                                                                   @"border-left: gray 1px solid;" +
                                                                   @"border-bottom: gray 1px solid;" +
                                                                   @"font-size: 10pt;" +
                                                                   @"font-family: Arial;" +
                                                                   @"text-align: left;}");
            // The wide cell currently carries the same declarations as the left cell. Its width
            // comes from the markup, not from this rule.
            writer.WriteLine(@"." + LogicManagerWideCellStyleName + @" {padding-right: 2px;" +
                                                                   @"padding-left: 2px;" +
                                                                   @"padding-bottom: 2px;" +
                                                                   @"padding-top: 2px;" + 
                                                                   @"border-right: gray 1px solid;" +
                                                                   @"border-top: gray 1px solid;" +
                                                                   @"border-left: gray 1px solid;" +
                                                                   @"border-bottom: gray 1px solid;" +
                                                                   @"font-size: 10pt;" +
                                                                   @"font-family: Arial;" +
                                                                   @"text-align: left;}");
            // StructureHeader repeats LogicManagerHeader's declarations: gray border, 2px padding,
            // silver background and left-aligned text.
            writer.WriteLine(@"." + StructureHeaderStyleName + @" {padding-right: 2px;" +
                                                                 @"padding-left: 2px;" +
                                                                 @"padding-bottom: 2px;" +
                                                                 @"padding-top: 2px;" + 
                                                                 @"border-right: gray 1px solid;" +
                                                                 @"border-top: gray 1px solid;" +
                                                                 @"border-left: gray 1px solid;" +
                                                                 @"border-bottom: gray 1px solid;" +
                                                                 @"font-family: Arial;" +
                                                                 @"font-size: 10pt;" + 
                                                                 @"background-color: silver;" +
                                                                 @"text-align: left;" +
                                                                 @"valign: center;}");
            // The structure right and left cells use the same pair of box rules as the
            // logic-manager cells, differing only in alignment.
            writer.WriteLine(@"." + StructureCellRightStyleName + @" {padding-right: 2px;" +
                                                                    @"padding-left: 2px;" +
                                                                    @"padding-bottom: 2px;" +
                                                                    @"padding-top: 2px;" + 
                                                                    @"border-right: gray 1px solid;" +
                                                                    @"border-top: gray 1px solid;" +
                                                                    @"border-left: gray 1px solid;" +
                                                                    @"border-bottom: gray 1px solid;" +
                                                                    @"font-size: 10pt;" +
                                                                    @"font-family: Arial;" +
                                                                    @"text-align: right;}");
            // Uses Write rather than WriteLine, so the last rule has no trailing newline before
            // RenderEndTag.
            writer.Write(@"." + StructureCellLeftStyleName + @" {padding-right: 2px;" +
                                                                   @"padding-left: 2px;" +
                                                                   @"padding-bottom: 2px;" +
                                                                   @"padding-top: 2px;" + 
                                                                   @"border-right: gray 1px solid;" +
                                                                   @"border-top: gray 1px solid;" +
                                                                   @"border-left: gray 1px solid;" +
                                                                   @"border-bottom: gray 1px solid;" +
                                                                   @"font-size: 10pt;" +
                                                                   @"font-family: Arial;" +
                                                                   @"text-align: left;}");
        }
    }
}
