using System;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.SettingsConversion;

namespace Obtanix.Settings
{
    /// <summary>
    /// Read-only view of a source structure, a field by its name, through the field's parameter
    /// in the file.
    /// </summary>
    public class SourceStructureSetting1 : IStructureSetting1
    {
        private readonly StructureParameter _setting;
        private readonly SettingsFile _settingsFile;

        public SourceStructureSetting1(StructureParameter setting, SettingsFile settingsFile)
        {
            _setting = setting;
            _settingsFile = settingsFile;
        }

        public virtual ISetting Field(string name)
        {
            return new SourceBasicSetting1(FieldParameter(name));
        }

        /// <summary>
        /// An unknown field throws.
        /// </summary>
        protected IBasicParameter FieldParameter(string name)
        {
            StructureFieldParameterDescriptor field = _setting.Descriptor.FieldParameterDescriptors.FirstOrDefault(descriptor => descriptor.Name.LastSubName == name);
            if (field == null)
            {
                throw new Exception(string.Format("Structure {0} has no field {1}.", _setting.Name.DisplayName, name));
            }
            return _settingsFile.Parameter(field);
        }
    }
}
