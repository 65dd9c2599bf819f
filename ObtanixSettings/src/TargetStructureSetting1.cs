using Obtanix.DataAccess;
using Obtanix.SettingsConversion;

namespace Obtanix.Settings
{
    /// <summary>
    /// Writable view of a target structure, a field by its name.
    /// </summary>
    public class TargetStructureSetting1 : SourceStructureSetting1
    {
        public TargetStructureSetting1(StructureParameter setting, SettingsFile settingsFile)
            : base(setting, settingsFile)
        {
        }

        public override ISetting Field(string name)
        {
            return new TargetBasicSetting1(FieldParameter(name));
        }
    }
}
