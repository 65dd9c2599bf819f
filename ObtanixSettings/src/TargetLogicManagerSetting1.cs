using Obtanix.DataAccess;
using Obtanix.SettingsConversion;

namespace Obtanix.Settings
{
    /// <summary>
    /// Writable view of a target logic manager, a field by its name.
    /// </summary>
    public class TargetLogicManagerSetting1 : SourceLogicManagerSetting1
    {
        public TargetLogicManagerSetting1(LogicManagerParameter setting)
            : base(setting)
        {
        }

        public override ISetting Field(string name)
        {
            return new TargetLogicManagerFieldSetting1(_setting, FieldIndex(name));
        }
    }
}
