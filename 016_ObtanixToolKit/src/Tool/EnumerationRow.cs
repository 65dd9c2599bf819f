namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// A row that shows an enumerated parameter by its element names. The tool graph names the
    /// kinds of control the row can show the value in; the row control itself joins it with the
    /// run-mode components.
    /// </summary>
    public class EnumerationRow
    {
        public enum ControlType
        {
            ComboBox,
            RadioButtons
        }
    }
}
