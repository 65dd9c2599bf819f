using System.Web.UI;

namespace Obtanix.DataAccess.Formatters
{
    /// <summary>
    /// The style of the settings-differences report: the export's rules plus those of the
    /// difference tables. Values of the reference file are shown on a light background, those of
    /// the other file on a dark one in white, in the column headers and in each differing cell.
    /// </summary>
    public class SettingsDifferencesHtmlStyle : HtmlStyle
    {
        public string Name => "Name";

        public string File1BackgroundColor => "#C6D9F1";

        public string File2BackgroundColor => "#1F497D";

        public string File1HeaderDifferenceCell => "File1HeaderDifferenceCell";

        public string File2HeaderDifferenceCell => "File2HeaderDifferenceCell";

        public string File1DifferenceCell => "File1DifferenceCell";

        public string File2DifferenceCell => "File2DifferenceCell";

        public string BasicParameterDifference => "BasicParameterDifference";

        public string TableGridCell => "TableGridCell";

        public override void RenderStyles(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Type, @"text/css");
            writer.RenderBeginTag(HtmlTextWriterTag.Style);
            RenderStyleAttributes(writer);
            writer.WriteLine();
            writer.WriteLine(@"." + Name + @" {font-family: Arial; font-size: 10pt; font-weight: bold; text-align: left; border: gray 1px solid;}");
            writer.WriteLine(@"." + File1HeaderDifferenceCell + @" {background-color: " + File1BackgroundColor + @"; border: gray 1px solid; vertical-align: top;}");
            writer.WriteLine(@"." + File2HeaderDifferenceCell + @" {background-color: " + File2BackgroundColor + @"; color: white; border: gray 1px solid; vertical-align: top;}");
            writer.WriteLine(@"." + File1DifferenceCell + @" {background-color: " + File1BackgroundColor + @"; font-family: Arial; font-size: 10pt;}");
            writer.WriteLine(@"." + File2DifferenceCell + @" {background-color: " + File2BackgroundColor + @"; color: white; font-family: Arial; font-size: 10pt;}");
            writer.WriteLine(@"." + BasicParameterDifference + @" {font-family: Arial; font-size: 10pt; text-align: right; border: gray 1px solid;}");
            writer.Write(@"." + TableGridCell + @" {border: gray 1px solid; padding: 2px;}");
            writer.RenderEndTag();
        }
    }
}
