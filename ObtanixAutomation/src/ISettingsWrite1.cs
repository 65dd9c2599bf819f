namespace Obtanix.SettingsConversion
{
    /// <summary>
    /// A settings file that a script writes values into, setting by setting
    /// (Obtanix.Automation.Settings).
    /// </summary>
    public interface ISettingsWrite1
    {
    }
}
