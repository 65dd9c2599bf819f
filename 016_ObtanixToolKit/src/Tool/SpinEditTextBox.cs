namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// The value box of a text row, with optional up/down buttons that step the value by a small or
    /// a large increment. The tool graph names which buttons a row shows; the box itself joins it
    /// with the text row.
    /// </summary>
    public class SpinEditTextBox
    {
        public enum ShowButtons
        {
            None,
            SmallInc,
            Both
        }
    }
}
