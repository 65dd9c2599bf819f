namespace Obtanix.ToolKit.Tool.BarChart
{
    /// <summary>
    /// A threshold of a bar chart: a line at a constant value or at the value of a parameter, with
    /// the colour of the bars above it. The tool graph names its kinds when it is rendered; the bar
    /// chart's painting and parameter handling join it with the bar chart component.
    /// </summary>
    public class Threshold
    {
        /// <summary>
        /// A threshold colours the bars above it; a reference line only marks a value.
        /// </summary>
        public enum ThresholdDisplayType
        {
            ThresholdLine,
            ReferenceLine
        }

        public enum ThresholdType
        {
            Constant,
            Parameter
        }

        /// <summary>
        /// The line is drawn in the colour of the bars above it, or in the colour of those below.
        /// </summary>
        public enum ThresholdLineColor
        {
            AboveColor,
            BelowColor
        }
    }
}
